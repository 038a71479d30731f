using System;
using System.Runtime.InteropServices;
using System.Security;
using jalderia.core;
using jalderia.collections.directory;
using Interop.Core;

namespace Interop.Host
{
	/// <summary>
	/// Defines the public interface for the Bootstrap class.  
	/// </summary>
	[ComImport, Guid("99b0fdf2-865b-480b-8a58-75f8c51e5e18"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), SuppressUnmanagedCodeSecurity, ComVisible(false)]
	public interface IBootstrapper
	{
		/// <summary>
		/// Returns the class being run
		/// </summary>
		/// <param name="strClass">class name</param>
		[PreserveSig]
		int GetClass(ref String strClass);
		/// <summary>
		/// Returns the identity string of the class
		/// </summary>
		/// <param name="strClass">name of class</param>
		/// <returns>identity string of identity string</returns>
		[PreserveSig]
		int GetIdentity(ref String strClass);
		/// <summary>
		/// Gets the instantiation id of this host and class
		/// </summary>
		/// <param name="guidInstance">guid</param>
		/// <returns>instantiation identity</returns>
		[PreserveSig]
		Int32 GetInstance(ref Guid guidInstance);
		/// <summary>
		/// Adds command line argument to the list
		/// </summary>
		[PreserveSig]
		Int32 AddArguments(String strArguments);
		/// <summary>
		/// Adds WinMain command line structure if available
		/// </summary>
		[PreserveSig]
		int AddWinMain(IntPtr hInstance, IntPtr hPrevInstance, ref String lpCmdLine, Int32 nCmdShow);
		/// <summary>
		/// Adds Console command line structure if available
		/// </summary>
		[PreserveSig]
		int AddMain(Int32 argc, ref String argv, ref String envp);
		/// <summary>
		/// Gets the staging directory for this COM Counting
		/// </summary>
		[PreserveSig]
		int GetDirectory(out IDirectory directory);
		/// <summary>
		/// Returns the controlling object.
		/// </summary>
		[PreserveSig]
		int GetController(out Interop.Core.BaseInterface unknown);
		/// <summary>
		/// Resolves the internal components using the executable's install configuratio
		/// </summary>
		[PreserveSig]
		int Resolve();
		/// <summary>
		/// Initializes the controlling class
		/// </summary>
		/// <param name="unknown">externally passed controlling class</param>
		[PreserveSig]
		int Initialize(Interop.Core.BaseInterface unknown);
		/// <summary>
		/// method to execute the loaded component
		/// </summary>
		[PreserveSig]
		int Run();
		/// <summary>
		/// Released the internal controlling class instance if owned.
		/// </summary>
		[PreserveSig]
		int Shutdown();
	}
}
