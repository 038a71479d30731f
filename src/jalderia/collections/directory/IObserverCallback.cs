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
	/// Used to notify observering clients of directory changes
	/// </summary>
	[ComImport, Guid("b064d46a-0c38-40c0-8c0c-c3145acc0958"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(false), SuppressUnmanagedCodeSecurity]
	public interface IObserverCallback
	{
		/// <summary>
		/// Notifies the enlisted state of the item
		/// </summary>
		/// <param name="action">Notified action of item</param>
		/// <param name="item">Item being notified</param>
		/// <param name="pCookie">user context</param>
		[PreserveSig]
		int Notify(IAsyncObserver observer, tAction action, IDirectoryResource item, IntPtr pCookie);
	}
}
