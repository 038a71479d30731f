/*
 * Writes typed values into an envelope being built, with one method per primitive, Guid, narrow or
 * wide string and pointer-plus-count array, each returning an HRESULT rather than throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using jalderia.core;
using jalderia.concurrency;

namespace jalderia.invocation
{
	[ComImport, Guid("a090005c-cefb-4c0a-8d78-73b44c5fcb55"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(false), SuppressUnmanagedCodeSecurity]
	public interface IEnvelopeEncoder
	{
		/// <summary>
		/// Native callers bind by vtable slot, so methods must not be reordered or inserted
		/// mid-list.
		/// </summary>
		[PreserveSig]
		int WriteSByte(SByte v);
		[PreserveSig]
		int WriteByte(Byte v);
		[PreserveSig]
		int WriteInt16(Int16 v);
		[PreserveSig]
		int WriteUInt16(UInt16 v);
		[PreserveSig]
		int WriteInt32(Int32 v);
		[PreserveSig]
		int WriteUInt32(UInt32 v);
		[PreserveSig]
		int WriteInt64(Int64 v);
		[PreserveSig]
		int WriteUInt64(UInt64 v);
		[PreserveSig]
		int WriteFloat(Single v);
		[PreserveSig]
		int WriteDouble(Double v);
		[PreserveSig]
		int WriteGuid(ref Guid g);
		/// <summary>
		/// LPStr marshals a null-terminated ANSI string, while WriteWStr sends UTF-16 through
		/// LPWStr.
		/// </summary>
		[PreserveSig]
		int WriteStr([MarshalAs(UnmanagedType.LPStr)] String p);
		[PreserveSig]
		int WriteWStr([MarshalAs(UnmanagedType.LPWStr)]String p);
		/// <summary>
		/// Array writers take a raw pointer plus count, so managed arrays must be pinned, for
		/// example with fixed.
		/// </summary>
		[PreserveSig]
		unsafe int WriteSByteArray(SByte *p, UInt32 c);
		[PreserveSig]
		unsafe int WriteByteArray(Byte *p, UInt32 c);
		[PreserveSig]
		unsafe int WriteInt16Array(Int16 *p, UInt32 c);
		[PreserveSig]
		unsafe int WriteUInt16Array(UInt16 *p, UInt32 c);
		[PreserveSig]
		unsafe int WriteInt32Array(Int32 *p, UInt32 c);
		[PreserveSig]
		unsafe int WriteUInt32Array(UInt32 *p, UInt32 c);
		[PreserveSig]
		unsafe int WriteInt64Array(Int64 *p, UInt32 c);
		[PreserveSig]
		unsafe int WriteUInt64Array(UInt64 *p, UInt32 c);
		[PreserveSig]
		unsafe int WriteFloatArray(Single *p, UInt32 c);
		[PreserveSig]
		unsafe int WriteDoubleArray(Double *p, UInt32 c);
		[PreserveSig]
		unsafe int WriteGuidArray(Guid *p, UInt32 c);
	}
}
