using System;
using System.Runtime.InteropServices;
using System.Security;
using jalderia.core;
using Interop.Core;

namespace jalderia.concurrency
{
	/// <summary>
	/// an asynchronous operation has concluded
	/// </summary>
	[ComImport, Guid("3a5fec52-b689-4e3a-8b10-aa9789c9430a"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(false), SuppressUnmanagedCodeSecurity]
	public interface IAsyncCallback
	{
		/// <summary>
		/// the synchronous operation is fully completed.
		/// </summary>		
		/// <param name="pResult">A pointer to an IResult that represents the state of current Asynchronous operation,
		/// you have the oppurtunity to get the result or error of the operation.
		/// </param>
		[PreserveSig]
		int OnComplete(IResult pResult);
	}
}
