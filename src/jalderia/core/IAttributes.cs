using System;
using System.Runtime.InteropServices;
using System.Security;
using jalderia.core;

namespace jalderia.core
{
	/// <summary>
	/// A read-only list of attributes, each keyed by a GUID and tagged with a GUID type. The value
	/// is reached only through a raw pointer plus a byte count, so callers must read no more than
	/// cbValue bytes at pValue.
	/// </summary>
	[ComImport, Guid("398b311b-060c-4d38-a9bd-29751f260b4e"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(false), SuppressUnmanagedCodeSecurity]
	public interface IAttributes
	{
		/// <summary>
		/// Retrieves the number of attributes
		/// </summary>
		[PreserveSig]
		UInt32 AttributeCount();

		/// <summary>
		/// Retrieves the cAttribute'th attribute
		/// </summary>
		/// <param name="cAttribute">offset in array of attributes</param>
		/// <param name="key">GUID which the client uses to identify the attribute.</param>
		/// <param name="type">Identifier of what type the value is</param>
		/// <param name="cbValue">size of the value in pValue</param>
		/// <param name="pValue">Address of the value to be attached</param>
		[PreserveSig]
		int GetAttribute(UInt32 cAttribute, out Guid key, out Guid type, out UInt32 cbValue, out IntPtr pValue);

		/// <summary>
		/// Attempts to retrieve the key attribute from the attribute list.
		/// <see cref="GetAttribute"/> provides retrieval by array ID offset <see cref="LookupAttribute"/> provides reverse
		/// association from key to value.
		/// </summary>
		/// <param name="key">GUID which the client uses to identify the attribute.</param>
		/// <param name="type">Identifier of what type the value is</param>
		/// <param name="cbValue">size of the value in pValue</param>
		/// <param name="pValue">Address of the value to be attached</param>
		[PreserveSig]
		int LookupAttribute(ref Guid key, out Guid type, out UInt32 cbValue, out IntPtr pValue);
	}
}
