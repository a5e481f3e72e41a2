/*
 * Installs Windows Filtering Platform rules for outbound connects. BlockDns lets only one
 * executable, or an interface of type 23, reach remote port 53. BlockUnsecureTraffic lets only the
 * listed executables, that interface type or one chosen interface make connects to other ports.
 * Each method opens its own engine session into a static handle, makes sure the sublayer exists,
 * then adds filters in order by reusing one filter and one conditions array. CheckError turns any
 * non-zero status into a closed session, a FilterError event and a log line; RestoreDns,
 * RestoreTraffic and CloseSession close the sessions.
 */
using Torsalor.Logging;
using Torsalor.Utilities;
using Torsalor.WFP.Native;
using System;
using System.Runtime.InteropServices;

namespace Torsalor.WFP
{
	/// <summary>
	/// Payload of FilterError: the raw non-zero WFP status and the message CheckError was given.
	/// </summary>
	public class FilterErrorEventArgs : EventArgs
	{
		public uint ErrorCode { get; }
		public string ErrorMessage { get; }

		public FilterErrorEventArgs(uint errorCode, string errorMessage)
		{
			ErrorCode = errorCode;
			ErrorMessage = errorMessage;
		}
	}

	public static class FilterManager
	{
		private const uint RpcCAuthN = 10;
		/// <summary>
		/// Sublayer-add status that the Block methods let through instead of treating as a failure.
		/// </summary>
		private const uint FwpEventAlreadyExists = 0x80320009;
		private const int FwpActionBlock = 0x1001;
		private const int FwpActionPermit = 0x1002;

		/// <summary>
		/// Keys for the layer that every filter is added to and for the condition fields the
		/// filters test; they are passed to WFP unchanged.
		/// </summary>
		private static readonly Guid FWPM_LAYER_ALE_AUTH_CONNECT_V4 = new Guid("c38d57d1-05a7-4c33-904f-7fbceee60e82");
		private static readonly Guid FwpmConditionIPRemotePort = new Guid("c35a604d-d22b-4e1a-91b4-68f674ee674b");
		private static readonly Guid FWPM_CONDITION_ALE_APP_ID = new Guid("d78e1e87-8644-4ea5-9437-d809ecefc971");
		private static readonly Guid FWPM_CONDITION_INTERFACE_TYPE = new Guid("daf8cd14-e09e-4c93-a5ae-c5c13b73ffca");
		private static readonly Guid FWPM_CONDITION_IP_LOCAL_INTERFACE = new Guid("4cd62a49-59c3-4969-b7f3-bda5d32890a4");

		/// <summary>
		/// Engine session handles, one for each Block method. IntPtr.Zero means no session, and a
		/// Block method returns 0 without doing anything while its handle is set.
		/// </summary>
		private static IntPtr _dnsHandle;
		private static IntPtr _trafficHandle;

		/// <summary>
		/// Read at each Block call as the display name of the sublayer and of every filter, and as
		/// the sublayer description.
		/// </summary>
		public static string FirewallName { get; set; }

		/// <summary>
		/// Raised by CheckError for each failed WFP call, with typeof(FilterManager) as the sender
		/// because the class is static.
		/// </summary>
		public static event EventHandler<FilterErrorEventArgs> FilterError;

		/// <summary>
		/// Returns 0 on success or when a DNS session already exists, and otherwise the status of
		/// the step that failed, with _dnsHandle back at zero.
		/// </summary>
		public static uint BlockDns(Guid subLayerKey, string executablePath)
		{
			// Do not try opening new session, if one exists.
			if (_dnsHandle != IntPtr.Zero)
			{
				return 0;
			}

			// No transactions.
			FwpmSession session = new FwpmSession()
			{
				flags = 1
			};

			// The engine writes the new handle straight into _dnsHandle; if the open fails,
			// CheckError resets it and reports.
			uint hr = NativeMethods.FwpmEngineOpen0(null, RpcCAuthN, IntPtr.Zero, ref session, ref _dnsHandle);
			if (CheckError(hr, "Unable to start WFP session.", ref _dnsHandle)) return hr;

			// Create our sublayer.
			IntPtr subLayer = IntPtr.Zero;
			// Unmanaged copy of the sublayer key for FwpmSubLayerGetByKey0, which takes it by
			// pointer. It is released with FreeHGlobal near the end, and by the early returns below.
			IntPtr sublayerGuidPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
			Marshal.StructureToPtr(subLayerKey, sublayerGuidPtr, false);

			// Check for existing sublayer.
			if (NativeMethods.FwpmSubLayerGetByKey0(_dnsHandle, sublayerGuidPtr, ref subLayer) == 0)
			{
				// Status 0 means the sublayer already exists; the returned copy is needed only for
				// that test, so it is freed at once.
				NativeMethods.FwpmFreeMemory0(ref subLayer);
			}
			else
			{
				FwpmSubLayer dnsSubLayer = new FwpmSubLayer()
				{
					subLayerKey = subLayerKey,
					displayData =
					{
						name = FirewallName,
						description = FirewallName
					},
					flags = 0,
					weight = 256
				};

				hr = NativeMethods.FwpmSubLayerAdd0(_dnsHandle, ref dnsSubLayer, IntPtr.Zero);
				// Any other failure closes the session; the key buffer is freed here because the
				// early return skips its release at the end.
				if (hr != FwpEventAlreadyExists && CheckError(hr, "Unable to add WFP sublayer.", ref _dnsHandle)) { Marshal.FreeHGlobal(sublayerGuidPtr); return hr; }
			}

			// Добави app id filtering.
			// https://docs.microsoft.com/en-us/windows/desktop/FWP/applying-application-identifier-conditions-to-filters
			IntPtr appId = IntPtr.Zero;
			// WFP allocates this blob, which is released with FwpmFreeMemory0 only after all the
			// filters are added, since conditions[1] points at it for the first add.
			hr = NativeMethods.FwpmGetAppIdFromFileName0(executablePath, ref appId);
			if (CheckError(hr, $"Unable to get byte blob for executable '{executablePath}'.", ref _dnsHandle)) { Marshal.FreeHGlobal(sublayerGuidPtr); return hr; }

			// conditions[0] tests the remote port throughout, and conditions[1] is rewritten
			// between filter adds.
			FwpmFilterCondition[] conditions = new FwpmFilterCondition[2];
			// filter.filterCondition holds this pointer, so each change to conditions is copied in
			// again with ToPointer before the next FwpmFilterAdd0.
			IntPtr conditionsPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FwpmFilterCondition)) * conditions.Length);

			// One filter value is reused for all three adds. Weight 15 here and 14 for the
			// interface rule order the two permits, since WFP evaluates higher weights first
			// within a sublayer.
			FwpmFilter filter = new FwpmFilter()
			{
				subLayerKey = subLayerKey,
				displayData = new FwpmDisplayData()
				{
					name = FirewallName
				},
				weight = new FwpValue()
				{
					type = FwpDataType.FWP_UINT8,
					Data = new FwpValueData()
					{
						uint8 = 15
					}
				},
				filterCondition = conditionsPtr,
				numFilterConditions = conditions.Length,
				layerKey = FWPM_LAYER_ALE_AUTH_CONNECT_V4
			};

			// Само DNS заявки на порт 53.
			conditions[0].fieldKey = FwpmConditionIPRemotePort;
			conditions[0].matchType = FwpMatchType.FWP_MATCH_EQUAL;
			conditions[0].conditionValue.type = FwpDataType.FWP_UINT16;
			conditions[0].conditionValue.Data.uint16 = 53;

			// Добави app id filtering.
			conditions[1].fieldKey = FWPM_CONDITION_ALE_APP_ID;
			conditions[1].matchType = FwpMatchType.FWP_MATCH_EQUAL;
			conditions[1].conditionValue.type = FwpDataType.FWP_BYTE_BLOB_TYPE;
			conditions[1].conditionValue.Data.byteBlob = appId;

			// Разреши DNS заявките на приложението.
			filter.action.type = FwpActionPermit;

			// Добави филтрите.
			conditionsPtr = conditions.ToPointer(Marshal.SizeOf(typeof(FwpmFilterCondition)), conditionsPtr);
			ulong filterId = 0;
			hr = NativeMethods.FwpmFilterAdd0(_dnsHandle, ref filter, IntPtr.Zero, ref filterId);
			if (!CheckError(hr, "Unable to add DNS allow filter for app.", ref _dnsHandle))
			{
				// Second filter: with numFilterConditions at 1, only conditions[0] (remote port
				// 53) applies, so it blocks DNS from everything, and FWP_EMPTY lets the engine
				// pick the weight. For example, another process querying port 53 matches this rule
				// and can pass only through the interface rule below.
				filter.action.type = FwpActionBlock;
				filter.weight.type = FwpDataType.FWP_EMPTY;
				filter.numFilterConditions = 1;
				ulong blockFilterId = 0;

				// Блокирай всички заявки.
				hr = NativeMethods.FwpmFilterAdd0(_dnsHandle, ref filter, IntPtr.Zero, ref blockFilterId);
				if (!CheckError(hr, "Unable to add DNS blocking filter.", ref _dnsHandle))
				{
					// Third filter: a permit for port 53 when conditions[1] matches interface type
					// 23; setting numFilterConditions back to 2 brings conditions[1] back into
					// play.
					filter.weight.type = FwpDataType.FWP_UINT8;
					filter.weight.Data.uint8 = 14;
					filter.layerKey = FWPM_LAYER_ALE_AUTH_CONNECT_V4;
					filter.action.type = FwpActionPermit;
					filter.numFilterConditions = conditions.Length;

					// Добави interface type filtering.
					conditions[1].fieldKey = FWPM_CONDITION_INTERFACE_TYPE;
					conditions[1].matchType = FwpMatchType.FWP_MATCH_EQUAL;
					conditions[1].conditionValue.type = FwpDataType.FWP_UINT32;
					conditions[1].conditionValue.Data.uint32 = 23;

					// Позволи само на откритият VPN интерфейс.
					conditions.ToPointer(Marshal.SizeOf(typeof(FwpmFilterCondition)), conditionsPtr);
					ulong allowFilterId = 0;
					hr = NativeMethods.FwpmFilterAdd0(_dnsHandle, ref filter, IntPtr.Zero, ref allowFilterId);
					CheckError(hr, "Unable to add DNS allow filter for interface.", ref _dnsHandle);
				}
			}

			// Reached both on success and after a failed filter add, whose status is still in hr.
			Marshal.FreeHGlobal(sublayerGuidPtr);
			Marshal.FreeHGlobal(conditionsPtr);

			// Free the app id.
			if (appId != IntPtr.Zero) NativeMethods.FwpmFreeMemory0(ref appId);

			// Close the session if an error occurred.
			if (hr > 0)
			{
				// hr is unsigned, so any non-zero status counts as an error here.
				NativeMethods.FwpmEngineClose0(_dnsHandle);
				_dnsHandle = IntPtr.Zero;
			}

			return hr;
		}

		/// <summary>
		/// Returns 0 on success or when a traffic session already exists, and otherwise the failing
		/// status. The permits cover, in order: each listed executable, interface type 23, and the
		/// interface whose GUID is interfaceId.
		/// </summary>
		public static uint BlockUnsecureTraffic(Guid subLayerKey, Guid interfaceId, params string[] executablePaths)
		{
			// Do not try opening new session, if one exists.
			if (_trafficHandle != IntPtr.Zero)
			{
				return 0;
			}

			// No transactions.
			FwpmSession session = new FwpmSession()
			{
				flags = 1
			};

			uint hr = NativeMethods.FwpmEngineOpen0(null, RpcCAuthN, IntPtr.Zero, ref session, ref _trafficHandle);
			if (CheckError(hr, "Unable to start WFP session.", ref _trafficHandle)) return hr;

			// Create our sublayer.
			IntPtr subLayer = IntPtr.Zero;
			// Same sublayer lookup and creation as BlockDns, but on the traffic session.
			IntPtr sublayerGuidPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
			Marshal.StructureToPtr(subLayerKey, sublayerGuidPtr, false);

			// Check for existing sublayer.
			if (NativeMethods.FwpmSubLayerGetByKey0(_trafficHandle, sublayerGuidPtr, ref subLayer) == 0)
			{
				NativeMethods.FwpmFreeMemory0(ref subLayer);
			}
			else
			{
				FwpmSubLayer securitySubLayer = new FwpmSubLayer
				{
					subLayerKey = subLayerKey,
					displayData =
					{
						name = FirewallName,
						description = FirewallName
					},
					flags = 0,
					weight = 256
				};

				hr = NativeMethods.FwpmSubLayerAdd0(_trafficHandle, ref securitySubLayer, IntPtr.Zero);
				if (hr != FwpEventAlreadyExists && CheckError(hr, "Unable to add WFP sublayer.", ref _trafficHandle)) { Marshal.FreeHGlobal(sublayerGuidPtr); return hr; }
			}

			// Добави app id filtering.
			// https://docs.microsoft.com/en-us/windows/desktop/FWP/applying-application-identifier-conditions-to-filters.
			FwpmFilterCondition[] conditions = new FwpmFilterCondition[2];
			IntPtr conditionsPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FwpmFilterCondition)) * conditions.Length);

			FwpmFilter filter = new FwpmFilter()
			{
				subLayerKey = subLayerKey,
				displayData = new FwpmDisplayData()
				{
					name = FirewallName
				},
				weight = new FwpValue()
				{
					type = FwpDataType.FWP_UINT8,
					Data = new FwpValueData()
					{
						uint8 = 15
					}
				},
				filterCondition = conditionsPtr,
				numFilterConditions = conditions.Length,
				layerKey = FWPM_LAYER_ALE_AUTH_CONNECT_V4
			};

			// Stays true only if the permit for every executable was added; a failure stops the
			// loop and skips the block and interface filters.
			bool clear = true;
			foreach (string executable in executablePaths)
			{
				IntPtr appId = IntPtr.Zero;
				hr = NativeMethods.FwpmGetAppIdFromFileName0(executable, ref appId);
				// On failure CheckError has already closed the session, and both buffers are freed
				// before returning.
				if (CheckError(hr, $"Unable to get byte blob for executable '{executable}'.", ref _trafficHandle))
				{
					Marshal.FreeHGlobal(sublayerGuidPtr);
					Marshal.FreeHGlobal(conditionsPtr);
					return hr;
				}

				// Всички заявки освен DNS заявките на порт 53.
				conditions[0].fieldKey = FwpmConditionIPRemotePort;
				// NOT_EQUAL leaves port 53 out of every filter this method adds, because
				// conditions[0] is not changed after this.
				conditions[0].matchType = FwpMatchType.FWP_MATCH_NOT_EQUAL;
				conditions[0].conditionValue.type = FwpDataType.FWP_UINT16;
				conditions[0].conditionValue.Data.uint16 = 53;

				// Добави app id filtering.
				conditions[1].fieldKey = FWPM_CONDITION_ALE_APP_ID;
				conditions[1].matchType = FwpMatchType.FWP_MATCH_EQUAL;
				conditions[1].conditionValue.type = FwpDataType.FWP_BYTE_BLOB_TYPE;
				conditions[1].conditionValue.Data.byteBlob = appId;

				// Разреши излезни connect връзки.
				filter.action.type = FwpActionPermit;

				// Добави филтрите.
				conditionsPtr = conditions.ToPointer(Marshal.SizeOf(typeof(FwpmFilterCondition)), conditionsPtr);
				ulong filterId = 0;
				// Each executable gets its own permit at weight 15, and its app id blob is freed
				// right after that add.
				hr = NativeMethods.FwpmFilterAdd0(_trafficHandle, ref filter, IntPtr.Zero, ref filterId);

				// Free the app id.
				if (appId != IntPtr.Zero) NativeMethods.FwpmFreeMemory0(ref appId);

				if (CheckError(hr, "Unable to add allow filter for app.", ref _trafficHandle))
				{
					clear = false;
					break;
				}
			}

			if (clear)
			{
				// Блокирай всички останали.
				filter.action.type = FwpActionBlock;
				filter.weight.type = FwpDataType.FWP_EMPTY;
				// With only conditions[0] applying, this blocks every connect whose remote port is
				// not 53; FWP_EMPTY lets the engine choose the weight.
				filter.numFilterConditions = 1;

				ulong blockFilterId = 0;
				hr = NativeMethods.FwpmFilterAdd0(_trafficHandle, ref filter, IntPtr.Zero, ref blockFilterId);
				if (!CheckError(hr, "Unable to add blocking filter.", ref _trafficHandle))
				{
					// Разреши входящи/изходящи през VPN интерфейс.
					filter.weight.type = FwpDataType.FWP_UINT8;
					// Permit through interface type 23 at weight 14, below the app permits.
					filter.weight.Data.uint8 = 14;
					filter.layerKey = FWPM_LAYER_ALE_AUTH_CONNECT_V4;
					filter.action.type = FwpActionPermit;
					filter.numFilterConditions = conditions.Length;

					// Добави interface type filtering.
					conditions[1].fieldKey = FWPM_CONDITION_INTERFACE_TYPE;
					conditions[1].matchType = FwpMatchType.FWP_MATCH_EQUAL;
					conditions[1].conditionValue.type = FwpDataType.FWP_UINT32;
					conditions[1].conditionValue.Data.uint32 = 23;

					// Интерфейс за трафик.
					conditions.ToPointer(Marshal.SizeOf(typeof(FwpmFilterCondition)), conditionsPtr);
					ulong allowFilterId = 0;
					hr = NativeMethods.FwpmFilterAdd0(_trafficHandle, ref filter, IntPtr.Zero, ref allowFilterId);
					CheckError(hr, "Unable to add allow filter for interface type.", ref _trafficHandle);

					// Позволи само на открития VPN интерфейс.
					filter.weight.type = FwpDataType.FWP_UINT8;
					// Last permit, at weight 13, for connects leaving through the interface named
					// by interfaceId.
					filter.weight.Data.uint8 = 13;
					filter.layerKey = FWPM_LAYER_ALE_AUTH_CONNECT_V4;
					filter.action.type = FwpActionPermit;
					filter.numFilterConditions = conditions.Length;

					// Подготви интерфейса.
					IntPtr luidGuidNativePtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
					Marshal.StructureToPtr(interfaceId, luidGuidNativePtr, false);

					// GUID към LUID.
					ulong luid = 0;
					// The API takes the interface GUID by pointer, hence the unmanaged copy above,
					// and returns the LUID in luid.
					NativeMethods.ConvertInterfaceGuidToLuid(luidGuidNativePtr, ref luid);

					// Подготви филтъра за запис.
					IntPtr luidValuePtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ulong)));
					Marshal.StructureToPtr(luid, luidValuePtr, false);

					// Добави local interface filtering.
					conditions[1].fieldKey = FWPM_CONDITION_IP_LOCAL_INTERFACE;
					conditions[1].matchType = FwpMatchType.FWP_MATCH_EQUAL;
					conditions[1].conditionValue.type = FwpDataType.FWP_UINT64;
					// FWP_VALUE0 carries 64-bit values by pointer, so the LUID sits in its own
					// buffer, which must stay allocated until the add below reads it.
					conditions[1].conditionValue.Data.uint64 = luidValuePtr;

					// Интерфейс за трафик.
					conditions.ToPointer(Marshal.SizeOf(typeof(FwpmFilterCondition)), conditionsPtr);
					ulong allowNetworkFilterId = 0;
					hr = NativeMethods.FwpmFilterAdd0(_trafficHandle, ref filter, IntPtr.Zero, ref allowNetworkFilterId);
					CheckError(hr, "Unable to add allow filter for interface.", ref _trafficHandle);

					// Both interface buffers are freed only after FwpmFilterAdd0 has used them.
					Marshal.FreeHGlobal(luidGuidNativePtr);
					Marshal.FreeHGlobal(luidValuePtr);
				}
			}

			Marshal.FreeHGlobal(sublayerGuidPtr);
			Marshal.FreeHGlobal(conditionsPtr);

			// Close the session if an error occurred.
			if (hr > 0)
			{
				NativeMethods.FwpmEngineClose0(_trafficHandle);
				_trafficHandle = IntPtr.Zero;
			}

			return hr;
		}

		/// <summary>
		/// Closes the BlockDns session and clears _dnsHandle so BlockDns can open one again; no
		/// filter is deleted explicitly.
		/// </summary>
		public static void RestoreDns()
		{
			if (_dnsHandle != IntPtr.Zero)
			{
				NativeMethods.FwpmEngineClose0(_dnsHandle);
				_dnsHandle = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Same as RestoreDns, for the BlockUnsecureTraffic session.
		/// </summary>
		public static void RestoreTraffic()
		{
			if (_trafficHandle != IntPtr.Zero)
			{
				NativeMethods.FwpmEngineClose0(_trafficHandle);
				_trafficHandle = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Each Restore method does nothing when its handle is zero, so this call has no effect
		/// when no session is open.
		/// </summary>
		public static void CloseSession()
		{
			RestoreDns();
			RestoreTraffic();
		}

		/// <summary>
		/// Returns false for status 0. Otherwise it closes and zeroes the caller's handle field,
		/// passed by ref, then raises FilterError and logs "message (code)" before returning true.
		/// For example, code 5 on the open logs "Unable to start WFP session. (5)".
		/// </summary>
		private static bool CheckError(uint errorCode, string message, ref IntPtr handle)
		{
			if (errorCode == 0)
			{
				return false;
			}

			if (handle != IntPtr.Zero)
			{
				NativeMethods.FwpmEngineClose0(handle);
				handle = IntPtr.Zero;
			}

			FilterError?.Invoke(typeof(FilterManager), new FilterErrorEventArgs(errorCode, message));
			Logger.DefaultInstance.Write($"{message} ({errorCode})", "WFP");

			return true;
		}
	}
}
