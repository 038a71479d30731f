using System;

namespace DirectoryLib.Model
{
    public class AspectRatio
    {
        private UInt32 _horizontal;
        private UInt32 _vertical;

        /// <summary>
        /// Horizontal is in the upper 32 bits, vertical in the lower; 0x0000000100000001 gives 1:1.
        /// </summary>
        public AspectRatio(UInt64 aspect)
        {

            UInt32 nominator = (UInt32)(aspect >> 32);
            UInt32 denominator = (UInt32)(aspect);

            _horizontal = nominator;
            _vertical = denominator;
        }

        public UInt32 Horizontal
        {
            get { return _horizontal; }
        }

        public UInt32 Vertical
        {
            get { return _vertical; }
        }
    }
}
