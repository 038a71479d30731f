using System;
using System.Runtime.InteropServices;
using System.Security;
using jalderia.core;
using Interop.Core;
using jalderia.concurrency;

namespace jalderia.multimedia.foundation.core
{
	/// <summary>
	/// Represents a group of media samples fetched from a source.
	/// </summary>
	[ComImport, Guid("8c3fba75-cab3-4f8e-8237-f517a95ed2cd"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(false), SuppressUnmanagedCodeSecurity]
	public interface IMediaSamples
	{
		/// <summary>
		/// Number of samples in this set.
		/// </summary>
		[PreserveSig]
		UInt32 SampleCount();
		/// <summary>
		/// Retrieves a pointer to a specific sample's header
		/// </summary>
		/// <param name="cSample">sample offset</param>
		/// <param name="cbHeader">header size</param>
		/// <param name="pHeader">header address</param>
		[PreserveSig]
		int GetHeader(UInt32 cSample, out UInt32 cbHeader, out IntPtr pHeader);

		/// <summary>
		/// Retrieves a specific sample object
		/// </summary>
		/// <param name="cSample">sample offset</param>
		/// <param name="sample">sample object</param>
		[PreserveSig]
		int GetSample(UInt32 cSample, out Interop.Core.BaseInterface sample);

		/// <summary>
		/// Copies a sample into the provided buffer
		/// </summary>
		[PreserveSig]
		unsafe int Copy(UInt32 cSample, ref UInt32 cbBuffer, byte *pBuffer);
	}
}
