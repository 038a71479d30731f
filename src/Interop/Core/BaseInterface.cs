using System;
using System.Runtime.InteropServices;

namespace Interop.Core
{
	/// <summary>
	/// IUnknown: the untyped interface pointer that the host hands out, cast to a typed interface
	/// (QueryInterface) after each call.
	/// </summary>
	[ComImport, Guid("00000000-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface BaseInterface
	{
	}
}
