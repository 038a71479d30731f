/*
 * Reads the serialized media type that the host attaches to a format selection: a little-endian
 * UInt32 count, then per attribute a 16-byte GUID key, a UInt16 variant type and its value.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace jalderia.multimedia.foundation.core
{
    public class MediaType
    {
        public const ushort VT_UI4 = 19;
        public const ushort VT_UI8 = 21;
        public const ushort VT_CLSID = 72;

        public struct Variant
        {
            public ushort type;
            public object data;
        }

        public struct Attribute
        {
            public Guid key;
            public Variant var;
        }

        public Dictionary<Guid, Attribute> Attributes { get; private set; }

        /// <summary>
        /// With throwOnError, truncated data or an unknown variant type throws
        /// InvalidDataException; without it, the attributes read before the fault are kept.
        /// </summary>
        public static MediaType Deserialize(byte[] data, bool throwOnError)
        {
            MediaType mediaType = new MediaType();
            mediaType.Attributes = new Dictionary<Guid, Attribute>();

            try
            {
                using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
                {
                    uint count = reader.ReadUInt32();
                    for (uint i = 0; i < count; i++)
                    {
                        Attribute attribute = new Attribute();
                        attribute.key = new Guid(reader.ReadBytes(16));
                        attribute.var.type = reader.ReadUInt16();

                        switch (attribute.var.type)
                        {
                            case VT_UI4:
                                attribute.var.data = reader.ReadUInt32();
                                break;
                            case VT_UI8:
                                attribute.var.data = reader.ReadUInt64();
                                break;
                            case VT_CLSID:
                                attribute.var.data = new Guid(reader.ReadBytes(16));
                                break;
                            default:
                                throw new InvalidDataException("Unknown attribute type " + attribute.var.type);
                        }

                        mediaType.Attributes[attribute.key] = attribute;
                    }
                }
            }
            catch (Exception e) when (e is EndOfStreamException || e is ArgumentException || e is InvalidDataException)
            {
                // A short read of a GUID gives new Guid() fewer than 16 bytes: ArgumentException.
                if (throwOnError)
                {
                    throw new InvalidDataException("Malformed media type", e);
                }
            }

            return mediaType;
        }
    }
}
