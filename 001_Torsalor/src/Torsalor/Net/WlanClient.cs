/*
 * Opens one WLAN client handle in the constructor and closes it in Dispose; every other call
 * passes that handle to the native API. Interfaces walks the list the API allocates, copies each
 * entry into a managed WlanInterface and frees the native list before returning. A WlanInterface
 * keeps its parent so its queries use the same handle; after Dispose that handle is zero, and a
 * query then fails. Any nonzero native result surfaces as a Win32Exception.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Torsalor.Net
{
    /// <summary>
    /// A session with Windows' WLAN service (wlanapi.dll). Interfaces is read anew on every call.
    /// </summary>
    public sealed class WlanClient : IDisposable
    {
        private IntPtr _clientHandle;

        public WlanClient()
        {
            // Client version 2: the API of Windows Vista and later.
            Check(Wlan.WlanOpenHandle(2, IntPtr.Zero, out _, out _clientHandle));
        }

        public WlanInterface[] Interfaces
        {
            get
            {
                Check(Wlan.WlanEnumInterfaces(_clientHandle, IntPtr.Zero, out IntPtr list));
                try
                {
                    var header = Marshal.PtrToStructure<Wlan.WlanInterfaceInfoListHeader>(list);
                    int size = Marshal.SizeOf<Wlan.WlanInterfaceInfo>();
                    // Items start right after the 8-byte header of two uints and lie
                    // SizeOf<WlanInterfaceInfo> apart. With two items, item 0 is at list + 8 and
                    // item 1 at list + 8 + size.
                    IntPtr item = list + Marshal.SizeOf<Wlan.WlanInterfaceInfoListHeader>();
                    var interfaces = new WlanInterface[header.numberOfItems];
                    for (int i = 0; i < interfaces.Length; i++, item += size)
                    {
                        interfaces[i] = new WlanInterface(this, Marshal.PtrToStructure<Wlan.WlanInterfaceInfo>(item));
                    }
                    return interfaces;
                }
                finally
                {
                    // The finally frees the list even when marshalling throws. The returned
                    // objects hold managed copies, so none of them points into the freed block.
                    Wlan.WlanFreeMemory(list);
                }
            }
        }

        public void Dispose()
        {
            // Zeroing the handle after closing it makes a second Dispose do nothing.
            if (_clientHandle != IntPtr.Zero)
            {
                Wlan.WlanCloseHandle(_clientHandle, IntPtr.Zero);
                _clientHandle = IntPtr.Zero;
            }
        }

        private static void Check(int error)
        {
            if (error != 0)
                throw new Win32Exception(error);
        }

        public sealed class WlanInterface
        {
            private readonly WlanClient _client;
            private readonly Wlan.WlanInterfaceInfo _info;

            internal WlanInterface(WlanClient client, Wlan.WlanInterfaceInfo info)
            {
                _client = client;
                _info = info;
            }

            public Guid InterfaceGuid => _info.interfaceGuid;

            /// <summary>
            /// The state when Interfaces was read.
            /// </summary>
            public Wlan.WlanInterfaceState InterfaceState => _info.isState;

            /// <summary>
            /// Throws (ERROR_INVALID_STATE) when the interface is not connected.
            /// </summary>
            public Wlan.WlanConnectionAttributes CurrentConnection => Query(Wlan.WlanIntfOpcode.CurrentConnection, Marshal.PtrToStructure<Wlan.WlanConnectionAttributes>);

            private T Query<T>(Wlan.WlanIntfOpcode opCode, Func<IntPtr, T> read)
            {
                Guid guid = _info.interfaceGuid;
                // The interface GUID is copied to a local because the native call takes it by
                // reference and _info is readonly.
                Check(Wlan.WlanQueryInterface(_client._clientHandle, ref guid, opCode, IntPtr.Zero, out _, out IntPtr data, out _));
                try
                {
                    // read copies the native data into a managed value before the finally frees
                    // the block the API allocated.
                    return read(data);
                }
                finally
                {
                    Wlan.WlanFreeMemory(data);
                }
            }
        }
    }
}
