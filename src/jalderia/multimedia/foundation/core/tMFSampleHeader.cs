using System;


namespace jalderia.multimedia.foundation.core
{
	/// <summary>
	/// The layout matches the header read through IMediaSamples.GetHeader.
	/// </summary>
	struct tMFSampleHeader
	{
		/// <summary>
		/// Data state
		/// </summary>
		public Int32 hrStatus;

		/// <summary>
		/// The index of the stream that produced the sample.
		/// </summary>
		public UInt32 dwStreamIndex;

		/// <summary>
		/// Sample Data Flags
		/// </summary>
		public UInt32 dwStreamFlags;

		/// <summary>
		/// Provider Time-stamp
		/// </summary>
		public Int64 llTimestamp;
	}
}
