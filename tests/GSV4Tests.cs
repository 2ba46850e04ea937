/*
 * Covers GSV-4 discovery, with the environment variable WCL_DEVICES pointed at a temp file that
 * lists one device per line as its address and name. Also covers the angle that GSV4MeasResult
 * computes from raw channels 2 and 3, loading results from TMS and binary data, and
 * GSV4Parameters' change events and their persistence in the registry and TMS files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CalneTo.Common;
using CalneTo.GSV4;
using Microsoft.Win32;
using Xunit;

namespace CalneTo.Tests
{
    public class GSV4DeviceListTests : IDisposable
    {
        private readonly string mDevicesFile = CommonTests.TempFileName("devices.txt");
        private readonly List<string> mFound = new List<string>();

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own device file.
        /// Dispose clears the variable again.
        /// </summary>
        public GSV4DeviceListTests()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(mDevicesFile));
            Environment.SetEnvironmentVariable("WCL_DEVICES", mDevicesFile);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WCL_DEVICES", null);
        }

        private GSV4DeviceList NewDeviceList()
        {
            var tList = new GSV4DeviceList();
            tList.RegisterKnownGSV4DeviceName("GSV-4");
            // Each device the list reports adds its address to mFound, so the asserts show exactly
            // which devices were reported and in what order.
            tList.GSV4DeviceDiscovered += (aSender, anInterface) => mFound.Add(anInterface.Device.Address);
            return tList;
        }

        /// <summary>
        /// "GSV-4BT 1234" contains the registered name and "Phone" does not. On the second
        /// discovery only 00:33 is added, so 00:11 is not reported again. "my GSV-4BT" matches, so
        /// the name does not have to start with the registered text.
        /// </summary>
        [Fact]
        public void DiscoveryReportsEachNewMatchingDeviceOnce()
        {
            File.WriteAllLines(mDevicesFile, new[] { "00:11 GSV-4BT 1234", "00:22 Phone" });
            GSV4DeviceList tList = NewDeviceList();
            tList.DiscoverBlueToothDevices();
            Assert.Equal(1u, tList.NrOfRadios);
            Assert.Equal(new[] { "00:11" }, mFound);

            File.AppendAllText(mDevicesFile, "00:33 my GSV-4BT\n");
            tList.DiscoverBlueToothDevices();
            Assert.Equal(new[] { "00:11", "00:33" }, mFound);
            tList.CleanUp();
        }

        /// <summary>
        /// With the variable cleared before the list is built, no radio is found, and discovery
        /// reports nothing.
        /// </summary>
        [Fact]
        public void NoRadioDiscoversNothing()
        {
            Environment.SetEnvironmentVariable("WCL_DEVICES", null);
            GSV4DeviceList tList = NewDeviceList();
            tList.DiscoverBlueToothDevices();
            Assert.Equal(0u, tList.NrOfRadios);
            Assert.Empty(mFound);
            tList.CleanUp();
        }
    }

    public class GSV4MeasResultTests
    {
        /// <summary>
        /// The default offset is added to each deflection, and the default amplitude is 1, so
        /// aHorizontal and aVertical act directly as the axis values. Channels 0 and 1 stay zero.
        /// </summary>
        private static GSV4MeasResult Result(double aHorizontal, double aVertical)
        {
            var tResult = new GSV4MeasResult { GSV4Parameters = new GSV4Parameters() };
            double tOffset = tResult.GSV4Parameters.DefaultOffset();
            tResult.RawValues.AddRange(new[] { 0, 0, tOffset + aHorizontal, tOffset + aVertical });
            return tResult;
        }

        /// <summary>
        /// The cases fit atan2(horizontal, vertical) measured from the vertical axis and brought
        /// into 0 to 360. For example, (-1, 1) gives -45, which is reported as 315, and (-1, -1)
        /// gives -135, reported as 225.
        /// </summary>
        [Theory]
        [InlineData(1, 1, 45)]
        [InlineData(1, 0, 90)]
        [InlineData(0, -1, 180)]
        [InlineData(-1, -1, 225)]
        [InlineData(-1, 1, 315)]
        public void AngleIsMeasuredFromTheVerticalAxis(double aHorizontal, double aVertical, double aDegrees)
        {
            GSV4MeasResult tResult = Result(aHorizontal, aVertical);
            Assert.Equal(aDegrees, tResult.AngleInDegrees, 9);
            Assert.Equal(aDegrees * Math.PI / 180, tResult.AngleInRad, 9);
        }

        /// <summary>
        /// Swapping turns (1, 1) into (-1, 1), so 45 degrees becomes 315.
        /// </summary>
        [Fact]
        public void SwapHorizontalFlipsTheHorizontalSign()
        {
            GSV4MeasResult tResult = Result(1, 1);
            tResult.SwapHorizontal();
            Assert.Equal(315, tResult.AngleInDegrees, 9);
        }

        /// <summary>
        /// After the TMS round trip the raw values are equal and the angle is still 315, so the
        /// swap is kept in the file.
        /// </summary>
        [Fact]
        public void ResultRoundTripsThroughATmsFile()
        {
            GSV4MeasResult tResult = Result(1, 1);
            tResult.SwapHorizontal();
            TmsFile tFile = CommonTests.SavedAndOpened(tResult.StreamToFile);
            var tLoaded = new GSV4MeasResult { GSV4Parameters = tResult.GSV4Parameters };
            tLoaded.StreamFromFile(tFile);
            Assert.Equal(tResult.RawValues, tLoaded.RawValues);
            Assert.Equal(315, tLoaded.AngleInDegrees, 9);
        }

        /// <summary>
        /// Older files hold raw values, HorizontalFactor and per-axis offsets but no parameters,
        /// and loading builds GSV4Parameters from them. With the asserted offsets, 43166 − 42966 =
        /// +200 horizontal and 42966 − 43166 = −200 vertical, so atan2(200, −200) gives 135
        /// degrees.
        /// </summary>
        [Fact]
        public void OlderFilesRebuildTheParameters()
        {
            TmsFile tFile = CommonTests.SavedAndOpened(aFile =>
            {
                foreach (double tValue in new[] { 0, 0, 43166.0, 42966.0 }) aFile.Write("RawValue", tValue);
                aFile.Write("HorizontalFactor", 1);
                aFile.Write("RawValueOffsetHorizontal", 100.0);
                aFile.Write("RawValueOffsetVertical", -100.0);
            });
            var tLoaded = new GSV4MeasResult();
            tLoaded.StreamFromFile(tFile);
            Assert.Equal(42966, tLoaded.GSV4Parameters.HorizontalRawValuesOffset);
            Assert.Equal(43166, tLoaded.GSV4Parameters.VerticalRawValuesOffset);
            Assert.Equal(1, tLoaded.GSV4Parameters.HorizontalRawValuesAmplitude);
            Assert.Equal(135, tLoaded.AngleInDegrees, 9);
        }

        [Fact]
        public void ResultReadsFromABinaryReader()
        {
            var tStream = new MemoryStream();
            var tWriter = new BinaryWriter(tStream);
            // An Int32 comes before the count of 4, and another follows the four doubles. Against
            // the default offset the channels lie +100 horizontal and 0 vertical, yet 270 is
            // asserted, the opposite of the 90 that Result(100, 0) would give.
            tWriter.Write(99);
            tWriter.Write(4);
            foreach (double tValue in new[] { 0, 0, 43166.2, 43066.2 }) tWriter.Write(tValue);
            tWriter.Write(-1);
            tStream.Position = 0;
            var tLoaded = new GSV4MeasResult { GSV4Parameters = new GSV4Parameters() };
            tLoaded.StreamFromFile(new BinaryReader(tStream));
            Assert.Equal(4, tLoaded.RawValues.Count);
            Assert.Equal(270, tLoaded.AngleInDegrees, 9);
        }
    }

    public class GSV4ParametersTests : IDisposable
    {
        /// <summary>
        /// Values are stored under the GSV4 key with names ending in the serial, which is why
        /// Dispose removes exactly those names.
        /// </summary>
        private readonly string mSerial = "test " + Guid.NewGuid();

        public void Dispose()
        {
            using (RegistryKey tKey = Registry.CurrentUser.OpenSubKey("Software\\CalneTo\\CalneTo Measurement Studio\\GSV4", true))
            {
                foreach (string tName in tKey.GetValueNames())
                    if (tName.EndsWith(mSerial)) tKey.DeleteValue(tName);
            }
        }

        /// <summary>
        /// Defaults are an amplitude of 1 and an offset of 43066.2 on both axes. The repeated
        /// identical set still counts, so five assignments raise five events. The counter stays at
        /// 5 through the registry and TMS loads, so loading raises no ValueChanged on the new
        /// objects.
        /// </summary>
        [Fact]
        public void ParametersRaiseValueChangedAndPersist()
        {
            var tParameters = new GSV4Parameters();
            Assert.Equal(1, tParameters.HorizontalRawValuesAmplitude);
            Assert.Equal(1, tParameters.VerticalRawValuesAmplitude);
            Assert.Equal(43066.2, tParameters.HorizontalRawValuesOffset);
            Assert.Equal(43066.2, tParameters.VerticalRawValuesOffset);
            int tChanged = 0;
            tParameters.ValueChanged += (s, e) => tChanged++;
            tParameters.HorizontalRawValuesAmplitude = 4990.5;
            tParameters.VerticalRawValuesAmplitude = 5001;
            tParameters.HorizontalRawValuesOffset = 43000.25;
            tParameters.VerticalRawValuesOffset = 43100;
            tParameters.VerticalRawValuesOffset = 43100;
            Assert.Equal(5, tChanged);

            tParameters.SaveValuesToRegistry(mSerial);
            var tLoaded = new GSV4Parameters();
            tLoaded.ValueChanged += (s, e) => tChanged++;
            tLoaded.LoadValuesFromRegistry(mSerial);
            AssertSameValues(tParameters, tLoaded);

            tLoaded = new GSV4Parameters();
            tLoaded.ValueChanged += (s, e) => tChanged++;
            tLoaded.StreamFromFile(CommonTests.SavedAndOpened(tParameters.StreamToFile));
            AssertSameValues(tParameters, tLoaded);
            Assert.Equal(5, tChanged);
        }

        /// <summary>
        /// Values are compared for exact equality, so the registry and TMS storage must return the
        /// very doubles that were written.
        /// </summary>
        private static void AssertSameValues(GSV4Parameters anExpected, GSV4Parameters anActual)
        {
            Assert.Equal(anExpected.HorizontalRawValuesAmplitude, anActual.HorizontalRawValuesAmplitude);
            Assert.Equal(anExpected.VerticalRawValuesAmplitude, anActual.VerticalRawValuesAmplitude);
            Assert.Equal(anExpected.HorizontalRawValuesOffset, anActual.HorizontalRawValuesOffset);
            Assert.Equal(anExpected.VerticalRawValuesOffset, anActual.VerticalRawValuesOffset);
        }
    }
}
