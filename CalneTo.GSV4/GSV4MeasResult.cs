/*
 * Extends MeasResult with an inclination angle computed from two acceleration raw values. The
 * GSV4Parameters offsets are subtracted from the horizontal and vertical raw values, and the
 * horizontal part is negated after SwapHorizontal. AngleInRad then maps the pair onto a full
 * circle in [0, 2π). The horizontal factor is persisted after the base data. Reading a TmsFile
 * also rebuilds the offsets when they are stored. GSV4Parameters must be set or loaded before
 * either angle is read.
 */
using System;
using CalneTo.Common;
using System.IO;

namespace CalneTo.GSV4
{
    public class GSV4MeasResult : MeasResult
    {
        public const GSV4Interface.AnalogChannel X_ACCELERATION_CHANNEL = GSV4Interface.AnalogChannel.Ch3;
        public const GSV4Interface.AnalogChannel Y_ACCELERATION_CHANNEL = GSV4Interface.AnalogChannel.Ch4;

        public const int X_ACCELERATION_RAW_VALUE_INDEX = 2;
        public const int Y_ACCELERATION_RAW_VALUE_INDEX = 3;

        public const int HORIZONTAL_ACCELERATION_CHANNEL_INDEX = 2;
        public const int VERTICAL_ACCELERATION_CHANNEL_INDEX = 3;

        /// <summary>
        /// Either 1 or -1. It multiplies the offset-corrected horizontal value.
        /// </summary>
        private int mHorizontalFactor = 1;

        private GSV4Parameters mGSV4Parameters;
        public GSV4Parameters GSV4Parameters { get { return mGSV4Parameters; } set { mGSV4Parameters = value; } }

        /// <summary>
        /// Recomputed on every access from RawValues and the current parameters.
        /// </summary>
        private double NormalizedHorizontalValue { get { return mHorizontalFactor * (RawValues[HORIZONTAL_ACCELERATION_CHANNEL_INDEX] - mGSV4Parameters.HorizontalRawValuesOffset); } }
        private double NormalizedVerticalValue { get { return RawValues[VERTICAL_ACCELERATION_CHANNEL_INDEX] - mGSV4Parameters.VerticalRawValuesOffset; } }

        public double AngleInRad 
        { 
            get 
            {
                double tangent, resultInRad;
                // Quadrants, measured from the vertical axis: h=100, v=100 gives 45°, h=100,
                // v=-100 gives 135°, h=-100, v=-100 gives 225°, and h=-100, v=100 gives 315°.
                if (NormalizedHorizontalValue >= 0)
                {
                    if (NormalizedVerticalValue > 0)
                    {
                        tangent = NormalizedHorizontalValue / NormalizedVerticalValue;
                        resultInRad = Math.Atan(tangent);
                    }
                    else if (NormalizedVerticalValue == 0)
                    {
                        // This also covers h=0 and v=0, which gives π/2.
                        resultInRad = Math.PI / 2;
                    }
                    else
                    {
                        // When h is 0, the division yields +Infinity, and Atan of that is π/2, so
                        // the result is π.
                        tangent = -NormalizedVerticalValue / NormalizedHorizontalValue;
                        resultInRad = Math.PI / 2 + Math.Atan(tangent);
                    }
                }
                else
                {
                    if (NormalizedVerticalValue < 0)
                    {
                        tangent = -NormalizedHorizontalValue / (-NormalizedVerticalValue);
                        resultInRad = Math.PI + Math.Atan(tangent);
                    }
                    else
                    {
                        tangent = NormalizedVerticalValue / (-NormalizedHorizontalValue);
                        resultInRad = 3 * Math.PI / 2 + Math.Atan(tangent);
                    }
                }
                return resultInRad;
            }
        }

        /// <summary>
        /// Converts radians to degrees, so π/2 gives 90.
        /// </summary>
        public double AngleInDegrees { get { return AngleInRad / (2 * Math.PI) * 360.0; } }

        #region Public Functions

        public void SwapHorizontal()
        {
            // Sets the factor rather than toggling it, so calling this twice still leaves it at
            // -1.
            mHorizontalFactor = -1;
        }
        
        #endregion Public Functions

        #region File Input/Output

        public override void StreamToFile(TmsFile aFile)
        {
            base.StreamToFile(aFile);
            // Written after the base data, in the same order StreamFromFile reads it.
            aFile.Write("HorizontalFactor", mHorizontalFactor);
        }

        public override void StreamFromFile(TmsFile aFile)
        {
            base.StreamFromFile(aFile);
            mHorizontalFactor = aFile.ReadInt32("HorizontalFactor");

            // Parameters are rebuilt only when the offset node exists; otherwise the current
            // GSV4Parameters are kept.
            if (aFile.SubNodeExists("RawValueOffsetHorizontal"))
            {
                mGSV4Parameters = new GSV4Parameters();

                // The stored value is subtracted from the 0 g reference count, so a stored 66
                // gives an offset of 43000.
                mGSV4Parameters.HorizontalRawValuesOffset = GSV4Constants.ACCELERATION_VALUE_0_G - aFile.ReadDouble("RawValueOffsetHorizontal");
                mGSV4Parameters.VerticalRawValuesOffset = GSV4Constants.ACCELERATION_VALUE_0_G - aFile.ReadDouble("RawValueOffsetVertical");
            }
        }

        public override void StreamFromFile(BinaryReader aBinaryReader)
        {
            // A leading Int32 is read and discarded before the base data.
            aBinaryReader.ReadInt32();
            base.StreamFromFile(aBinaryReader);
            // The binary path restores only the factor, not GSV4Parameters.
            mHorizontalFactor = aBinaryReader.ReadInt32();
        }

        #endregion File Input/Output
    }
}
