/*
 * Position state carried between IEnvelope.MoveFirst, MoveNext, GetHeader and GetPayload.
 */
using System;

namespace jalderia.invocation
{
	public struct tCursor
	{
		public IntPtr pPage;
		public IntPtr pSection;
		public UInt32 cbOffset;
	}

}
