/*
 * Splits a packed 64-bit aspect value: upper 32 bits horizontal, lower 32 vertical; for example (4
 * << 32) | 3 gives 4 and 3.
 */
using System;

namespace DirectoryLib.Model
{
    public class AspectRatio
    {
        private UInt32 _horizontal;
        private UInt32 _vertical;

        public AspectRatio(UInt64 aspect)
        {

            _horizontal = (UInt32)(aspect >> 32);
            _vertical = (UInt32)(aspect);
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
