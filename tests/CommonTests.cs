/*
 * Exercises the shared helpers with xUnit: colour palette wrapping, the XML and TMS file wrappers
 * written, saved and reopened from their own temp folders, the measurement model and result read
 * back from binary streams and TMS files, angle and polar-vector arithmetic, and the extremes of a
 * series. The second class writes settings under a registry subkey of the current user that is
 * unique to each test, and removes that subtree in Dispose, which xUnit calls after every test.
 * TempFileName and SavedAndOpened are public and static, so the GSV-4 tests reuse them.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using CalneTo.Common;
using Microsoft.Win32;
using Syncfusion.XlsIO;
using Xunit;

namespace CalneTo.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// Each call puts the name in a new GUID folder under the temp path, so no two tests share
        /// a file. The folder is not created here: XmlFile and TmsFile create it when saving, and a
        /// test that writes with File.WriteAllText must create it itself.
        /// </summary>
        public static string TempFileName(string aName)
        {
            return Path.Combine(Path.GetTempPath(), "CalneToTests", Guid.NewGuid().ToString(), aName);
        }

        /// <summary>
        /// The callback fills a new TmsFile, which is saved. A second instance then opens the same
        /// path, so callers read what reached the disk and not the writer's tree in memory. Method
        /// groups such as tModel.StreamToFile can be passed here because they accept a TmsFile.
        /// </summary>
        public static TmsFile SavedAndOpened(Action<TmsFile> aWrite)
        {
            var tFile = new TmsFile();
            tFile.CreateFile(TempFileName("saved.tms"));
            aWrite(tFile);
            tFile.Save();
            var tRead = new TmsFile();
            tRead.OpenFile(tFile.FileName);
            return tRead;
        }

        /// <summary>
        /// The asserts imply a palette of 18 colours. Index 17 is the last entry, 18 wraps back to
        /// the first, and 20 lands on the third, because 20 mod 18 = 2.
        /// </summary>
        [Fact]
        public void ColorByIndexWrapsPastTheLastColour()
        {
            Assert.Equal(Color.LimeGreen, ColorPalette.ColorByIndex(0));
            Assert.Equal(Color.DarkGreen, ColorPalette.ColorByIndex(17));
            Assert.Equal(Color.LimeGreen, ColorPalette.ColorByIndex(18));
            Assert.Equal(Color.Red, ColorPalette.ColorByIndex(20));
        }

        /// <summary>
        /// Writes scalars, a block holding two Value elements with the same name, and an empty
        /// second Block. A fresh XmlFile then reads it all back, so only what was saved can pass.
        /// </summary>
        [Fact]
        public void XmlFileWritesSavesIntoANewFolderAndReadsBack()
        {
            // The time carries milliseconds, so reading back the same value shows that the stored
            // format keeps them.
            var tTime = new DateTime(2026, 3, 4, 5, 6, 7, 890);
            var tFile = new XmlFile();
            tFile.CreateFile(TempFileName("values.xml"));
            tFile.Write("Name", "kiln 2");
            tFile.Write("When", tTime);
            tFile.WriteAndGotoSubNode("Block");
            tFile.Write("Count", 42);
            tFile.Write("Value", 1.25);
            tFile.Write("Value", -3.5);
            tFile.Write("Flag", true);
            // Returning to ROOT here makes the second Block a sibling of the first and not a child
            // of it. SubNodeCount later counts both, even though the second is empty.
            tFile.GotoParent();
            tFile.WriteAndGotoSubNode("Block");
            tFile.GotoParent();
            tFile.Save();

            var tRead = new XmlFile();
            tRead.OpenFile(tFile.FileName);
            // After OpenFile the cursor is on the root element, so reads without navigation look
            // for children of ROOT.
            Assert.Equal("ROOT", tRead.NodeName);
            Assert.Equal("kiln 2", tRead.ReadString("Name"));
            Assert.Equal(tTime, tRead.ReadDateTime("When"));
            Assert.True(tRead.SubNodeExists("Block"));
            Assert.False(tRead.SubNodeExists("Missing"));
            Assert.Equal(2, tRead.SubNodeCount("Block"));
            // With no index, GotoSubNode enters the first Block, the one that holds the values.
            tRead.GotoSubNode("Block");
            Assert.Equal(42, tRead.ReadInt32("Count"));
            // The index is zero-based: 1 selects the second of the two Value elements, giving
            // -3.5. With no index, the first one is read.
            Assert.Equal(-3.5, tRead.ReadDouble("Value", 1));
            Assert.True(tRead.ReadBool("Flag"));
            // GotoFirstSubnode steps into the block's first child. GotoNextSibling then moves
            // within that level, and "." reads the text of the current node itself, here the first
            // Value, 1.25.
            tRead.GotoFirstSubnode();
            Assert.Equal("Count", tRead.NodeName);
            tRead.GotoNextSibling();
            Assert.Equal("Value", tRead.NodeName);
            Assert.Equal(1.25, tRead.ReadDouble("."));
        }

        [Fact]
        public void ReadDoubleTakesACommaAsTheDecimalPoint()
        {
            string tFileName = TempFileName("comma.xml");
            // The directory is created by hand because File.WriteAllText does not create folders,
            // unlike XmlFile.Save.
            Directory.CreateDirectory(Path.GetDirectoryName(tFileName));
            // The file is hand-written with a decimal comma, and ReadDouble is expected to return
            // 1.5 from it.
            File.WriteAllText(tFileName, "<ROOT><Value>1,5</Value></ROOT>");
            var tFile = new XmlFile();
            tFile.OpenFile(tFileName);
            Assert.Equal(1.5, tFile.ReadDouble("Value"));
        }

        /// <summary>
        /// CreateFile has already placed the cursor on ROOT and written the header. A plain
        /// XmlDocument shows the raw layout: the root's first child has the label as its Value, so
        /// it is not an element, whose Value would be null. FileInformation follows, and data
        /// written later is appended after the header.
        /// </summary>
        [Fact]
        public void TmsFileStartsWithTheLabelAndFileInformation()
        {
            var tFile = new TmsFile();
            tFile.CreateFile(TempFileName("meas.tms"));
            Assert.Equal("ROOT", tFile.NodeName);
            tFile.Write("Data", 1);
            tFile.Save();

            var tDoc = new XmlDocument();
            tDoc.Load(tFile.FileName);
            XmlElement tRoot = tDoc.DocumentElement;
            Assert.Equal("CalneTo Measurement", tRoot.FirstChild.Value);
            Assert.Equal("CalneTo Measurement", tRoot["FileInformation"]["FileType"].InnerText);
            Assert.Equal("1", tRoot["FileInformation"]["FileVersion"].InnerText);
            Assert.Equal("Data", tRoot.LastChild.Name);
        }

        /// <summary>
        /// Setting ToolIdNo alone already marks the model as having unsaved data.
        /// </summary>
        private static MeasModel FilledModel()
        {
            var tModel = new MeasModel();
            tModel.ToolIdNo = "T-7";
            Assert.True(tModel.HasUnsavedData);
            tModel.PlantName = "Plant";
            tModel.KilnNumber = "K2";
            tModel.MeasuredBy = "Anna";
            tModel.MeasDateTime = new DateTime(2026, 1, 2, 3, 4, 5);
            tModel.Remarks = "dusty";
            Assert.True(tModel.HasUnsavedData);
            return tModel;
        }

        private static void AssertSameHeader(MeasModel anExpected, MeasModel anActual)
        {
            Assert.Equal(anExpected.PlantName, anActual.PlantName);
            Assert.Equal(anExpected.KilnNumber, anActual.KilnNumber);
            Assert.Equal(anExpected.MeasuredBy, anActual.MeasuredBy);
            Assert.Equal(anExpected.MeasDateTime, anActual.MeasDateTime);
            Assert.Equal(anExpected.ToolIdNo, anActual.ToolIdNo);
            Assert.Equal(anExpected.Remarks, anActual.Remarks);
            // Each loaded model is expected to report no unsaved data, so reading a model back
            // clears that flag.
            Assert.False(anActual.HasUnsavedData);
        }

        /// <summary>
        /// One counter is shared by both loaded models. It goes to 1 after the binary read and to 2
        /// after the TMS read, so each StreamFromFile raises SettingsChanged exactly once. The TMS
        /// read also sets FilePath to the name of the file it came from.
        /// </summary>
        [Fact]
        public void MeasModelRoundTripsThroughBinaryAndTmsFiles()
        {
            MeasModel tModel = FilledModel();
            var tStream = new MemoryStream();
            tModel.StreamToFile(new BinaryWriter(tStream));
            tStream.Position = 0;
            var tLoaded = new MeasModel();
            int tChanged = 0;
            tLoaded.SettingsChanged += (s, e) => tChanged++;
            tLoaded.StreamFromFile(new BinaryReader(tStream));
            AssertSameHeader(tModel, tLoaded);
            Assert.Equal(1, tChanged);

            TmsFile tRead = SavedAndOpened(tModel.StreamToFile);
            tLoaded = new MeasModel();
            tLoaded.SettingsChanged += (s, e) => tChanged++;
            tLoaded.StreamFromFile(tRead);
            AssertSameHeader(tModel, tLoaded);
            Assert.Equal(tRead.FileName, tLoaded.FilePath);
            Assert.Equal(2, tChanged);
        }

        /// <summary>
        /// A stream holding only one string is read as the remarks, and the other header fields
        /// stay empty strings. The binary reader therefore copes with data that ends after the
        /// remarks.
        /// </summary>
        [Fact]
        public void MeasModelReadsOlderDataHoldingOnlyTheRemarks()
        {
            var tStream = new MemoryStream();
            new BinaryWriter(tStream).Write("old remark");
            tStream.Position = 0;
            var tModel = new MeasModel();
            tModel.StreamFromFile(new BinaryReader(tStream));
            Assert.Equal("old remark", tModel.Remarks);
            Assert.Equal("", tModel.PlantName);
        }

        [Fact]
        public void ExportToExcelWritesTheTitleIntoA1()
        {
            // The workbook has two sheets. ExportToExcel writes the title into A1 of the first
            // sheet and leaves the second sheet's A1 without text.
            IWorkbook tWorkbook = new Workbook(2);
            new MeasModel().ExportToExcel(tWorkbook);
            Assert.Equal("ZenmeFen-Tools Measurement Studio", tWorkbook.Worksheets[0].Range["A1"].Text);
            Assert.Null(tWorkbook.Worksheets[1].Range["A1"].Text);
        }

        [Fact]
        public void MeasResultRoundTripsThroughTmsAndBinaryFiles()
        {
            var tResult = new MeasResult();
            tResult.RawValues.AddRange(new[] { 1.5, -2.25, 43066.0 });
            tResult.TimeStamp = new DateTime(2026, 5, 6, 7, 8, 9, 123);
            var tLoaded = new MeasResult();
            // The TMS round trip must keep all raw values and the millisecond part of the time
            // stamp.
            tLoaded.StreamFromFile(SavedAndOpened(tResult.StreamToFile));
            Assert.Equal(tResult.RawValues, tLoaded.RawValues);
            Assert.Equal(tResult.TimeStamp, tLoaded.TimeStamp);

            // The binary layout read here is an Int32 count followed by that many doubles: a count
            // of 2 yields exactly the two values written.
            var tStream = new MemoryStream();
            var tWriter = new BinaryWriter(tStream);
            tWriter.Write(2);
            tWriter.Write(7.5);
            tWriter.Write(-1.0);
            tStream.Position = 0;
            tLoaded = new MeasResult();
            tLoaded.StreamFromFile(new BinaryReader(tStream));
            Assert.Equal(new[] { 7.5, -1.0 }, tLoaded.RawValues);
        }

        /// <summary>
        /// At 45 degrees the tangent is 1, so the slope is 1 m per m, which is 1000 mm/m. Setting
        /// 10 mm/m gives atan(10/1000) in degrees, about 0.5729.
        /// </summary>
        [Fact]
        public void AngleConvertsBetweenDegreesRadiansAndMmPerM()
        {
            var tAngle = new Angle { Degrees = 45 };
            Assert.Equal(Math.PI / 4, tAngle.Rad, 12);
            Assert.Equal(1000, tAngle.MmPerM, 9);
            tAngle.Rad = Math.PI;
            Assert.Equal(180, tAngle.Degrees, 12);
            tAngle.MmPerM = 10;
            Assert.Equal(Math.Atan(0.01) * 180 / Math.PI, tAngle.Degrees, 12);
            Assert.Equal(0.5729, Angle.MmPerMInDegrees(10), 4);

            var tSmall = new Angle { Degrees = 10 };
            var tLarge = new Angle { Degrees = 30 };
            // The operators return a new Angle and leave their operands as they were, as tSmall
            // still reads 10 afterwards.
            Assert.Equal(40, (tSmall + tLarge).Degrees);
            Assert.Equal(-20, (tSmall - tLarge).Degrees);
            Assert.Equal(10, tSmall.Degrees);
        }

        /// <summary>
        /// Zero maps to zero, and -1 mm/m maps to -5·log10(11), about -5.21 degrees, so the sign
        /// survives the logarithmic scaling. The radian variant is the same value times π/180.
        /// </summary>
        [Fact]
        public void GraphicDisplayIsLogarithmicAndKeepsTheSign()
        {
            Assert.Equal(0, new Angle().DegreesForGraphicDisplay);
            var tAngle = new Angle { MmPerM = -1 };
            Assert.Equal(-5 * Math.Log10(11), tAngle.DegreesForGraphicDisplay, 9);
            Assert.Equal(-5 * Math.Log10(11) * Math.PI / 180, tAngle.RadForGraphicDisplay, 9);
        }

        /// <summary>
        /// SetPolarCoordinates takes degrees, then a length. 90 degrees and length 2 gives (0, 2).
        /// Adding (2, 0) in x and y gives (2, 2), which is 45 degrees with length √8, about 2.83.
        /// </summary>
        [Fact]
        public void PolarVectorsAddInCartesianForm()
        {
            var tUp = new PolarVector();
            tUp.SetPolarCoordinates(90, 2);
            Assert.Equal(0, tUp.X, 12);
            Assert.Equal(2, tUp.Y, 12);
            var tRight = new PolarVector();
            tRight.SetPolarCoordinates(0, 2);
            PolarVector tSum = tUp + tRight;
            Assert.Equal(45, tSum.Angle.Degrees, 9);
            Assert.Equal(Math.Sqrt(8), tSum.Length, 12);
        }

        /// <summary>
        /// The NaN in the list becomes neither extreme. An empty series reports double.MinValue as
        /// its highest value and double.MaxValue as its lowest, an inverted range.
        /// </summary>
        [Fact]
        public void SeriesOfDoubleFindsItsExtremes()
        {
            var tSeries = new SeriesOfDouble { 3, -7.5, double.NaN, 12, 0 };
            Assert.Equal(12, tSeries.HighestValue);
            Assert.Equal(-7.5, tSeries.LowestValue);
            Assert.Equal(double.MinValue, new SeriesOfDouble().HighestValue);
            Assert.Equal(double.MaxValue, new SeriesOfDouble().LowestValue);
        }
    }

    /// <summary>
    /// Settings live under the current user's key APP_KEY. Each test instance uses its own GUID
    /// subkey, and Dispose deletes that tree, passing false so that no error is raised if the test
    /// wrote nothing.
    /// </summary>
    public class ApplicationSettingsTests : IDisposable
    {
        private const string APP_KEY = "Software\\CalneTo\\CalneTo Measurement Studio\\";
        private readonly string mSubKey = "Tests " + Guid.NewGuid();

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(APP_KEY + mSubKey, false);
        }

        /// <summary>
        /// A bool written as a setting reads back as the integer 1. A double reads back as the
        /// string "2.5" with a dot. A DateTime reads back equal to the second.
        /// </summary>
        [Fact]
        public void SettingsReadBackWhatWasWritten()
        {
            var tTime = new DateTime(2026, 7, 8, 9, 10, 11);
            Assert.False(ApplicationSettings.SettingExists(mSubKey, "Text"));
            ApplicationSettings.WriteSetting(mSubKey, "Text", "abc");
            ApplicationSettings.WriteSetting(mSubKey, "Number", 17);
            ApplicationSettings.WriteSetting(mSubKey, "Flag", true);
            ApplicationSettings.WriteSetting(mSubKey, "Real", 2.5);
            ApplicationSettings.WriteSetting(mSubKey, "Time", tTime);

            Assert.True(ApplicationSettings.SettingExists(mSubKey, "Text"));
            Assert.Equal("abc", ApplicationSettings.SettingAsString(mSubKey, "Text", "x"));
            Assert.Equal(17, ApplicationSettings.SettingAsInteger(mSubKey, "Number", 0));
            Assert.Equal(1, ApplicationSettings.SettingAsInteger(mSubKey, "Flag", 0));
            Assert.True(ApplicationSettings.SettingAsBoolean(mSubKey, "Flag", false));
            Assert.Equal("2.5", ApplicationSettings.SettingAsString(mSubKey, "Real", "x"));
            Assert.Equal(2.5, ApplicationSettings.SettingAsDouble(mSubKey, "Real"));
            Assert.Equal(tTime, ApplicationSettings.SettingAsDateTime(mSubKey, "Time"));
        }

        /// <summary>
        /// Reading a missing setting returns the default and also stores it. The first read of Real
        /// stores -0.25, so the next read returns -0.25 despite the default 9. Flag reads 0 as an
        /// integer because false was stored first. Number exists afterwards.
        /// </summary>
        [Fact]
        public void AMissingSettingIsWrittenWithItsDefault()
        {
            Assert.Equal("dflt", ApplicationSettings.SettingAsString(mSubKey, "Text", "dflt"));
            Assert.Equal(5, ApplicationSettings.SettingAsInteger(mSubKey, "Number", 5));
            Assert.False(ApplicationSettings.SettingAsBoolean(mSubKey, "Flag", false));
            Assert.Equal(0, ApplicationSettings.SettingAsInteger(mSubKey, "Flag", 1));
            Assert.Equal(-0.25, ApplicationSettings.SettingAsDouble(mSubKey, "Real", -0.25));
            Assert.Equal(-0.25, ApplicationSettings.SettingAsDouble(mSubKey, "Real", 9));
            Assert.True(ApplicationSettings.SettingExists(mSubKey, "Number"));
        }
    }
}
