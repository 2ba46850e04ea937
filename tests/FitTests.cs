/*
 * Checks the least-squares fitter on a straight line and on the multi-statement sine equation,
 * then fits GSV4Parameters to a synthetic rotation of 300 samples. Sine builds samples as offset +
 * amplitude·sin(2π·index/period). This matches SINE with b1 the offset, b2 the amplitude, b3 =
 * 1/period and b4 a shift added to x.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalneTo.Common;
using CalneTo.GSV4;
using Xunit;

namespace CalneTo.Tests
{
    public class FitTests
    {
        /// <summary>
        /// The equation is a list of statements separated by semicolons: pi is assigned first and
        /// used in the line that sets y.
        /// </summary>
        private const string SINE = "pi = 3.14159265; y = b1 + b2 * sin(b3 * (x+b4) * 2 * pi);";

        private static double Sine(double anOffset, double anAmplitude, double aPeriod, double anIndex)
        {
            return anOffset + anAmplitude * Math.Sin(2 * Math.PI * anIndex / aPeriod);
        }

        /// <summary>
        /// The points lie exactly on y = -1 + 2.5x. A parameter that the equation does not contain
        /// reads 0. Replacing YValues makes the next query refit, so the data 1 to 5 gives a slope
        /// of 1.
        /// </summary>
        [Fact]
        public void LeastSquareFitterFitsALine()
        {
            var tFitter = new LeastSquareFitter();
            tFitter.XValues = new[] { 0.0, 1, 2, 3, 4 };
            tFitter.YValues = new[] { -1.0, 1.5, 4, 6.5, 9 };
            tFitter.Equation = "P0+P1*X";
            tFitter.SetInitialValue("P0", 0);
            tFitter.SetInitialValue("P1", 1);
            Assert.Equal(-1, tFitter.GetFittedParamValue("P0"), 6);
            Assert.Equal(2.5, tFitter.GetFittedParamValue("P1"), 6);
            Assert.Equal(0, tFitter.GetFittedParamValue("P2"));
            tFitter.YValues = new[] { 1.0, 2, 3, 4, 5 };
            Assert.Equal(1, tFitter.GetFittedParamValue("P1"), 6);
        }

        [Fact]
        public void LeastSquareFitterFitsTheStatementsOfTheGSV4Equation()
        {
            var tFitter = new LeastSquareFitter();
            tFitter.XValues = Enumerable.Range(0, 120).Select(i => (double)i).ToArray();
            // The data are shifted by x + 5, so b4 should fit to 5, which is asserted only to 4
            // decimals. The start values lie near the true ones, for example 0.024 against 1/40 =
            // 0.025.
            tFitter.YValues = tFitter.XValues.Select(x => Sine(10, 3, 40, x + 5)).ToArray();
            tFitter.Equation = SINE;
            tFitter.SetInitialValue("b1", 9);
            tFitter.SetInitialValue("b2", 2);
            tFitter.SetInitialValue("b3", 0.024);
            tFitter.SetInitialValue("b4", 4);
            Assert.Equal(10, tFitter.GetFittedParamValue("b1"), 6);
            Assert.Equal(3, tFitter.GetFittedParamValue("b2"), 6);
            Assert.Equal(1 / 40.0, tFitter.GetFittedParamValue("b3"), 6);
            Assert.Equal(5, tFitter.GetFittedParamValue("b4"), 4);
        }

        /// <summary>
        /// Raw values 2 and 3 hold the horizontal and vertical channels. Each Calculate call raises
        /// ValueChanged once and fits only its own axis, which leaves the vertical amplitude at its
        /// default of 1 until the second call.
        /// </summary>
        [Fact]
        public void ParametersAreFittedToARotation()
        {
            var tSeries = new List<GSV4MeasResult>();
            for (int tIndex = 0; tIndex < 300; tIndex++)
            {
                var tResult = new GSV4MeasResult();
                tResult.RawValues.AddRange(new[] { 0, 0, Sine(43066, 5000, 72.5, tIndex), Sine(43120, 4950, 72.5, tIndex) });
                tSeries.Add(tResult);
            }
            var tParameters = new GSV4Parameters();
            int tChanged = 0;
            tParameters.ValueChanged += (s, e) => tChanged++;

            tParameters.CalculateHorizontalValuesFromMeasSeries(tSeries);
            Assert.Equal(1, tChanged);
            Assert.Equal(43066, tParameters.HorizontalRawValuesOffset, 3);
            Assert.Equal(5000, tParameters.HorizontalRawValuesAmplitude, 3);
            Assert.Equal(1, tParameters.VerticalRawValuesAmplitude);

            tParameters.CalculateVerticalValuesFromMeasSeries(tSeries);
            Assert.Equal(2, tChanged);
            Assert.Equal(43120, tParameters.VerticalRawValuesOffset, 3);
            Assert.Equal(4950, tParameters.VerticalRawValuesAmplitude, 3);
        }
    }
}
