/*
 * Declares the Windows WLAN API entry points and the structures they fill, so WlanClient can open
 * a session, list interfaces and query an interface's current connection. Field order, types and
 * marshalling attributes must match the native layouts, because PtrToStructure reads them straight
 * from memory the API allocates; reordering or retyping one field shifts every field after it.
 * Memory the API hands back through out pointers has to be released with WlanFreeMemory.
 */
using System;
using System.Runtime.InteropServices;

namespace Torsalor.Net
{
    /// <summary>
    /// Declarations from Windows' wlanapi.h and windot11.h, laid out as those headers define them.
    /// </summary>
    public static class Wlan
    {
        /// <summary>
        /// WLAN_INTERFACE_STATE.
        /// </summary>
        public enum WlanInterfaceState
        {
            NotReady = 0,
            Connected = 1,
            AdHocNetworkFormed = 2,
            Disconnecting = 3,
            Disconnected = 4,
            Associating = 5,
            Discovering = 6,
            Authenticating = 7
        }

        /// <summary>
        /// WLAN_INTF_OPCODE, the member queried here.
        /// </summary>
        internal enum WlanIntfOpcode
        {
            /// <summary>
            /// WlanClient queries only this opcode; the value is passed to WlanQueryInterface
            /// unchanged, so it must equal the native enumeration value.
            /// </summary>
            CurrentConnection = 7
        }

        /// <summary>
        /// DOT11_SSID: only the first SsidLength bytes of Ssid are valid.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Dot11Ssid
        {
            public uint SsidLength;
            /// <summary>
            /// Ssid is a fixed 32-byte inline buffer. With an SsidLength of 4, only Ssid[0] to
            /// Ssid[3] carry the name and the other 28 bytes carry nothing.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] Ssid;
        }

        /// <summary>
        /// WLAN_ASSOCIATION_ATTRIBUTES.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WlanAssociationAttributes
        {
            public Dot11Ssid dot11Ssid;
            /// <summary>
            /// Native enumeration fields are held as plain int here, and their values are not
            /// interpreted.
            /// </summary>
            public int dot11BssType;
            // DOT11_MAC_ADDRESS
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] dot11Bssid;
            public int dot11PhyType;
            public uint dot11PhyIndex;
            public uint wlanSignalQuality;
            public uint rxRate;
            public uint txRate;
        }

        /// <summary>
        /// WLAN_SECURITY_ATTRIBUTES.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WlanSecurityAttributes
        {
            /// <summary>
            /// UnmanagedType.Bool marshals as the 4-byte Win32 BOOL, not a 1-byte value, which
            /// keeps the following fields at their native offsets.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool securityEnabled;
            [MarshalAs(UnmanagedType.Bool)]
            public bool oneXEnabled;
            public int dot11AuthAlgorithm;
            public int dot11CipherAlgorithm;
        }

        /// <summary>
        /// WLAN_CONNECTION_ATTRIBUTES.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanConnectionAttributes
        {
            public WlanInterfaceState isState;
            public int wlanConnectionMode;
            /// <summary>
            /// The name is a fixed inline buffer of 256 UTF-16 characters under CharSet.Unicode;
            /// marshalling stops the string at the first null character.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string profileName;
            public WlanAssociationAttributes wlanAssociationAttributes;
            public WlanSecurityAttributes wlanSecurityAttributes;
        }

        /// <summary>
        /// WLAN_INTERFACE_INFO.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct WlanInterfaceInfo
        {
            public Guid interfaceGuid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string interfaceDescription;
            public WlanInterfaceState isState;
        }

        /// <summary>
        /// The head of WLAN_INTERFACE_INFO_LIST; its WLAN_INTERFACE_INFO items follow it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct WlanInterfaceInfoListHeader
        {
            /// <summary>
            /// numberOfItems is the count that WlanClient walks when it reads the items placed
            /// after this header.
            /// </summary>
            public uint numberOfItems;
            public uint index;
        }

        /// <summary>
        /// Each import except WlanFreeMemory returns a Win32 error code, 0 on success, which
        /// WlanClient.Check turns into a Win32Exception.
        /// </summary>
        [DllImport("wlanapi.dll")]
        internal static extern int WlanOpenHandle(uint clientVersion, IntPtr reserved, out uint negotiatedVersion, out IntPtr clientHandle);

        [DllImport("wlanapi.dll")]
        internal static extern int WlanCloseHandle(IntPtr clientHandle, IntPtr reserved);

        [DllImport("wlanapi.dll")]
        internal static extern int WlanEnumInterfaces(IntPtr clientHandle, IntPtr reserved, out IntPtr interfaceList);

        [DllImport("wlanapi.dll")]
        internal static extern int WlanQueryInterface(IntPtr clientHandle, [In] ref Guid interfaceGuid, WlanIntfOpcode opCode, IntPtr reserved, out uint dataSize, out IntPtr data, out int opcodeValueType);

        /// <summary>
        /// Frees the blocks returned by WlanEnumInterfaces and WlanQueryInterface.
        /// </summary>
        [DllImport("wlanapi.dll")]
        internal static extern void WlanFreeMemory(IntPtr memory);
    }
}
