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
	/// Describes one directory entry. Every call is PreserveSig, so GetHash, GetIdentity, GetState
	/// and GetTime hand back their value directly with no HRESULT to check, while GetResource
	/// returns its HRESULT and the resource through the out parameter.
	/// </summary>
	[ComImport, Guid("ff6b342d-aa95-4204-8c52-887b55c961ea"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(false), SuppressUnmanagedCodeSecurity]
	public interface IDirectoryResource
	{
		/// <summary>
		/// Retrieves Item's hash code
		/// </summary>
		[PreserveSig]
		uint GetHash();

		/// <summary>
		/// Retrieves Item's Identity String
		/// </summary>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "jalderia.collections.directory.StringRef")]
		string GetIdentity();

		/// <summary>
		/// Retrieves Item's Current State
		/// </summary>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		tLifecycle.tStates GetState();

		/// <summary>
		/// Retrieves Item's underlying resource
		/// </summary>
		[PreserveSig]
		int GetResource(out Interop.Core.BaseInterface unknown);

		/// <summary>
		/// Retrieves Item's last recorded time
		/// </summary>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.I8)]
		Int64 GetTime();
	}
}
