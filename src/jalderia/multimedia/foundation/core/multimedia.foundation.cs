/*
 * Defines GUID keys and values that describe media formats, together with the identifiers and
 * numeric command codes for device controller and recorder commands.
 */
using System;
using System.Runtime.InteropServices;

using Interop.Core;

namespace jalderia.multimedia.foundation.core
{
    public static class MediaTypeAttributeId
    {
        /// <summary>
        /// Both values are built with the numeric Guid constructor and share every field except the
        /// first.
        /// </summary>
        public static Guid VIDEO_MAJOR_TYPE_VALUE =
            new Guid(0x73646976, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71);
        public static Guid AUDIO_MAJOR_TYPE_VALUE = 
            new Guid(0x73647561, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71);

        public static Guid MF_MT_MAJOR_TYPE = new Guid("48eba18e-f8c9-4687-bf11-0a74c9f96a8f");
        public static Guid MF_MT_SUBTYPE = new Guid("f7e34c9a-42e8-4714-b74b-cb29d72c35e5");
        public static Guid MF_MT_FRAME_SIZE = new Guid("1652c33d-d6b2-4012-b834-72030849a37d");
        public static Guid MF_MT_FRAME_RATE = new Guid("c459a2e8-3d2c-4e44-b132-fee5156c7bb0");
        public static Guid MF_MT_AUDIO_NUM_CHANNELS = new Guid("37e48bf5-645e-4c5b-89de-ada9e29b696a");
        public static Guid MF_MT_AUDIO_BLOCK_ALIGNMENT = new Guid("322de230-9eeb-43bd-ab7a-ff412251541d");
        public static Guid MF_MT_AUDIO_AVG_BYTES_PER_SECOND = new Guid("1aab75c8-cfef-451c-ab95-ac034b8e1731");
        public static Guid MF_MT_AUDIO_SAMPLES_PER_SECOND = new Guid("5faeeae7-0290-4c31-9e8a-c534f68d9dba");
        public static Guid MF_MT_AUDIO_BITS_PER_SAMPLE = new Guid("f2deb57f-40fa-4764-aa33-ed4f2d1ff669");
    }
}

namespace jalderia.multimedia.foundation.source
{
    /// <summary>
    /// A command is named by this ID together with a uint code; in this set and in
    /// DeviceRecorderKeys the codes start at 0 with cmdPing, so a code alone does not say which set
    /// it belongs to.
    /// </summary>
    public class DeviceControllerKeys
    {
        public static Guid ID = new Guid("4d063950-fbda-48bc-abbe-11bcedf893c3");

        public const uint cmdPing = 0;
        public const uint cmdActivate = 1;
        public const uint cmdDeactivate = 2;
        public const uint cmdQueryFormats = 3;
        public const uint cmdSelectFormat = 4;
        public const uint cmdSelectQuality = 5;
    }

    public class DeviceRecorderKeys
    {
        public static Guid ID = new Guid("a5d3cb4a-50ee-4340-8e4e-104ce3663d8c");

        /// <summary>
        /// cmdRecordingStart here and cmdActivate in the controller set are both 1, so the ID has
        /// to travel with the code.
        /// </summary>
        public const uint cmdPing = 0;
        public const uint cmdRecordingStart = 1;
        public const uint cmdRecordingStop = 2;
    }
}
