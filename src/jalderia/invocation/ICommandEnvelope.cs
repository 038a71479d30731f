/*
 * Reads a received command: GetCommand fills a tCommand by reference, and GetArguments fills a
 * tSectionHeader for the arguments.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using jalderia.core;
using Interop.Core;

namespace jalderia.invocation
{
	[ComImport, SuppressUnmanagedCodeSecurity, Guid("d2346cff-622f-4799-a43d-9fad65dcabc8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(false)]
	public interface ICommandEnvelope
	{
		[PreserveSig]
		int GetCommand([MarshalAs(UnmanagedType.Struct)] ref tCommand command);

		/// <summary>
		/// ppDirect is passed by reference so the callee can write a pointer back, while pBuffer is
		/// passed by value.
		/// </summary>
		[PreserveSig]
		int GetArguments([MarshalAs(UnmanagedType.Struct)] ref tSectionHeader section, ref IntPtr ppDirect, IntPtr pBuffer);
	}
}
