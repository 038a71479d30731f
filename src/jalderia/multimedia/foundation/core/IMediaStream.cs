using System;
using System.Runtime.InteropServices;
using Interop.Core;

namespace jalderia.multimedia.foundation.core
{
	/// <summary>
	/// Represents a stream of data such as an audio stream or a video stream.
	/// </summary>
	[System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("5f951cf2-4c1f-4bea-ad8d-5a57291a598b"), System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown), System.Runtime.InteropServices.ComVisible(false), System.Security.SuppressUnmanagedCodeSecurity()]
	public interface IMediaStream
	{

		/// <summary>
		/// Gets the event stream for this media stream.
		/// </summary>
		[PreserveSig]
		int GetEventStream(out IMediaEventStream stream);
		/// <summary>
		/// Gets the source for this media stream.
		/// </summary>
		[PreserveSig]
		int GetSource(out BaseInterface source);
	}
}
