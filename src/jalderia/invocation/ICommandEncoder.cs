/*
 * Brackets the encoding of one call: BeginCommand names the target interface by IID and the method
 * by number, and EndCommand pairs with it.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using jalderia.core;
using Interop.Core;
using jalderia.concurrency;

namespace jalderia.invocation
{
	[ComImport, Guid("99298042-c9b1-4148-a3e5-ed9f3f2c5b97"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(false), SuppressUnmanagedCodeSecurity]
	public interface ICommandEncoder
	{
		[PreserveSig]
		int BeginCommand(ref Guid idInterface, UInt32 idMethod);

		[PreserveSig]
		int EndCommand();
	}
}
