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
	/// Maintains list of IDs and Resources that have been visited during a task's execution
	/// </summary>
	[ComImport, Guid("1eda6fd9-ebc5-476b-b845-2b02f8079bad"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(false), SuppressUnmanagedCodeSecurity]
	public interface IDirectory
	{
		/// <summary>
		/// Retrieves a CLSID specific IObserver for directory entries
		/// </summary>
		/// <param name="pObserver">Observer context interface</param>
		[PreserveSig]
		int GetObserver(out IAsyncObserver pObserver);
	}
}
