/*
 * Command header filled by ICommandEnvelope.GetCommand; tResponse has the identical layout.
 */
using System;
using System.Runtime.InteropServices;
using jalderia.core;

namespace jalderia.invocation
{
	public struct tCommand
	{
		public Guid iidInterface;
		public uint piidMethod;
		public uint dwPrototype;
		public Int32 hrResult;
	}
}
