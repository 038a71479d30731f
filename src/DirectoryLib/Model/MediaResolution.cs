/*
 * Holds a frame's width and height, given either separately or packed into 64 bits the way
 * DeviceMediaType reads them; both stay settable afterwards.
 */
using System;

namespace DirectoryLib.Model
{
    public class MediaResolution
    {
        private UInt32 _width;
        private UInt32 _height;

        public MediaResolution(UInt32 width, UInt32 height)
        {
            _width = width;

            _height = height;
        }

        public UInt32 Width
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
            }
        }

        public UInt32 Height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
            }
        }

        /// <param name="widthAndHeight">Width in the upper 32 bits, height in the lower 32 bits</param>
        public MediaResolution(UInt64 widthAndHeight)
        {
            // For example (1920UL << 32) | 1080 gives Width 1920 and Height 1080; the cast to
            // UInt32 keeps only the lower 32 bits.
            _width = (UInt32)(widthAndHeight >> 32);
            _height = (UInt32)(widthAndHeight);
        }
    }
}
