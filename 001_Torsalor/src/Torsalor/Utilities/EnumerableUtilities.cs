using System;

namespace Torsalor.Utilities
{
    public static class EnumerableUtilities
    {
        /// <summary>
        /// Calls <paramref name="action"/> for each member of <typeparamref name="T"/>, in the order of their values.
        /// </summary>
        public static void ForEachEnum<T>(Action<T> action) where T : struct
        {
            foreach (T value in Enum.GetValues(typeof(T))) { action(value); }
        }

        public static void ForEachEnum<T>(Action<string> action) where T : struct
        {
            ForEachEnum<T>((T value) => action(value.ToString()));
        }
    }
}
