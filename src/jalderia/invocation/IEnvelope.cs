/*
 * Exposes a sectioned envelope tagged by a schema Guid: callers walk sections with a tCursor from
 * MoveFirst through MoveNext, reading each header and payload.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using jalderia.core;

namespace jalderia.invocation
{
	[ComImport, Guid("41339104-ff97-49f9-9537-3f892177095b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(false), SuppressUnmanagedCodeSecurity]
	public interface IEnvelope
	{
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "jalderia.invocation.GuidRef")]
		Guid Schema();
		[PreserveSig]
		UInt32 SectionCount();
		[PreserveSig]
		int MoveFirst(out tCursor pCursor);
		[PreserveSig]
		int MoveNext(ref tCursor pCursor);

		[PreserveSig]
		unsafe int GetHeader(ref tCursor pCursor, [MarshalAs(UnmanagedType.Struct)] out tSectionHeader header);

		/// <summary>
		/// cbBuffer is passed by reference, so the callee can write a byte count back.
		/// </summary>
		[PreserveSig]
		unsafe int GetPayload(ref tCursor pCursor, ref UInt32 cbBuffer, Byte *pBuffer);
	}
}
