/*
 * Declares a COM service-control contract: BeginCommand starts a tCommands operation
 * asynchronously, and EndCommand finishes it with the completion IResult.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using jalderia.core;
using jalderia.concurrency;

namespace Interop.Host
{
	[ComImport, Guid("8bc75a45-05a9-404a-a492-8c53be9385fd"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), SuppressUnmanagedCodeSecurity, ComVisible(false)]
	public interface IServiceControl
	{
		/// <summary>
		/// PreserveSig returns the HRESULT directly, so failures arrive as codes, not exceptions.
		/// </summary>
		[PreserveSig]
		int BeginCommand(tCommands command, IAsyncCallback pAsyncCallback, IntPtr pState);
		[PreserveSig]
		int EndCommand(IResult pResult);
	}
}
