using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;

namespace Torsalor.Utilities
{
    public static class Extensions
    {
        public static bool NullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        /// <summary>
        /// Null when the text names no member of <typeparamref name="T"/>.
        /// </summary>
        public static T? TryParseEnum<T>(this string value, bool ignoreCase = false) where T : struct
        {
            if (value.NullOrEmpty() || !Enum.TryParse(value, ignoreCase, out T result) || !Enum.IsDefined(typeof(T), result))
            {
                return null;
            }
            return result;
        }

        public static int? TryParseInt(this string value) => int.TryParse(value, out int result) ? (int?)result : null;

        /// <summary>
        /// "true" in any case, or a non-zero number, is true; everything else is false.
        /// </summary>
        public static bool SafeParseBool(this string value)
        {
            if (bool.TryParse(value, out bool result)) { return result; }
            return value.TryParseInt().GetValueOrDefault() != 0;
        }

        /// <summary>
        /// Gives <paramref name="value"/> when the flag is set, otherwise an empty string.
        /// </summary>
        public static string Switch(this bool flag, string value) => flag ? value : string.Empty;

        /// <summary>
        /// Two nulls are equal; a null never equals a sequence.
        /// </summary>
        public static bool EnumerableEquals<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            if (first == null || second == null) { return first == null && second == null; }
            return first.SequenceEqual(second);
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source) { action(item); }
        }

        public static string FormatBytes(this long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB", "PB" };
            double value = bytes;
            int unit = 0;
            while (Math.Abs(value) >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return $"{value:0.##} {units[unit]}";
        }

        public static string UrlEncode(this string value) => System.Net.WebUtility.UrlEncode(value);

        public static bool IsValidUri(this string value) => Uri.TryCreate(value, UriKind.Absolute, out _);

        /// <summary>
        /// Hands the plain text to <paramref name="action"/> and clears the unmanaged copy after.
        /// </summary>
        public static void DecryptSecureString(this SecureString value, Action<string> action)
        {
            IntPtr pointer = IntPtr.Zero;
            try
            {
                pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
                action(Marshal.PtrToStringUni(pointer));
            }
            finally
            {
                if (pointer != IntPtr.Zero) { Marshal.ZeroFreeGlobalAllocUnicode(pointer); }
            }
        }

        /// <summary>
        /// Copies each element into the unmanaged block at <paramref name="ptr"/>, one after the
        /// other, and returns that block.
        /// </summary>
        public static IntPtr ToPointer<T>(this T[] array, int elementSize, IntPtr ptr)
        {
            for (int i = 0; i < array.Length; i++)
            {
                Marshal.StructureToPtr(array[i], ptr + i * elementSize, false);
            }
            return ptr;
        }
    }
}
