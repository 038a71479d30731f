using jalderia.core;
using Interop.Core;
using jalderia.concurrency;
using jalderia;
using jalderia.system;

namespace jalderia.collections.directory
{
	/// <summary>
	/// The enlisted action
	/// </summary>
	public enum tAction : uint
	{
		/// <summary>
		/// Member <c>Added => 0</c>.
		/// </summary>
		Added,
		/// <summary>
		/// Member <c>Removed => 1</c>.
		/// </summary>
		Removed,
		/// <summary>
		/// Member <c>Updated => 2</c>.
		/// </summary>
		Updated
	}
}
