using System;
using System.Runtime.InteropServices;
using System.Security;
using jalderia.core;
using Interop.Core;
using jalderia.concurrency;

namespace jalderia.invocation
{
	/// <summary>
	/// Is a COM object that can handle an envelope with commands.
	/// </summary>
	[ComImport, Guid("6314975b-79ad-43d7-86ac-c57afd69614c"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(false), SuppressUnmanagedCodeSecurity]
	public interface ICommandTarget
	{
		/// <summary>
		/// Starts an asynchronous command operation
		/// </summary>
		/// <param name="envelope">Command envelope</param>
		/// <param name="pState">user state for asynchronous operation</param>
		[PreserveSig]
		int BeginCommand(ICommandEnvelope envelope, IAsyncCallback pAsyncCallback, IntPtr pState);
		/// <summary>
		/// Completes asynchronous command operation
		/// </summary>
		/// <param name="result">Asynchronous result</param>
		/// <param name="response">Resulting response envelope</param>
		[PreserveSig]
		int EndCommand(IResult result, out IResponseEnvelope response);
	}
}
