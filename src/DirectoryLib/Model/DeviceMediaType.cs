using System;
using System.Collections.Generic;
using System.Linq;
using AvsPlayer.Feed.Audio;

namespace DirectoryLib.Model
{
    /// <summary>
    /// Model of one capture format, built from a serialized media type. Only the major type and
    /// subtype are always set; the video or audio fields are filled depending on the major type,
    /// and the rest stay at their defaults.
    /// </summary>
    public class DeviceMediaType
    {
        /// <summary>
        /// Attribute table from the deserialized media type, keyed by attribute id; it is read only
        /// while the constructor runs.
        /// </summary>
        Dictionary<Guid, jalderia.multimedia.foundation.core.MediaType.Attribute> _attributes;

        public MediaResolution FrameSize { get; set; }

        //Average data rate of the video stream.
        public UInt32 AverageBitrate { get; set; }

        public Guid MajorType
        {
            get;
            set;
        }

        //Guid argument
        //Representing video formats, video subtypes are defined in Uuids.h.

        public Guid SubType
        {
            set;
            get;

        }

        //The format type determines the structure, if any, 
        //that is used with the media type.Each format type that defines a structure also defines a globally unique identifier (GUID)

        public Guid FormatType
        {
            set;
            get;
        }

        public UInt32 FixedSizeSamples
        {
            set;
            get;
        }

        //Nominal frame rate for the attached critical timing operation

        //The upper 32 bits contain the frame rate numerator.
        //The lower 32 bits contain the frame rate denominator.
        public FrameRate Rate
        {
            set;
            get;
        }

        //Minimal frame rate for the attached critical timing operation
        //The upper 32 bits contain the frame rate numerator.
        //The lower 32 bits contain the frame rate denominator.
        public FrameRate RateMin
        {
            set;
            get;
        }

        //Maximum frame rate

        //The upper 32 bits contain the frame rate numerator.
        //The lower 32 bits contain the frame rate denominator.
        public FrameRate RateMax
        {
            set;
            get;
        }

        //Aspect ratio. This is the ratio of the horizontal spacing to vertical spacing between pixels.
        

        //The upper 32 bits contain the horizontal aspect ratio; i.e., how many pixels apart horizontally.
        //The lower 32 bits contain the vertical aspect ratio; i.e., how many pixels apart vertically.
        public AspectRatio PixelAspectRatio
        {
            set;
            get;
        }

        //True if all data samples are sync points.
        public bool IsAllSamplesindependent
        {
            set;
            get;
        }

        //Size of a single sample, in bytes.
        public UInt32 SampleSize
        {
            set;
            get;
        }

        //Uses values from enum MFVideoInterlaceMode.
        public InterlaceMode Interlace
        {
            set;
            get;
        }

        //Used for audio only
        public WaveFormatEx WaveFormat
        {
            set;
            get;
        }

        public DeviceMediaType(byte[] privateData)
        {
            // The constructor parses at once, so a bad blob fails here rather than on first use.
            jalderia.multimedia.foundation.core.MediaType mediaType = jalderia.multimedia.foundation.core.MediaType.Deserialize(privateData, true);
            _attributes = mediaType.Attributes;

            //Parse it already
            ParsePrivateData();
        }

        private void ParsePrivateData()
        {
            jalderia.multimedia.foundation.core.MediaType.Attribute _majorType;
            // The TryGetValue result is ignored; a missing key leaves the attribute at its default
            // and the cast below then depends on what that default holds.
            _attributes.TryGetValue(jalderia.multimedia.foundation.core.MediaTypeAttributeId.MF_MT_MAJOR_TYPE, out _majorType);
            // An unboxing cast, so the stored value must be a Guid or this throws
            // InvalidCastException.
            this.MajorType = (Guid)_majorType.@var.data;

            jalderia.multimedia.foundation.core.MediaType.Attribute _subtype;
            _attributes.TryGetValue(jalderia.multimedia.foundation.core.MediaTypeAttributeId.MF_MT_SUBTYPE, out _subtype);
            this.SubType = (Guid)_subtype.@var.data;

            // A major type that is neither video nor audio is kept but gets no further parsing,
            // leaving FrameSize, Rate and WaveFormat unset.
            if (this.MajorType == jalderia.multimedia.foundation.core.MediaTypeAttributeId.VIDEO_MAJOR_TYPE_VALUE)
            {
                ParseVideoData();
            }

            if (this.MajorType == jalderia.multimedia.foundation.core.MediaTypeAttributeId.AUDIO_MAJOR_TYPE_VALUE)
            {
                ParseAudioData();
            }

                      
        }

        private void ParseVideoData()
        {
            jalderia.multimedia.foundation.core.MediaType.Attribute _frameSize;
            _attributes.TryGetValue(jalderia.multimedia.foundation.core.MediaTypeAttributeId.MF_MT_FRAME_SIZE, out _frameSize);
            // The value is packed width high, height low; for example 0x00000500000002D0 gives
            // 1280 x 720.
            FrameSize = new MediaResolution(Convert.ToUInt64(_frameSize.@var.data));

            jalderia.multimedia.foundation.core.MediaType.Attribute _frameRate;
            _attributes.TryGetValue(jalderia.multimedia.foundation.core.MediaTypeAttributeId.MF_MT_FRAME_RATE, out _frameRate);
            // Numerator high, denominator low; 30000/1001 gives a Rate of 29.97.
            Rate = new FrameRate(Convert.ToUInt64(_frameRate.@var.data));
        }

        private void ParseAudioData()
        {
            //The waveformat is generated from the attributes supplied by the media type
            WaveFormat = new WaveFormatEx();
            // The format tag is always 1 whatever subtype the media type reports; only the fields
            // below come from the attributes.
            WaveFormat.FormatTag = 1;

            jalderia.multimedia.foundation.core.MediaType.Attribute _numChannels;
            _attributes.TryGetValue(jalderia.multimedia.foundation.core.MediaTypeAttributeId.MF_MT_AUDIO_NUM_CHANNELS, out _numChannels);
            // Convert.ToInt16 throws OverflowException for values above 32767 instead of wrapping.
            WaveFormat.Channels = Convert.ToInt16(_numChannels.@var.data);


            jalderia.multimedia.foundation.core.MediaType.Attribute _blockAlignment;
            _attributes.TryGetValue(jalderia.multimedia.foundation.core.MediaTypeAttributeId.MF_MT_AUDIO_BLOCK_ALIGNMENT, out _blockAlignment);
            WaveFormat.BlockAlign = Convert.ToInt16(_blockAlignment.@var.data);

            jalderia.multimedia.foundation.core.MediaType.Attribute _avgBytesPerSecond;
            _attributes.TryGetValue(jalderia.multimedia.foundation.core.MediaTypeAttributeId.MF_MT_AUDIO_AVG_BYTES_PER_SECOND, out _avgBytesPerSecond);
            // For PCM this is normally SamplesPerSec * BlockAlign, e.g. 48000 * 4 = 192000, but it
            // is copied as given and not checked.
            WaveFormat.AvgBytesPerSec = Convert.ToInt32(_avgBytesPerSecond.@var.data);

            jalderia.multimedia.foundation.core.MediaType.Attribute _samplesPerSecond;
            _attributes.TryGetValue(jalderia.multimedia.foundation.core.MediaTypeAttributeId.MF_MT_AUDIO_SAMPLES_PER_SECOND, out _samplesPerSecond);
            WaveFormat.SamplesPerSec = Convert.ToInt32(_samplesPerSecond.@var.data);

            jalderia.multimedia.foundation.core.MediaType.Attribute _bitsPerSample;
            _attributes.TryGetValue(jalderia.multimedia.foundation.core.MediaTypeAttributeId.MF_MT_AUDIO_BITS_PER_SAMPLE, out _bitsPerSample);
            WaveFormat.BitsPerSample = Convert.ToInt16(_bitsPerSample.@var.data);
        }
    }
}
