/*
 * Reads, writes and deletes one Windows generic credential through native Credential Manager
 * calls, keyed by the target name fixed at construction. The password travels as a UTF-16 blob.
 * SaveCredentials encodes it into unmanaged memory and zeroes that memory after the write.
 * GetCredentials decodes it back by turning the blob's byte size into a character count.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using Torsalor.Windows.Credentials;

namespace Torsalor.Windows.Utilities
{
    /// <summary>
    /// Keeps one user name and password as a generic credential under the target name, persisted on
    /// the local computer, in the Windows Credential Manager.
    /// </summary>
    internal class CredentialManager
    {
        private readonly string _target;

        public CredentialManager(string target)
        {
            _target = target;
        }

        /// <summary>
        /// Returns null when no credential is stored under the target.
        /// </summary>
        public NetworkCredential GetCredentials()
        {
            if (!NativeMethods.CredRead(_target, CredentialType.Generic, 0, out IntPtr pointer))
                return null;

            using (var handle = new NativeMethods.CriticalCredentialHandle(pointer))
            {
                NativeMethods.CREDENTIAL credential = handle.GetCredential();
                // The blob size is in bytes and each UTF-16 character takes two, so a 16-byte blob
                // gives 8 characters; an empty blob gives an empty password.
                string password = credential.CredentialBlobSize > 0
                    ? Marshal.PtrToStringUni(credential.CredentialBlob, credential.CredentialBlobSize / 2)
                    : string.Empty;
                return new NetworkCredential(credential.UserName, password);
            }
        }

        public void SaveCredentials(string user, string password)
        {
            byte[] blob = Encoding.Unicode.GetBytes(password ?? string.Empty);
            // Allocates at least one byte so an empty password still gets a valid buffer, while
            // the stored size stays 0.
            IntPtr blobPointer = Marshal.AllocHGlobal(Math.Max(blob.Length, 1));
            try
            {
                Marshal.Copy(blob, 0, blobPointer, blob.Length);
                var credential = new NativeMethods.CREDENTIAL
                {
                    Type = (int)CredentialType.Generic,
                    TargetName = _target,
                    UserName = user,
                    CredentialBlob = blobPointer,
                    CredentialBlobSize = blob.Length,
                    Persist = (int)PersistanceType.LocalComputer
                };

                // A refused write throws with the last Win32 error code rather than returning
                // quietly.
                if (!NativeMethods.CredWrite(ref credential, 0))
                    throw new InvalidOperationException($"CredWrite failed ({Marshal.GetLastWin32Error()})");
            }
            finally
            {
                // The password bytes are wiped before the buffer goes back.
                for (int i = 0; i < blob.Length; i++)
                    Marshal.WriteByte(blobPointer, i, 0);
                Marshal.FreeHGlobal(blobPointer);
            }
        }

        public void DeleteCredentials()
        {
            // The result is ignored, so deleting a credential that does not exist raises nothing.
            NativeMethods.CredDelete(new StringBuilder(_target), CredentialType.Generic, 0);
        }
    }
}
