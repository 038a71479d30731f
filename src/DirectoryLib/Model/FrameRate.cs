/*
 * Turns a frame-rate ratio into frames per second, with a packed 64-bit form holding the numerator
 * high and the denominator low.
 */
using System;

namespace DirectoryLib.Model
{
    public class FrameRate
    {
        private UInt32 _numerator;
        private UInt32 _denominator;
        private decimal _rate;

        public FrameRate(UInt64 frameRate)
        {
            _numerator = (UInt32)(frameRate >> 32);
            _denominator = (UInt32)(frameRate);
            CalculateFrameRate();
        }

        public FrameRate(UInt32 numerator, UInt32 denominator)
        {
            _numerator = numerator;
            _denominator = denominator;
            CalculateFrameRate();
        }

        private void CalculateFrameRate()
        {
            // Math.Round on decimal rounds midpoints to even; 30000/1001 = 29.97002... gives
            // 29.97, and a zero denominator makes decimal.Divide throw DivideByZeroException.
            this._rate = Math.Round(decimal.Divide(_numerator, _denominator),2);
        }

        //frame per second, rounded to two places.
        public decimal Rate
        {
            get { return _rate; }
        }
    }
}
