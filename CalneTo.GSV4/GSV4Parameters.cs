using System;
using System.Collections.Generic;
using CalneTo.Common;

namespace CalneTo.GSV4
{
    /// <summary>
    /// Keeps the amplitude and offset per axis. Changes made through the properties or the fit
    /// methods raise ValueChanged, but loading and resetting do not.
    /// </summary>
    public class GSV4Parameters
    {

        public GSV4Parameters()
        {
            SetToDefaultValues();
        }

        /// <summary>
        /// Assigns the fields directly, so no ValueChanged is raised.
        /// </summary>
        public void SetToDefaultValues()
        {
            mHorizontalRawValuesAmplitude = 1.0;
            mVerticalRawValuesAmplitude = 1.0;
            mHorizontalRawValuesOffset = DefaultOffset();
            mVerticalRawValuesOffset = DefaultOffset();

        }

        public double DefaultOffset()
        {
            return 43066.2;
        }

        private double mHorizontalRawValuesAmplitude;
        /// <summary>
        /// Every assignment raises ValueChanged, even when the value stays the same.
        /// </summary>
        public double HorizontalRawValuesAmplitude {
            get { return mHorizontalRawValuesAmplitude; }
            set
            {
                mHorizontalRawValuesAmplitude = value;
                if (ValueChanged != null)
                {
                    ValueChanged(this, null);
                }
            }
        }

        private double mVerticalRawValuesAmplitude;
        public double VerticalRawValuesAmplitude {
            get { return mVerticalRawValuesAmplitude; }
            set
            {
                mVerticalRawValuesAmplitude = value;
                if (ValueChanged != null)
                {
                    ValueChanged(this, null);
                }
            }
        }

        private double mHorizontalRawValuesOffset;
        public double HorizontalRawValuesOffset {
            get { return mHorizontalRawValuesOffset; }
            set
            {
                mHorizontalRawValuesOffset = value;
                if (ValueChanged != null)
                {
                    ValueChanged(this, null);
                }
            }
        }

        private double mVerticalRawValuesOffset;
        public double VerticalRawValuesOffset {
            get { return mVerticalRawValuesOffset; }
            set
            {
                mVerticalRawValuesOffset = value;
                if (ValueChanged != null)
                {
                    ValueChanged(this, null);
                }
            }
        }


        /// <summary>
        /// Assigns the fields without raising ValueChanged. The current value is the fallback for
        /// each missing key, so a device with nothing stored keeps whatever values the object held
        /// before the call.
        /// </summary>
        public void LoadValuesFromRegistry(string aSensorSerialNumber)
        {
            // The key text must stay identical to the one in SaveValuesToRegistry, or stored
            // values are no longer found. The serial number in the key keeps each device's values
            // apart.
            mHorizontalRawValuesAmplitude = ApplicationSettings.SettingAsDouble("GSV4", "X Raw Values Amplitude for device " + aSensorSerialNumber, mHorizontalRawValuesAmplitude);
            mVerticalRawValuesAmplitude = ApplicationSettings.SettingAsDouble("GSV4", "Y Raw Values Amplitude for device " + aSensorSerialNumber, mVerticalRawValuesAmplitude);
            mHorizontalRawValuesOffset = ApplicationSettings.SettingAsDouble("GSV4", "X Raw Values Offset for device " + aSensorSerialNumber, mHorizontalRawValuesOffset);
            mVerticalRawValuesOffset = ApplicationSettings.SettingAsDouble("GSV4", "Y Raw Values Offset for device " + aSensorSerialNumber, mVerticalRawValuesOffset);

        }

        public void SaveValuesToRegistry(string aSensorSerialNumber)
        {
            ApplicationSettings.WriteSetting("GSV4", "X Raw Values Amplitude for device " + aSensorSerialNumber, mHorizontalRawValuesAmplitude);
            ApplicationSettings.WriteSetting("GSV4", "Y Raw Values Amplitude for device " + aSensorSerialNumber, mVerticalRawValuesAmplitude);
            ApplicationSettings.WriteSetting("GSV4", "X Raw Values Offset for device " + aSensorSerialNumber, mHorizontalRawValuesOffset);
            ApplicationSettings.WriteSetting("GSV4", "Y Raw Values Offset for device " + aSensorSerialNumber, mVerticalRawValuesOffset);
        }

        public void StreamToFile(TmsFile aFile)
        {
            aFile.Write("HorizontalRawValuesAmplitude", mHorizontalRawValuesAmplitude);
            aFile.Write("VerticalRawValuesAmplitude", mVerticalRawValuesAmplitude);
            aFile.Write("HorizontalRawValuesOffset", mHorizontalRawValuesOffset);
            aFile.Write("VerticalRawValuesOffset", mVerticalRawValuesOffset);
        }

        /// <summary>
        /// The names must match the ones written by StreamToFile. Like the registry load, this
        /// assigns the fields without raising ValueChanged.
        /// </summary>
        public void StreamFromFile(TmsFile aFile)
        {
            mHorizontalRawValuesAmplitude = aFile.ReadDouble("HorizontalRawValuesAmplitude");
            mVerticalRawValuesAmplitude = aFile.ReadDouble("VerticalRawValuesAmplitude");
            mHorizontalRawValuesOffset = aFile.ReadDouble("HorizontalRawValuesOffset");
            mVerticalRawValuesOffset = aFile.ReadDouble("VerticalRawValuesOffset");
        }

        /// <summary>
        /// Estimates the start frequency, in cycles per sample, from two consecutive crossings
        /// between the outer thirds of the range. Example: lowest 40 and highest 100 give
        /// boundaries 60 and 80; crossings at indexes 10 and 35 give 0.5 / 25 = 0.02, a period of
        /// 50 samples. If no up-and-down crossing pair is found, both indexes stay 0 and the double
        /// division returns positive infinity.
        /// </summary>
        private double StartFrequencyForFit(SeriesOfDouble aMeasSeries)
        {
            /// Before sine function fitting, look for the approximate frequency... With this frequency, the fit will be much more precise
            bool wentUpCrossover = false;
            bool wentDownCrossover = false;
            int StartIndexOfWaveUp = 0;
            int StartIndexOfWaveDown = 0;

            int i = 1;
            double lowBoundary;
            double highBoundary;

            // Each boundary is a third of the range in from its extreme, so noise near the middle
            // of the swing cannot count as a crossing.
            highBoundary = aMeasSeries.HighestValue - (aMeasSeries.HighestValue - aMeasSeries.LowestValue) / 3;
            lowBoundary = aMeasSeries.LowestValue + (aMeasSeries.HighestValue - aMeasSeries.LowestValue) / 3;

            /// We take two arbitrary boundaries so that the function is evolving from one boundary and leaves the other to reach the first again. The distance between these two crossings is 0.5

            while (i < aMeasSeries.Count && (!wentUpCrossover || !wentDownCrossover))
            {
                // A crossing counts only when the previous sample lies beyond one boundary, or a
                // crossing in the other direction is already known, and the current sample lies
                // beyond the other boundary.
                if (aMeasSeries[i - 1] >= highBoundary)
                {
                    // Getting down...
                    if (aMeasSeries[i] <= lowBoundary)
                    {
                        StartIndexOfWaveDown = i;
                        wentDownCrossover = true;
                    }
                }
                else if (aMeasSeries[i - 1] <= lowBoundary)
                {
                    // Getting up...
                    if (aMeasSeries[i] >= highBoundary)
                    {
                        StartIndexOfWaveUp = i;
                        wentUpCrossover = true;
                    }
                }
                else if (wentUpCrossover)
                {
                    // We are getting down, but not exactly crossing the low boundary yet
                    if (aMeasSeries[i] <= lowBoundary)
                    {
                        StartIndexOfWaveDown = i;
                        wentDownCrossover = true;
                    }
                } else if (wentDownCrossover)
                {
                    // We are getting up, but not exactly crossing the high boundary yet
                    if (aMeasSeries[i] >= highBoundary)
                    {
                        StartIndexOfWaveUp = i;
                        wentUpCrossover = true;
                    }
                } else
                {
                    // No crossing detected yet
                    if (aMeasSeries[i] <= lowBoundary)
                    {
                        StartIndexOfWaveDown = i;
                        wentDownCrossover = true;
                        if (aMeasSeries[i] >= highBoundary)
                        {
                            StartIndexOfWaveUp = i;
                            wentUpCrossover = true;
                        }
                    }

                }

                // The loop stops as soon as both crossings are found, so only the first up and
                // down crossings are used.
                i++;
            }

            // Indexes of StartIndexOfWaveUp and StartIndexOfWaveDown are plus and minus a quarter of period away from the min (resp. max).
            return 0.5 / Math.Abs(StartIndexOfWaveDown - StartIndexOfWaveUp);
        }

        /// <summary>
        /// Fits y = b1 + b2 * sin(b3 * (x + b4) * 2 * pi) to one channel and writes only b1 and b2
        /// back through the references; the fitted frequency and phase are discarded.
        /// </summary>
        private void DoFit(List<GSV4MeasResult> aMeasSeries, int aChannelIndex, ref double ab1, ref double ab2)
        {
            double StartFrequency;
            double StartPhase;
            int i;

            SeriesOfDouble CorrespondingChannelSeries = new SeriesOfDouble();

            // Extracting specific channel series from the whole measures results list
            for (i = 0; i < aMeasSeries.Count; i++)
            {
                CorrespondingChannelSeries.Add(aMeasSeries[i].RawValues[aChannelIndex]);
            }

            double[] XSeries = new double[aMeasSeries.Count];
            double[] YSeries = new double[aMeasSeries.Count];

            // Converting the SeriesOfDouble to arrays of double, which is needed before calling the fit functions
            for (i = 0; i < aMeasSeries.Count; i++)
            {
                // X is the sample index, so b3 is in cycles per sample, the same unit that
                // StartFrequencyForFit returns.
                XSeries[i] = i;
                YSeries[i] = CorrespondingChannelSeries[i];
            }

            // Getting initial offset (by the middle of the range)
            ab1 = (CorrespondingChannelSeries.HighestValue + CorrespondingChannelSeries.LowestValue) / 2;

            // Getting initial amplitude (by half the range)... it's a small chance it's accurate, but hey, it helps fitting... 
            ab2 = (CorrespondingChannelSeries.HighestValue - CorrespondingChannelSeries.LowestValue) / 2;

            // Getting initial frequency...
            StartFrequency = StartFrequencyForFit(CorrespondingChannelSeries);

            // Getting initial phase..! Pervert trick here, we suppose we start from zero! (not dangerous... thanks to the too good tripod turning gimbal)
            StartPhase = 0.0;

            // Sine function fitting...
            LeastSquareFitter FunctionFitter = new LeastSquareFitter();

            FunctionFitter.XValues = XSeries;
            FunctionFitter.YValues = YSeries;
            // The equation defines pi itself instead of relying on a built-in constant.
            FunctionFitter.Equation = "pi = 3.14159265; y = b1 + b2 * sin(b3 * (x+b4) * 2 * pi);";
            FunctionFitter.SetInitialValue("b1", ab1);
            FunctionFitter.SetInitialValue("b2", ab2);
            FunctionFitter.SetInitialValue("b3", StartFrequency);
            FunctionFitter.SetInitialValue("b4", StartPhase);

            // Look for final result values in the fit analysis results, and use them as new parameters settings!
            ab1 = FunctionFitter.GetFittedParamValue("b1");
            ab2 = FunctionFitter.GetFittedParamValue("b2");

        }

        public void CalculateHorizontalValuesFromMeasSeries(List<GSV4MeasResult> aMeasSeries)
        {

            // The references write the fields directly and bypass the property setters, so the
            // event is raised once here after both values change.
            DoFit(aMeasSeries, (int)GSV4.RawDataIndexes.eHorizontalSensor, ref mHorizontalRawValuesOffset, ref mHorizontalRawValuesAmplitude);

            // We should signal here that the parameters have been changed by calling the event handlers.
            if (ValueChanged != null)
            {
                ValueChanged(this, null);
            }

        }

        public void CalculateVerticalValuesFromMeasSeries(List<GSV4MeasResult> aMeasSeries)
        {

            DoFit(aMeasSeries, (int)GSV4.RawDataIndexes.eVerticalSensor, ref mVerticalRawValuesOffset, ref mVerticalRawValuesAmplitude);

            // We should signal here that the parameters have been changed by calling the event handlers.
            if (ValueChanged != null)
            {
                ValueChanged(this, null);
            }

        }

        /// <summary>
        /// The ValueChanged event is sent any time one value changes in the GSV4 Parameters.
        /// Note that numerous changes might happen very quickly, so be sure not to run a very time consuming task in there.
        /// </summary>
        public event EventHandler ValueChanged;

    }
}
