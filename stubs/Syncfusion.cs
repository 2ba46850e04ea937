// Stand-in for Syncfusion's chart and XlsIO libraries (licensed, not to be had here): only the
// types and members the CalneTo code uses. The workbook keeps each cell's text in memory.
using System.Collections.Generic;

namespace Syncfusion.Windows.Forms.Chart
{
    /// <summary>A chart series; the CalneTo code only passes it around.</summary>
    public class ChartSeries
    {
    }
}

namespace Syncfusion.XlsIO
{
    public interface IWorkbook
    {
        IWorksheet[] Worksheets { get; }
    }

    public interface IWorksheet
    {
        IRanges Range { get; }
    }

    public interface IRanges
    {
        IRange this[string aCellName] { get; }
    }

    public interface IRange
    {
        string Text { get; set; }
    }

    /// <summary>An in-memory workbook with the given number of empty worksheets.</summary>
    public class Workbook : IWorkbook
    {
        private readonly IWorksheet[] mWorksheets;

        public Workbook(int aNrOfWorksheets)
        {
            mWorksheets = new IWorksheet[aNrOfWorksheets];
            for (int tIndex = 0; tIndex < aNrOfWorksheets; tIndex++)
            {
                mWorksheets[tIndex] = new Worksheet();
            }
        }

        public IWorksheet[] Worksheets { get { return mWorksheets; } }

        private class Worksheet : IWorksheet, IRanges
        {
            private readonly Dictionary<string, IRange> mCells = new Dictionary<string, IRange>();

            public IRanges Range { get { return this; } }

            public IRange this[string aCellName]
            {
                get
                {
                    if (!mCells.ContainsKey(aCellName))
                    {
                        mCells[aCellName] = new Cell();
                    }
                    return mCells[aCellName];
                }
            }
        }

        private class Cell : IRange
        {
            public string Text { get; set; }
        }
    }
}
