using System;
using System.IO;
using System.Text;
using Syncfusion.XlsIO;
using Syncfusion.Windows.Forms.Chart;

namespace CalneTo.Common
{
    /// <summary>This class represents the measurement model.</summary>
    public class MeasModel
    {
        /// <summary>True if the model has changed since it was last saved</summary>
        protected bool mHasUnsavedData;
        /// <summary>
        /// StreamFromFile reads only this version's layout, so raising this requires a read branch
        /// for the old version.
        /// </summary>
        private const int M_CURRENT_MEAS_MODEL_STREAM_VERSION = 2;
        private string mFilePath = "";

        /// <summary>Name of akt-file</summary>
        public string FilePath
        {
            get { return mFilePath; }
            set
            {
                // Changing the file path does not count as an unsaved edit.
                if (mFilePath != value)
                {
                    mFilePath = value;
                }
            }
        }

        /// <summary>PlantName</summary>
        protected string mPlantName = "";
        /// <summary>PlantName</summary>
        public string PlantName
        {
            get { return mPlantName; }
            set
            {
                if (mPlantName != value)
                {
                    mPlantName = value;
                    mHasUnsavedData = true;
                }
            }
        }

        /// <summary>KilnNumber</summary>
        protected string mKilnNumber = "";
        /// <summary>KilnNumber</summary>
        public string KilnNumber
        {
            get { return mKilnNumber; }
            set
            {
                if (mKilnNumber != value)
                {
                    mKilnNumber = value;
                    mHasUnsavedData = true;
                }
            }
        }

        /// <summary>MeasuredBy</summary>
        protected string mMeasuredBy = "";
        /// <summary>MeasuredBy</summary>
        public string MeasuredBy
        {
            get { return mMeasuredBy; }
            set
            {
                if (mMeasuredBy != value)
                {
                    mMeasuredBy = value;
                    mHasUnsavedData = true;
                }
            }
        }

        /// <summary>MeasDateTime</summary>
        protected DateTime mMeasDateTime = DateTime.Now;
        /// <summary>MeasDateTime</summary>
        public DateTime MeasDateTime
        {
            get { return mMeasDateTime; }
            set
            {
                if (mMeasDateTime != value)
                {
                    mMeasDateTime = value;
                    mHasUnsavedData = true;
                }
            }
        }

        /// <summary>ToolIdNo</summary>
        protected string mToolIdNo = "";
        /// <summary>ToolIdNo</summary>
        public string ToolIdNo
        {
            get { return mToolIdNo; }
            set
            {
                if (mToolIdNo != value)
                {
                    mToolIdNo = value;
                    mHasUnsavedData = true;
                }
            }
        }


        /// <summary>Remarks</summary>
        protected string mRemarks = "";
        /// <summary>Remarks</summary>
        public string Remarks
        {
            get { return mRemarks; }
            set
            {
                if (mRemarks != value)
                {
                    mRemarks = value;
                    mHasUnsavedData = true;
                }
            }
        }

        public event System.EventHandler SettingsChanged;

        private static void AddText(FileStream fs, string value)
        {
            // GetBytes never emits a byte order mark; the constructor flag only affects
            // GetPreamble.
            byte[] info = new UTF8Encoding(true).GetBytes(value);
            fs.Write(info, 0, info.Length);
        }

        /// <summary>This event is invoked when a series like barrel, cooler is added</summary>
        public delegate void SeriesEventHandler(ChartSeries aSeries);


        /// <summary>The constructor</summary>
        public MeasModel()
        {
        }

        /// <summary>This method streams the MeasModel to stream</summary>
        /// <param name="aBinaryWriter">Binary writer that is writing to file.</param>
        public virtual void StreamToFile(BinaryWriter aBinaryWriter)
        {
            // The version is written first and the field order must match StreamFromFile exactly,
            // because BinaryWriter adds no field names.
            aBinaryWriter.Write(M_CURRENT_MEAS_MODEL_STREAM_VERSION);
            aBinaryWriter.Write(PlantName);
            aBinaryWriter.Write(mKilnNumber);
            aBinaryWriter.Write(mMeasuredBy);
            // ToBinary keeps the DateTimeKind, so DateTime.FromBinary in StreamFromFile restores
            // the same kind.
            aBinaryWriter.Write(mMeasDateTime.ToBinary());
            aBinaryWriter.Write(mToolIdNo);
            aBinaryWriter.Write(mRemarks);
        }

        /// <summary>Write data to file</summary>
        /// <param name="aFile">Stream fle to read from</param>
        public virtual void StreamToFile(TmsFile aFile)
        {
            // StreamFromFile reads values back by key, so the order of these writes does not
            // matter, but the key names must match the reads.
            aFile.Write("ModelVersion", "1");
            aFile.Write("PlantName", PlantName);
            aFile.Write("KilnNumber", mKilnNumber);
            aFile.Write("MeasuredBy", mMeasuredBy);
            aFile.Write("MeasDateTime", mMeasDateTime);
            aFile.Write("ToolIdNo", mToolIdNo);
            aFile.Write("Remarks", mRemarks);
        }

        /// <summary>This method streams the MeasModel from file. 
        /// Version 2 holds all fields; older data holds only the remarks.</summary>
        /// <param name="aBinaryReader">Binary reader that is reading from file.</param>
        public virtual void StreamFromFile(BinaryReader aBinaryReader)
        {
            int fileVersion = aBinaryReader.ReadInt32();
            // Only the current version is recognised; any other leading value is treated as older
            // data holding just the remarks.
            if (fileVersion == M_CURRENT_MEAS_MODEL_STREAM_VERSION)
            {
                // Fields are assigned directly rather than through the properties, so loading
                // never sets mHasUnsavedData.
                mPlantName = aBinaryReader.ReadString();
                mKilnNumber = aBinaryReader.ReadString();
                mMeasuredBy = aBinaryReader.ReadString();
                mMeasDateTime = DateTime.FromBinary(aBinaryReader.ReadInt64());
                mToolIdNo = aBinaryReader.ReadString();
                mRemarks = aBinaryReader.ReadString();
            }
            else
            {
                // Older data has no version number, so the four bytes just read belong to the
                // remarks string. Stepping back re-reads them as its length prefix, which needs a
                // seekable stream.
                aBinaryReader.BaseStream.Seek(-4, SeekOrigin.Current);
                mRemarks = aBinaryReader.ReadString();
            }
            // Raised once per load with null event args; the property setters never raise it.
            if (SettingsChanged != null)
            {
                SettingsChanged(this, null);
            }
        }

        /// <summary>Read data from file</summary>
        /// <param name="aFile">Stream fle to read from</param>
        public virtual void StreamFromFile(TmsFile aFile)
        {
            // This setter does not mark the model as changed, so loading the file name leaves
            // HasUnsavedData as it was.
            FilePath = aFile.FileName;
            mPlantName = aFile.ReadString("PlantName");
            mKilnNumber = aFile.ReadString("KilnNumber");
            mMeasuredBy = aFile.ReadString("MeasuredBy");
            mMeasDateTime = aFile.ReadDateTime("MeasDateTime");
            mToolIdNo = aFile.ReadString("ToolIdNo");
            mRemarks = aFile.ReadString("Remarks");
            if (SettingsChanged != null)
            {
                SettingsChanged(this, null);
            }
        }

        /// <summary>The destructor</summary>
        ~MeasModel()
        {
        }

        /// <summary>EXPORTS MEAS TO EXCEL</summary>
        public virtual void ExportToExcel(IWorkbook aWorkbook)
        {
            IWorksheet worksheet1 = aWorkbook.Worksheets[0];
            // This assumes the workbook already has at least one worksheet. Derived models can
            // override this method to add their own content.
            worksheet1.Range["A1"].Text = "ZenmeFen-Tools Measurement Studio";
        }

        public virtual void AddMeasResult(MeasResult aMeasResult, int aChannel)
        {
        }

        public virtual void Dispose()
        {
        }

        /// <summary>Return true if model hasn't been saved to file after the last change</summary>
        public virtual bool HasUnsavedData { get { return mHasUnsavedData; } }
    }
}
