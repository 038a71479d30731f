using System;
using System.Runtime.InteropServices;
using System.Security;
using jalderia.core;
using Interop.Core;

namespace jalderia.multimedia.foundation.core
{
	/// <summary>
	/// Enumerates the available state and asynchronous events produced by IMediaSource.
	/// </summary>
	[ComImport, Guid("f1edb68d-151e-4f08-b093-c0321c3ed66b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(false), SuppressUnmanagedCodeSecurity]
	public interface IMediaEventStream
	{

        /// <param name="callback">Client Callback</param>
		[PreserveSig]
		int AddCallback([MarshalAs(UnmanagedType.Interface)] IMediaEventStreamCallback callback);

		/// <param name="callback">Client Callback</param>
		[PreserveSig]
		int RemoveCallback([MarshalAs(UnmanagedType.Interface)] IMediaEventStreamCallback callback);
	}
}
