using System;
using System.Runtime.InteropServices;
using System.Security;
using jalderia.core;
using Interop.Core;

namespace jalderia.concurrency
{
	/// <summary>
	/// Used to carry the asynchronous context of an action.
	/// </summary>
	/// <remarks>The result is language/platform specific as it allows for activity context and state merging
	/// into one layered contextual state.<para/>
	/// Technically speaking, clients may choose not to inspect the state of the result as errors are to be
	/// raised in the originator's execution context through the asynchronous operation's completion routine.</remarks>
	[ComImport, Guid("d540ab2d-8c97-446a-bce4-fc63168cbd60"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(false), SuppressUnmanagedCodeSecurity]
	public interface IResult
	{
		/// <summary>
		/// Retrieves the user state that was passed to this <see cref="IResult"/> upon creation.
		/// </summary>
		/// <remarks>This state is for identifying information for the client, such as a who, what, how questions.
		/// For example: Who ... am I? What ... do I do? How? ... what command caused the error?:</remarks>
		[PreserveSig]
		IntPtr GetState();
	}
}
