using System;
using System.Runtime.InteropServices;
using System.Security;
using jalderia.core;
using Interop.Core;
using jalderia.concurrency;

using jalderia;
namespace jalderia.multimedia.foundation.core
{
	/// <summary>
	/// Received event notifications from media sources
	/// </summary>
	[ComImport, Guid("3a83204e-f1c8-45bf-97ba-17dea2f60bd2"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(false), SuppressUnmanagedCodeSecurity]
	public interface IMediaEventStreamCallback
	{
		/// <summary>
		/// Fires events based on media stream activities.
		/// </summary>
		[PreserveSig]
		int OnEvent(IMediaEventStream stream, tMediaStreamEvents evt, Interop.Core.BaseInterface payload, IntPtr pCookie);
	}
}
