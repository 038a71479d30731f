/*
 * Tests the device model types: DeviceMediaType built from serialized media types, FrameRate
 * arithmetic, and the quality ranges chosen by device type. Serialize writes bytes in the layout
 * that MediaType.Deserialize reads. Each test can therefore build a media type from key and value
 * pairs without a host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DirectoryLib;
using DirectoryLib.Model;
using jalderia.multimedia.foundation.core;
using Xunit;

namespace DirectoryLib.Tests
{
    public class ModelTests
    {
        static readonly Guid Nv12 = new Guid("3231564E-0000-0010-8000-00AA00389B71");
        static readonly Guid Pcm = new Guid("00000001-0000-0010-8000-00AA00389B71");

        // The serialized media type as the host writes it: count, then key, type and value.
        static byte[] Serialize(params object[] keysAndValues)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            // The count is the number of key and value pairs, written as a little-endian UInt32
            // like every BinaryWriter integer.
            writer.Write((uint)(keysAndValues.Length / 2));
            for (int i = 0; i < keysAndValues.Length; i += 2)
            {
                writer.Write(((Guid)keysAndValues[i]).ToByteArray());
                object value = keysAndValues[i + 1];
                // The codes 19, 21 and 72 match MediaType's VT_UI4, VT_UI8 and VT_CLSID. A uint, a
                // ulong or any other value, written as a Guid, therefore selects one of the
                // reader's three cases.
                if (value is uint) { writer.Write((ushort)19); writer.Write((uint)value); }
                else if (value is ulong) { writer.Write((ushort)21); writer.Write((ulong)value); }
                else { writer.Write((ushort)72); writer.Write(((Guid)value).ToByteArray()); }
            }
            return stream.ToArray();
        }

        static byte[] Video()
        {
            // The frame size packs 1280 into the high 32 bits and 720 into the low 32 bits, read
            // back as width and height. The frame rate packs 30000 over 1001.
            return Serialize(
                MediaTypeAttributeId.MF_MT_MAJOR_TYPE, MediaTypeAttributeId.VIDEO_MAJOR_TYPE_VALUE,
                MediaTypeAttributeId.MF_MT_SUBTYPE, Nv12,
                MediaTypeAttributeId.MF_MT_FRAME_SIZE, (1280UL << 32) | 720UL,
                MediaTypeAttributeId.MF_MT_FRAME_RATE, (30000UL << 32) | 1001UL);
        }

        [Fact]
        public void VideoMediaTypeGivesFrameSizeRateAndTypes()
        {
            DeviceMediaType type = new DeviceMediaType(Video());

            Assert.Equal(MediaTypeAttributeId.VIDEO_MAJOR_TYPE_VALUE, type.MajorType);
            Assert.Equal(Nv12, type.SubType);
            Assert.Equal(1280u, type.FrameSize.Width);
            Assert.Equal(720u, type.FrameSize.Height);
            // 30000 divided by 1001 is 29.97002..., which rounds to two places as 29.97.
            Assert.Equal(29.97m, type.Rate.Rate);
            // A video type carries no audio attributes, so no WaveFormat is built.
            Assert.Null(type.WaveFormat);
        }

        [Fact]
        public void AudioMediaTypeGivesWaveFormat()
        {
            DeviceMediaType type = new DeviceMediaType(Serialize(
                MediaTypeAttributeId.MF_MT_MAJOR_TYPE, MediaTypeAttributeId.AUDIO_MAJOR_TYPE_VALUE,
                MediaTypeAttributeId.MF_MT_SUBTYPE, Pcm,
                MediaTypeAttributeId.MF_MT_AUDIO_NUM_CHANNELS, 2u,
                MediaTypeAttributeId.MF_MT_AUDIO_BLOCK_ALIGNMENT, 4u,
                MediaTypeAttributeId.MF_MT_AUDIO_AVG_BYTES_PER_SECOND, 192000u,
                MediaTypeAttributeId.MF_MT_AUDIO_SAMPLES_PER_SECOND, 48000u,
                MediaTypeAttributeId.MF_MT_AUDIO_BITS_PER_SAMPLE, 16u));

            Assert.Equal(MediaTypeAttributeId.AUDIO_MAJOR_TYPE_VALUE, type.MajorType);
            Assert.Equal(Pcm, type.SubType);
            Assert.Null(type.FrameSize);
            // FormatTag is not among the serialized attributes, yet it reads as 1.
            Assert.Equal(1, type.WaveFormat.FormatTag);
            Assert.Equal(2, type.WaveFormat.Channels);
            Assert.Equal(4, type.WaveFormat.BlockAlign);
            Assert.Equal(192000, type.WaveFormat.AvgBytesPerSec);
            Assert.Equal(48000, type.WaveFormat.SamplesPerSec);
            Assert.Equal(16, type.WaveFormat.BitsPerSample);
        }

        [Fact]
        public void MalformedMediaTypeThrows()
        {
            byte[] video = Video();
            // Dropping the last 3 bytes cuts into the final UInt64, so the reader runs out of
            // data.
            Assert.Throws<InvalidDataException>(() => new DeviceMediaType(video.Take(video.Length - 3).ToArray()));

            byte[] unknownType = Video();
            // Offset 4 skips the count and 16 skips the first key. This overwrites the low byte of
            // the first attribute's type, turning 72 into 99, which no case handles.
            unknownType[4 + 16] = 99;
            Assert.Throws<InvalidDataException>(() => new DeviceMediaType(unknownType));
        }

        [Fact]
        public void FrameRateRoundsToTwoPlacesAndRejectsZeroDenominator()
        {
            Assert.Equal(29.97m, new FrameRate(30000, 1001).Rate);
            // A packed UInt64 splits as 15 over 1, giving 15.
            Assert.Equal(15m, new FrameRate((15UL << 32) | 1UL).Rate);
            // A zero denominator throws DivideByZeroException instead of producing a rate.
            Assert.Throws<DivideByZeroException>(() => new FrameRate(30, 0));
        }

        [Fact]
        public void QualityRangesFollowTheDeviceType()
        {
            List<QualityRange> video = new DirectoryDevice { Type = DirectoryType.Video }.GetQualityRanges();
            Assert.Equal(new[] { "Low", "Medium", "High" }, video.Select(r => r.Name));
            // The Low video range runs from 1036800 to 3110400.
            Assert.Equal(1036800u, video[0].Minimum);
            Assert.Equal(3110400u, video[0].Maximum);

            List<QualityRange> audio = new DirectoryDevice { Type = DirectoryType.Audio }.GetQualityRanges();
            Assert.Equal(new uint[] { 256000, 512000, 768000 }, audio.Select(r => r.Maximum));
            // Every audio range starts at 0, so a higher range also holds the formats of the lower
            // ones.
            Assert.All(audio, r => Assert.Equal(0u, r.Minimum));

            // A device of Unknown type gets no ranges at all.
            Assert.Empty(new DirectoryDevice { Type = DirectoryType.Unknown }.GetQualityRanges());
        }
    }
}
