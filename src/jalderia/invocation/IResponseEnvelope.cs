/*
 * Reads a command's response: GetResponse fills a tResponse by reference, and GetArguments reads
 * an argument section through a caller-supplied byte pointer.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using jalderia.core;
using Interop.Core;

namespace jalderia.invocation
{
	[ComImport, Guid("79ed4279-3cf0-43ae-a7ef-cc2f83cd76ea"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(false), SuppressUnmanagedCodeSecurity]
	public interface IResponseEnvelope
	{
		[PreserveSig]
		int GetResponse([MarshalAs(UnmanagedType.Struct)] ref tResponse response);
		/// <summary>
		/// Unlike ICommandEnvelope.GetArguments, ppDirect here is passed by value.
		/// </summary>
		[PreserveSig]
		unsafe int GetArguments([MarshalAs(UnmanagedType.Struct)] ref tSectionHeader section, IntPtr ppDirect, Byte *pBuffer);
	}
}
