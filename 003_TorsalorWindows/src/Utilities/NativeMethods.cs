using System;
using System.Text;

using System.Runtime.InteropServices;

using Microsoft.Win32.SafeHandles;
using Torsalor.Windows.Credentials;

namespace Torsalor.Windows.Utilities
{
    internal static class NativeMethods
    {
        /// <summary>
        /// As the hWnd for PostMessage, this posts the message to every top-level window, not one
        /// specific window.
        /// </summary>
        public const int HWND_BROADCAST = 0xffff;

        #region Internal API calls
        private const string User32 = "user32.dll";
        private const string Advapi32 = "Advapi32.dll";

        /// <summary>
        /// Every process that registers the same string gets the same message id, so separate
        /// instances can agree on it. A return of 0 means registration failed.
        /// </summary>
        [DllImport(User32, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "RegisterWindowMessageW")]
        public static extern int RegisterWindowMessage(string lpString);

        [DllImport(User32, SetLastError = false)]
        public static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// On success, CredentialPtr points to memory allocated by the API. It must be released
        /// with CredFree, which CriticalCredentialHandle does.
        /// </summary>
        [DllImport(Advapi32, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CredReadW")]
        internal static extern bool CredRead(
            string target,
            CredentialType type,
            int reservedFlag,
            out IntPtr CredentialPtr);

        [DllImport(Advapi32, CharSet = CharSet.Unicode, EntryPoint = "CredWriteW", SetLastError = true)]
        internal static extern bool CredWrite(
            [In] ref CREDENTIAL userCredential,
            [In] uint flags
        );

        [DllImport(Advapi32, EntryPoint = "CredFree", SetLastError = true)]
        internal static extern bool CredFree([In] IntPtr cred);

        [DllImport(Advapi32, CharSet = CharSet.Unicode, EntryPoint = "CredDeleteW")]
        internal static extern bool CredDelete(StringBuilder target, CredentialType type, int flags);


        /// <summary>
        /// Field order and types must match the native credential structure, because the API reads
        /// and writes it by position.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct CREDENTIAL
        {
            public int Flags;
            public int Type;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string TargetName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Comment;
            public long LastWritten;
            public int CredentialBlobSize;
            public IntPtr CredentialBlob;
            public int Persist;
            public int AttributeCount;
            public IntPtr Attributes;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string TargetAlias;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string UserName;
        }

#region Handle Management
        /// <summary>
        /// Owns the buffer returned by CredRead. Handle values 0 and -1 count as invalid, so
        /// ReleaseHandle skips them.
        /// </summary>
        internal sealed class CriticalCredentialHandle : CriticalHandleZeroOrMinusOneIsInvalid
        {
            private CREDENTIAL? _credential;

            // Set the handle.
            internal CriticalCredentialHandle(IntPtr preexistingHandle)
            {
                SetHandle(preexistingHandle);
            }

            /// <summary>
            /// Caches the struct after the first read, so later calls and ReleaseHandle reuse that
            /// copy. Throws if the handle is invalid.
            /// </summary>
            internal CREDENTIAL GetCredential()
            {
                if (_credential.HasValue)
                    return _credential.Value;

                if (!IsInvalid)
                {
                    // Get the Credential from the mem location
                    CREDENTIAL credential = (CREDENTIAL)Marshal.PtrToStructure(handle, typeof(CREDENTIAL));
                    _credential = credential;
                    return credential;
                }
                else
                    throw new InvalidOperationException("Invalid CriticalHandle!");
            }

            // Perform any specific actions to release the handle in the ReleaseHandle method.
            protected override bool ReleaseHandle()
            {
                // If the handle was set, free it. Return success.
                if (!IsInvalid)
                {
                    // NOTE: We should also ZERO out the memory allocated to the handle, before free'ing it
                    // so there are no traces of the sensitive data left in memory.
                    CREDENTIAL cred = GetCredential();

                    // Zero out the memory allocated for the blob
                    for (int i = 0; i < cred.CredentialBlobSize; i++)
                    {
                        // The blob pointer and size come from the struct read above, so the blob
                        // must be wiped before the struct itself is zeroed.
                        Marshal.WriteByte(cred.CredentialBlob + i, 0);
                    }

                    // Zero out the rest of the allocated memory
                    for (int i = 0; i < Marshal.SizeOf(typeof(CREDENTIAL)); i++)
                    {
                        Marshal.WriteByte(handle + i, 0);
                    }

                    // Now call the API to release this handle
                    NativeMethods.CredFree(handle);
                    // Mark the handle as invalid for future users.
                    SetHandleAsInvalid();
                    return true;
                }
                // Return false. 
                return false;
            }
        }
#endregion
#endregion
    }
}
