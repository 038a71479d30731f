using jalderia.core;
using Interop.Core;
using jalderia.concurrency;
using jalderia;
using jalderia.system;

namespace jalderia.collections.directory
{
	/// <summary>
	/// How a callback is enlisted. The values are passed as a uint across the interface, so their
	/// order must stay fixed.
	/// </summary>
	public enum tEnlistAction : uint
	{
		/// <summary>
		/// Member <c>Observe => 0</c>.
		/// </summary>
		Observe,
		/// <summary>
		/// Member <c>IterateObserve => 1</c>.
		/// </summary>
		IterateObserve,
		/// <summary>
		/// Member <c>Iterate => 2</c>.
		/// </summary>
		Iterate
	}
}
