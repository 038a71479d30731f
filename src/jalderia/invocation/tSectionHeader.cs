/*
 * Per-section header from IEnvelope.GetHeader and both GetArguments methods.
 */
using System;
using System.Runtime.InteropServices;
using jalderia.core;

namespace jalderia.invocation
{
	public struct tSectionHeader
	{
		public Guid idSection;
		public UInt32 cbSection;
		public UInt32 dwPrototype;
	}

}
