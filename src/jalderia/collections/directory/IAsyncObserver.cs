using System;
using System.Runtime.InteropServices;
using System.Security;
using jalderia.core;
using Interop.Core;
using jalderia.concurrency;
using jalderia;
using jalderia.system;

namespace jalderia.collections.directory
{
	/// <summary>
	/// Used to asynchronously enlist items and/or update from the directory
	/// </summary>
	[ComImport, Guid("1e930530-cd56-4695-9e8f-3c724df347bb"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(false), SuppressUnmanagedCodeSecurity]
	public interface IAsyncObserver
	{
		/// <summary>
		/// Enlists an IDirectoryCallback with specified observation/enlistment action.
		/// </summary>
		/// <param name="callback">Asynchronous callback for reporting asynchronous changes/state changes to directory entries</param>
		/// <param name="action">How the callback is to be enlisted</param>
		/// <param name="pAsyncCallback">Callback instance to be invoked as part of the asynchronous operation's conclusion</param>
		/// <param name="pState">Provider state</param>
		/// <remarks>
		/// Report errors through the completion method, if any. As errors are rising of the execution context, the
		/// object executing the callback may not receive errors and may simply receive updates via other means or simply
		/// receive nothing. Either way, the main asynchronous conclusion mechanism of the platform is responsible for 
		/// rising errors.
		/// </remarks>
		[PreserveSig]
		int BeginEnlist(IObserverCallback callback, tEnlistAction action, IAsyncCallback pAsyncCallback, IntPtr pState);

		/// <summary>
		/// This methods concludes the asynchronous operation and harvests any error state, if any.
		/// </summary>
		/// <param name="result">Operation/Progress state</param>
		[PreserveSig]
		int EndEnlist(IResult result);

		/// <summary>
		/// This method harvests the list of items that had experienced an artifact and takes the appropriate actions.
		/// </summary>
		/// <param name="callback">Callback for receiving notifications about the list of items reviewed for artifacts.</param>
		/// <param name="fIterate">Signals whether an iteration should be performed. There is only one iteration per session and a session ends
		///	when <see cref="EndDefect"/> or <see cref="EndEnlist"/> are called.</param>
		[PreserveSig]
		int BeginDefect(IObserverCallback callback, [MarshalAs(UnmanagedType.Bool)] bool fIterate, IAsyncCallback pAsyncCallback, IntPtr pState);

		/// <summary>
		/// This methods concludes the harvesting operation and closes the session.
		/// </summary>
		[PreserveSig]
		int EndDefect(IResult result);
	}
}
