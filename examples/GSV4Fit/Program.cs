using System;
using System.Collections.Generic;
using CalneTo.Common;
using CalneTo.GSV4;

namespace CalneTo.Examples
{
    /// <summary>
    /// Fits a GSV-4's calibration parameters to a rotation and prints each result's angle.
    /// The TMS file's ROOT holds one Result element a result, as GSV4MeasResult writes it.
    /// Usage: mono GSV4Fit.exe rotation.tms
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            var tFile = new TmsFile();
            tFile.OpenFile(args[0]);
            // The cursor starts on the first node, which may be an XML declaration or comment.
            while (tFile.NodeName != "ROOT")
            {
                tFile.GotoNextSibling();
            }
            var tResults = new List<GSV4MeasResult>();
            for (int tIndex = 0; tIndex < tFile.SubNodeCount("Result"); tIndex++)
            {
                tFile.GotoSubNode("Result", tIndex);
                var tResult = new GSV4MeasResult();
                tResult.StreamFromFile(tFile);
                tResults.Add(tResult);
                tFile.GotoParent();
            }

            var tParameters = new GSV4Parameters();
            tParameters.CalculateHorizontalValuesFromMeasSeries(tResults);
            tParameters.CalculateVerticalValuesFromMeasSeries(tResults);
            Console.WriteLine("Horizontal offset {0:F1}, amplitude {1:F1}", tParameters.HorizontalRawValuesOffset, tParameters.HorizontalRawValuesAmplitude);
            Console.WriteLine("Vertical offset {0:F1}, amplitude {1:F1}", tParameters.VerticalRawValuesOffset, tParameters.VerticalRawValuesAmplitude);
            for (int tIndex = 0; tIndex < tResults.Count; tIndex++)
            {
                tResults[tIndex].GSV4Parameters = tParameters;
                Console.WriteLine("Result {0}: {1:F1} degrees", tIndex, tResults[tIndex].AngleInDegrees);
            }
        }
    }
}
