namespace AvsPlayer.Feed.Audio
{
    /// <summary>
    /// The fields of a WAVEFORMATEX audio format description.
    /// </summary>
    public class WaveFormatEx
    {
        public short FormatTag { get; set; }
        public short Channels { get; set; }
        public int SamplesPerSec { get; set; }
        public int AvgBytesPerSec { get; set; }
        public short BlockAlign { get; set; }
        public short BitsPerSample { get; set; }
    }
}
