/*
 * Only the members of each native enumeration that this code sets are declared, and their values
 * must equal the native ones. Structs embed one another by value and keep native pointers as
 * IntPtr, so whoever builds one owns the memory behind each pointer field and must keep it alive
 * while the struct is in use.
 */
using System;
using System.Runtime.InteropServices;

namespace Torsalor.WFP.Native
{
	// Laid out as fwptypes.h and fwpmtypes.h define them, for FWPUClnt.dll.

	internal enum FwpDataType
	{
		FWP_EMPTY = 0,
		FWP_UINT8 = 1,
		FWP_UINT16 = 2,
		FWP_UINT32 = 3,
		FWP_UINT64 = 4,
		FWP_BYTE_BLOB_TYPE = 12
	}

	internal enum FwpMatchType
	{
		FWP_MATCH_EQUAL = 0,
		FWP_MATCH_NOT_EQUAL = 10
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct FwpmDisplayData
	{
		[MarshalAs(UnmanagedType.LPWStr)]
		public string name;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string description;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct FwpByteBlob
	{
		public uint size;
		public IntPtr data;
	}

	/// <summary>
	/// The union of FWP_VALUE0 and FWP_CONDITION_VALUE0; 64-bit values and blobs are pointers.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	internal struct FwpValueData
	{
		/// <summary>
		/// Every member starts at offset 0, so the IntPtr members make the union pointer-sized.
		/// FwpValue.type chooses the member to read: FWP_UINT32 uses uint32, while FWP_UINT64 uses
		/// uint64 as a pointer to an 8-byte value.
		/// </summary>
		[FieldOffset(0)] public byte uint8;
		[FieldOffset(0)] public ushort uint16;
		[FieldOffset(0)] public uint uint32;
		[FieldOffset(0)] public IntPtr uint64;
		[FieldOffset(0)] public IntPtr byteBlob;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct FwpValue
	{
		public FwpDataType type;
		public FwpValueData Data;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct FwpmSession
	{
		public Guid sessionKey;
		public FwpmDisplayData displayData;
		public uint flags;
		public uint txnWaitTimeoutInMSec;
		public uint processId;
		public IntPtr sid;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string username;
		/// <summary>
		/// A 4-byte BOOL kept as int.
		/// </summary>
		public int kernelMode;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct FwpmSubLayer
	{
		public Guid subLayerKey;
		public FwpmDisplayData displayData;
		public uint flags;
		public IntPtr providerKey;
		public FwpByteBlob providerData;
		public ushort weight;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct FwpmFilterCondition
	{
		public Guid fieldKey;
		public FwpMatchType matchType;
		public FwpValue conditionValue;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct FwpmAction
	{
		public int type;
		public Guid filterType;
	}

	[StructLayout(LayoutKind.Explicit)]
	internal struct FwpmFilterContext
	{
		/// <summary>
		/// Both members overlap at offset 0, so the struct takes the Guid's 16 bytes.
		/// </summary>
		[FieldOffset(0)] public ulong rawContext;
		[FieldOffset(0)] public Guid providerContextKey;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct FwpmFilter
	{
		public Guid filterKey;
		public FwpmDisplayData displayData;
		public uint flags;
		public IntPtr providerKey;
		public FwpByteBlob providerData;
		public Guid layerKey;
		public Guid subLayerKey;
		public FwpValue weight;
		/// <summary>
		/// The count of FwpmFilterCondition structs laid out one after another at filterCondition,
		/// a block such as Extensions.ToPointer fills.
		/// </summary>
		public int numFilterConditions;
		public IntPtr filterCondition;
		public FwpmAction action;
		public FwpmFilterContext context;
		public IntPtr reserved;
		public ulong filterId;
		public FwpValue effectiveWeight;
	}
}
