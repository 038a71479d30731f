/*
 * Names and numbers of video interlace modes; no member has the value 1, so casting 1 to this enum
 * yields an unnamed value.
 */
namespace DirectoryLib.Model
{
    public enum InterlaceMode
    {
        MFVideoInterlace_Unknown = 0,
        MFVideoInterlace_Progressive = 2,
        MFVideoInterlace_FieldInterleavedUpperFirst = 3,
        MFVideoInterlace_FieldInterleavedLowerFirst = 4,
        MFVideoInterlace_FieldSingleUpper = 5,
        MFVideoInterlace_FieldSingleLower = 6,
        MFVideoInterlace_MixedInterlaceOrProgressive = 7,
        MFVideoInterlace_Last = 8,
        MFVideoInterlace_ForceDWORD = 0x7fffffff,
    }
}
