/*
 * A named pair of bounds, filled per device type by DirectoryDevice.GetQualityRanges.
 */
using System;

namespace DirectoryLib.Model
{
    public class QualityRange
    {
        public String Name { get; set; }

        public UInt32 Maximum { get; set; }

        public UInt32 Minimum { get; set; }
    }
}
