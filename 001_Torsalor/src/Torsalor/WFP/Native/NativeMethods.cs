/*
 * P/Invoke signatures for the WFP management API in FWPUClnt.dll and for the IP Helper conversion
 * from interface GUID to LUID. Strings marshal as UTF-16, and handles and returned blocks travel
 * as IntPtr. The uint results are status codes, with 0 meaning success, that FilterManager passes
 * to CheckError. Blocks returned by FwpmSubLayerGetByKey0 and FwpmGetAppIdFromFileName0 are
 * released with FwpmFreeMemory0.
 */
using System;
using System.Runtime.InteropServices;

namespace Torsalor.WFP.Native
{
	internal class NativeMethods
	{
		[DllImport("FWPUClnt.dll")]
		public static extern uint FwpmEngineOpen0(
			[In, MarshalAs(UnmanagedType.LPWStr)] string serverName,
			uint authnService,
			[In] IntPtr authIdentity,
			[In] ref FwpmSession session,
			ref IntPtr engineHandle);

		[DllImport("FWPUClnt.dll")]
		public static extern uint FwpmSubLayerAdd0(
			[In] IntPtr engineHandle,
			ref FwpmSubLayer subLayer,
			[In] IntPtr sd);

		[DllImport("FWPUClnt.dll")]
		public static extern uint FwpmSubLayerGetByKey0(
			[In] IntPtr engineHandle,
			[In] IntPtr key,
			ref IntPtr subLayer);

		[DllImport("FWPUClnt.dll")]
		public static extern uint FwpmEngineClose0(
			[In] IntPtr engineHandle);

		[DllImport("FWPUClnt.dll")]
		public static extern void FwpmFreeMemory0(
			ref IntPtr pointer);

		[DllImport("FWPUClnt.dll")]
		public static extern uint FwpmGetAppIdFromFileName0(
			[In, MarshalAs(UnmanagedType.LPWStr)] string fileName,
			ref IntPtr appId);

		[DllImport("FWPUClnt.dll")]
		public static extern uint FwpmFilterAdd0(
			[In] IntPtr engineHandle,
			ref FwpmFilter filter,
			[In] IntPtr sd,
			ref ulong id);

		[DllImport("Iphlpapi.dll")]
		public static extern uint ConvertInterfaceGuidToLuid(
			[In] IntPtr interfaceGuid,
			ref ulong interfaceLuid);
	}
}
