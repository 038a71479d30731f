using System;
using System.Runtime.InteropServices;
using System.Security;
using jalderia;
using jalderia.core;
using Interop.Core;

namespace jalderia.multimedia.foundation.core
{
	/// <summary>
	/// Represents a media source such as a file or a device such as a camera or a microphone.
	/// </summary>
	[ComImport, Guid("36ba5fc2-dbf2-4f95-8f9c-62e7acafca65"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(false), SuppressUnmanagedCodeSecurity]
	public interface IMediaSource
	{
		/// <summary>
		/// Gets the interface for asynchronous operations (ICallback).
		/// </summary>
		[PreserveSig]
		UInt32 GetObserver(ref IntPtr ppObserver);

		/// <summary>
		/// Retrieves the number of available media streams.
		/// </summary>
		[PreserveSig]
		UInt32 StreamCount();

		/// <summary>
		/// Retrieves the cStream'th media stream
		/// </summary>
		[PreserveSig]
		int GetStream(UInt32 cStream, out IMediaStream stream);
	}
}
