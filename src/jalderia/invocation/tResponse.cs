/*
 * Response header filled by IResponseEnvelope.GetResponse, with the same fields and order as
 * tCommand.
 */
using System;
using System.Runtime.InteropServices;
using jalderia.core;

namespace jalderia.invocation
{
	public struct tResponse
	{
		public Guid iidInterface;
		public uint piidMethod;
		public uint dwPrototype;
		public Int32 hrResult;
	}

}
