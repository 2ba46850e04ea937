/*
 * Provides shared helpers for a measurement application: a repeating chart colour palette, a
 * cursor-based XML reader and writer with a measurement-file subclass, vector and angle
 * arithmetic, a wrapper around a native least-squares fitter, min/max over a list of doubles, and
 * per-user registry settings. XmlFile keeps one current node. Writes append under that node, and
 * reads evaluate XPath expressions relative to it, so callers must navigate back in the same
 * nesting the data was written with. MeasResult streams itself through a TmsFile at whatever node
 * the caller has positioned. LeastSquareFitter collects the equation, data and initial values and
 * fits only when a result is asked for.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Xml;
using Syncfusion.Windows.Forms.Chart;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace CalneTo.Common
{
    /// <summary>
    /// Fixed palette of 18 colours, handed out by index so that successive series get distinct
    /// colours until the list wraps.
    /// </summary>
    public class ColorPalette
    {
        /// <summary>
        /// ColorByIndex wraps around this array in this order, so the order of the entries decides
        /// which series gets which colour.
        /// </summary>
        public static System.Drawing.Color[] mColors =
        {
            System.Drawing.Color.LimeGreen,
            System.Drawing.Color.DodgerBlue,
            System.Drawing.Color.Red,
            System.Drawing.Color.Gold,
            System.Drawing.Color.Green,
            System.Drawing.Color.Blue,
            System.Drawing.Color.OrangeRed,
            System.Drawing.Color.Yellow,
            System.Drawing.Color.AliceBlue,
            System.Drawing.Color.AntiqueWhite,
            System.Drawing.Color.Aqua,
            System.Drawing.Color.Azure,
            System.Drawing.Color.Beige,
            System.Drawing.Color.BlueViolet,
            System.Drawing.Color.Brown,
            System.Drawing.Color.Coral,
            System.Drawing.Color.Cyan,
            System.Drawing.Color.DarkGreen,
        };

        /// <summary>
        /// Wraps the index by repeated subtraction rather than modulo. For example, index 20
        /// becomes 20 - 18 = 2, which gives Red, and index 37 becomes 37 - 36 = 1, which gives
        /// DodgerBlue.
        /// </summary>
        public static System.Drawing.Color ColorByIndex(int anIndex)
        {
            int lIndex = anIndex;
            while (lIndex > mColors.Length - 1)
            {
                lIndex = lIndex - mColors.Length;
            }

            return mColors[lIndex];
        }
    }
    /// <summary>
    /// Wraps an XmlDocument with a single cursor, mCurrentNode. Every Write, Read and Goto call
    /// acts relative to that cursor, so the order of navigation calls defines the file structure.
    /// </summary>
    public class XmlFile
    {
        #region Public types

        #endregion

        #region Non-public types

        /// <summary>
        /// Records the state of the file. The constructor sets it to unknown and CreateFile sets it
        /// to writing.
        /// </summary>
        enum XmlFileMode { unknown, writing, reading }

        #endregion

        #region Instantiation

        public XmlFile()
        {
            mMode = XmlFileMode.unknown;
        }
        #endregion

        #region Extern methods

        #endregion

        #region Public methods

        /// <summary>
        /// Loads the whole document and puts the cursor on its first child. For a file produced by
        /// CreateFile and Save, that is the ROOT element. If the file starts with an XML
        /// declaration, the declaration comes first instead. Load throws if the file is missing or
        /// not well-formed.
        /// </summary>
        public void OpenFile(string aFileName)
        {
            // Open existing file for reading the values
            mFileName = aFileName;
            mDoc = new XmlDocument();
            mDoc.Load(aFileName);
            mCurrentNode = mDoc.FirstChild;
        }
        #endregion

        #region Public properties
        #region Read/write

        #endregion

        #region Read only
        public string FileName
        {
            get { return mFileName; }
        }
        #endregion

        #endregion

        #region Data writing methods.


        /// <summary>
        /// Needs CreateFile or OpenFile to have run first, because those set mDoc and mFileName. A
        /// missing folder is created first because XmlDocument.Save does not create directories. A
        /// bare file name has an empty directory part, so it is saved relative to the working
        /// directory.
        /// </summary>
        public void Save()
        {
            string lDirectory = Path.GetDirectoryName(mFileName);
            if (!string.IsNullOrEmpty(lDirectory) && !Directory.Exists(lDirectory))
            {
                Directory.CreateDirectory(lDirectory);
            }
            mDoc.Save(mFileName);
        }
        /// <summary>
        /// Deletes any existing file at once, so its old content is gone even if Save is never
        /// called. It then builds a document holding only an empty ROOT element and puts the cursor
        /// on it. The method is virtual so TmsFile can add its header after this runs.
        /// </summary>
        public virtual void CreateFile(string aFileName)
        {
            // Create new file for writing the data
            mFileName = aFileName;
            if (File.Exists(mFileName)) File.Delete(mFileName);
            mDoc = new XmlDocument();
            mRoot = mDoc.CreateElement("", "ROOT", "");
            mDoc.AppendChild(mRoot);
            mCurrentNode = mRoot;
            mMode = XmlFileMode.writing;
        }
        #endregion

        #region Data navigation methods
        /// <summary>
        /// Returns the element name at the cursor, or "#text" when the cursor sits on a text node.
        /// </summary>
        public string NodeName
        {
            get { return mCurrentNode.Name; }
        }

        #endregion

        #region Data Saving methods
        /// <summary>
        /// Appends a new empty element and moves the cursor into it. Later writes nest inside this
        /// element until GotoParent is called. Calls of this kind must be balanced with GotoParent
        /// to return to the level above.
        /// </summary>
        public void WriteAndGotoSubNode(string aNodeName)
        {
            XmlElement NewNode = mDoc.CreateElement(aNodeName);
            mCurrentNode.AppendChild(NewNode);
            mCurrentNode = NewNode;
        }
        #endregion

        #region Data Loading methods

        /// <summary>
        /// SelectNodes treats aNodeName as an XPath expression relative to the cursor. If the index
        /// is out of range, Item returns null, the cursor becomes null, and the next navigation or
        /// read throws NullReferenceException.
        /// </summary>
        public void GotoSubNode(string aNodeName, int aNodeIndex)
        {
            XmlNodeList SubNodes = mCurrentNode.SelectNodes(aNodeName);
            mCurrentNode = SubNodes.Item(aNodeIndex);
        }

        /// <summary>
        /// FirstChild includes text nodes. A value element therefore lands on its text, and the
        /// root of a TmsFile lands on its leading text.
        /// </summary>
        public void GotoFirstSubnode()
        {
            mCurrentNode = mCurrentNode.FirstChild;
        }

        /// <summary>
        /// Used together with GotoFirstSubnode to walk children. After the last sibling the cursor
        /// becomes null, and from there GotoParent can no longer return.
        /// </summary>
        public void GotoNextSibling()
        {
            mCurrentNode = mCurrentNode.NextSibling;
        }

        public void GotoSubNode(string aNodeName)
        {
            GotoSubNode(aNodeName, 0);
        }

        /// <summary>
        /// Lets callers test for an optional element before GotoSubNode or a Read, both of which
        /// fail on a missing element.
        /// </summary>
        public bool SubNodeExists(string aSubNodeName)
        {
            XmlNode tNode = mCurrentNode.SelectSingleNode(aSubNodeName);
            return (!(tNode == null));
        }
        public void GotoParent()
        {
            mCurrentNode = mCurrentNode.ParentNode;
        }
        #endregion

        #region Data Saving methods for the elements

        /// <summary>
        /// Appends &lt;anElementName&gt;aValue&lt;/anElementName&gt; under the cursor. The cursor
        /// does not move, so repeated calls produce sibling elements.
        /// </summary>
        public void Write(string anElementName, string aValue)
        {
            XmlElement tElement;
            XmlText tValue;

            tElement = mDoc.CreateElement(anElementName);
            tValue = mDoc.CreateTextNode(aValue);
            tElement.AppendChild(tValue);
            mCurrentNode.AppendChild(tElement);
        }

        /// <summary>
        /// Uses a fixed year-first pattern with milliseconds, and the time zone kind is not stored.
        /// ReadDateTime reads it back with DateTime.Parse.
        /// </summary>
        public void Write(string anElementName, DateTime aValue)
        {
            XmlElement tElement;
            XmlText tValue;

            tElement = mDoc.CreateElement(anElementName);
            tValue = mDoc.CreateTextNode(aValue.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            tElement.AppendChild(tValue);
            mCurrentNode.AppendChild(tElement);
        }

        public void Write(string anElementName, int aValue)
        {
            XmlElement tElement;
            XmlText tValue;

            tElement = mDoc.CreateElement(anElementName);
            tValue = mDoc.CreateTextNode(aValue.ToString());
            tElement.AppendChild(tValue);
            mCurrentNode.AppendChild(tElement);
        }

        /// <summary>
        /// The invariant culture always writes '.' as the decimal separator, so 1.5 is stored as
        /// "1.5" regardless of the machine's locale.
        /// </summary>
        public void Write(string anElementName, double aValue)
        {
            XmlElement tElement;
            XmlText tValue;

            tElement = mDoc.CreateElement(anElementName);
            tValue = mDoc.CreateTextNode(aValue.ToString(CultureInfo.InvariantCulture));
            tElement.AppendChild(tValue);
            mCurrentNode.AppendChild(tElement);
        }
        /// <summary>
        /// bool.ToString writes "True" or "False", which ReadBool's bool.Parse accepts.
        /// </summary>
        public void Write(string anElementName, bool aValue)
        {
            XmlElement tElement;
            XmlText tValue;

            tElement = mDoc.CreateElement(anElementName);
            tValue = mDoc.CreateTextNode(aValue.ToString());
            tElement.AppendChild(tValue);
            mCurrentNode.AppendChild(tElement);
        }
        #endregion

        #region Data Loading methods for the elements
        /// <summary>
        /// Counts every child node, including text nodes, so an element that holds only a value
        /// reports 1.
        /// </summary>
        public int NrOfSubnodes
        {
            get
            {
                return mCurrentNode.ChildNodes.Count;
            }
        }
        /// <summary>
        /// Unlike NrOfSubnodes, counts only the children matching the XPath name. MeasResult uses
        /// this to know how many RawValue entries to read.
        /// </summary>
        public int SubNodeCount(string aSubNodeName)
        {
            XmlNodeList tSubNodes = mCurrentNode.SelectNodes(aSubNodeName);
            return tSubNodes.Count;
        }

        /// <summary>
        /// Reads the first match only. A missing element makes Item(0) null and throws
        /// NullReferenceException.
        /// </summary>
        public string ReadString(string anElementName)
        {
            XmlNodeList tElements = mCurrentNode.SelectNodes(anElementName);
            return tElements.Item(0).InnerText;
        }

        /// <summary>
        /// Parses with the current culture, which does not have to match the culture in use when
        /// the value was written.
        /// </summary>
        public DateTime ReadDateTime(string anElementName)
        {
            XmlNodeList tElements = mCurrentNode.SelectNodes(anElementName);
            return DateTime.Parse(tElements.Item(0).InnerText);
        }

        /// <summary>
        /// Picks the anElementIndex-th match, counting from 0. This allows repeated elements with
        /// the same name to be read one by one.
        /// </summary>
        public int ReadInt32(string anElementName, int anElementIndex)
        {
            XmlNodeList tElements = mCurrentNode.SelectNodes(anElementName);
            return int.Parse(tElements.Item(anElementIndex).InnerText);
        }

        public int ReadInt32(string anElementName)
        {
            return ReadInt32(anElementName, 0);
        }
        /// <summary>
        /// Example: "1,5" becomes "1.5" and parses as 1.5. A value carrying a thousands separator,
        /// such as "1,234.5", becomes "1.234.5" and throws FormatException.
        /// </summary>
        public double ReadDouble(string anElementName, int anElementIndex)
        {
            XmlNodeList tElements = mCurrentNode.SelectNodes(anElementName);
            string tStrippedValue = tElements.Item(anElementIndex).InnerText.Replace(",", ".");
            // Config sometimes is saved with ',' as a decimal point whilst a '.' is expected.
            // Therefore swap ',' with '.' before parsing.

            return double.Parse(tStrippedValue, CultureInfo.InvariantCulture);
        }

        public double ReadDouble(string anElementName)
        {
            return ReadDouble(anElementName, 0);
        }

        /// <summary>
        /// bool.Parse accepts "True" and "False" in any letter case and throws on anything else,
        /// such as "1".
        /// </summary>
        public bool ReadBool(string anElementName)
        {
            XmlNodeList tElements = mCurrentNode.SelectNodes(anElementName);
            return bool.Parse(tElements.Item(0).InnerText);
        }


        #endregion

        #region non public methods


        /// <summary>
        /// Protected so TmsFile can add its own nodes directly.
        /// </summary>
        protected XmlDocument mDoc;

        /// <summary>
        /// The cursor shared by every navigation, read and write method.
        /// </summary>
        protected XmlNode mCurrentNode;
        XmlFileMode mMode;

        protected string mFileName;
        /// <summary>
        /// Set only by CreateFile. After OpenFile it keeps whatever value it had before.
        /// </summary>
        protected XmlElement mRoot;
        #endregion

        #region Non public properties
        #region Read/write

        #endregion

        #region Read only

        #endregion

        #endregion
    }

    /// <summary>
    /// Measurement file, stored with the same structure as XML.
    /// </summary>
    public class TmsFile : XmlFile
    {
        #region Data writing methods.


        /// <summary>
        /// Writes the header of a measurement file. The result is a ROOT element that starts with
        /// the text "CalneTo Measurement", followed by a FileInformation element holding FileType
        /// and FileVersion 1, with the caller's data written after it.
        /// </summary>
        public override void CreateFile(string aFileName)
        {
            // Create new file for writing the data
            XmlText tRootValue;

            // Must run first, because it creates mDoc and mRoot, which the lines below append to.
            base.CreateFile(aFileName);

            tRootValue = mDoc.CreateTextNode("CalneTo Measurement");
            mRoot.AppendChild(tRootValue);

            // Write file information
            XmlElement tFileInformationNode = mDoc.CreateElement("FileInformation");
            XmlElement tChild;

            tChild = mDoc.CreateElement("FileType");
            tRootValue = mDoc.CreateTextNode("CalneTo Measurement");
            tChild.AppendChild(tRootValue);
            tFileInformationNode.AppendChild(tChild);

            tChild = mDoc.CreateElement("FileVersion");
            tRootValue = mDoc.CreateTextNode("1");
            tChild.AppendChild(tRootValue);
            tFileInformationNode.AppendChild(tChild);

            // ChildNodes.Item(0) is the ROOT element, since the base call appended it as the
            // document's only child.
            mDoc.ChildNodes.Item(0).AppendChild(tFileInformationNode);

            // Resets the cursor to ROOT so the caller's first writes land after the header at top
            // level. Because ROOT starts with a text node, GotoFirstSubnode from ROOT reaches that
            // text first.
            mCurrentNode = mRoot;
        }

        #endregion

        #region Non public methods

        #endregion
    }

    /// <summary>
    /// 2D vector stored in Cartesian form. The polar view, Angle and Length, is computed from X and
    /// Y on each read.
    /// </summary>
    public class PolarVector
    {
        #region Public methods
        #region Operator overloads

        /// <summary>
        /// Adds the vectors component-wise. For example, (1,0) + (0,1) gives (1,1), whose Length is
        /// about 1.414 and whose Angle is 45 degrees.
        /// </summary>
        public static PolarVector operator +(PolarVector v1, PolarVector v2)
        {
            PolarVector tPolarVectorTemp = new PolarVector();

            tPolarVectorTemp.X = v1.X + v2.X;
            tPolarVectorTemp.Y = v1.Y + v2.Y;

            return tPolarVectorTemp;
        }
        #endregion

        #region Instantiation

        public PolarVector()
        {
            mX = 0;
            mY = 0;
        }
        #endregion

        #region Extern methods

        #endregion

        #region public functions

        /// <summary>
        /// Converts polar input to X and Y. For example, 90 degrees with length 2 gives Y = 2 and
        /// an X that is near zero but not exactly zero, because of floating-point cos. A negative
        /// length points the vector the opposite way.
        /// </summary>
        public void SetPolarCoordinates(double anAngleInDegrees, double aLength)
        {
            mX = System.Math.Cos(Angle.DegreesInRad(anAngleInDegrees)) * aLength;
            mY = System.Math.Sin(Angle.DegreesInRad(anAngleInDegrees)) * aLength;
        }
        #endregion

        #region Public properties
        #region Read/write
        public double X
        {
            set
            {
                mX = value;
            }
            get
            {
                return mX;
            }
        }
        public double Y
        {
            set
            {
                mY = value;
            }
            get
            {
                return mY;
            }
        }
        #endregion
        #region Read only
        /// <summary>
        /// Atan2 gives angles from -180 to 180 degrees, so the quadrant is kept. The zero vector
        /// gives 0.
        /// </summary>
        public Angle Angle
        {
            get
            {
                Angle tAngle = new Angle();
                tAngle.Rad = System.Math.Atan2(mY, mX);
                return tAngle;
            }
        }

        /// <summary>
        /// Euclidean length. For example, (3,4) gives 5.
        /// </summary>
        public double Length
        {
            get
            {
                return System.Math.Sqrt(System.Math.Pow(mX, 2) + System.Math.Pow(mY, 2));
            }
        }
        #endregion
        #endregion
        #endregion

        #region Non public properties
        #endregion

        #region non public functions
        double mX;
        double mY;
        #endregion

    }

    /// <summary>
    /// Holds one measurement, a list of raw values plus a completion time, and copies it to and
    /// from files.
    /// </summary>
    public class MeasResult
    {
        #region Public methods
        #region

        #endregion

        #region Instantiation

        /// <summary>
        /// Streams a single value into an XML file.
        /// </summary>
        /// <param name="aFile">Open file to write to.</param>
        public virtual void StreamToFile(TmsFile aFile)
        {
            // Each raw value becomes a sibling RawValue element at the cursor, followed by one
            // TimeStamp. The caller must already have moved into the node that should hold them.
            for (int tIndex = 0; tIndex < RawValues.Count; tIndex++)
            {
                aFile.Write("RawValue", RawValues[tIndex]);
            }
            aFile.Write("TimeStamp", TimeStamp);
        }

        /// <summary>
        /// Streams a single value back from an XML file.
        /// </summary>
        /// <param name="aFile">Open file to read from.</param>
        public virtual void StreamFromFile(TmsFile aFile)
        {
            // Appends to RawValues rather than replacing it, so calling this on an object that
            // already holds values adds to them. If TimeStamp is absent, the previous value is
            // left unchanged.
            for (int tIndex = 0; tIndex < aFile.SubNodeCount("RawValue"); tIndex++)
            {
                RawValues.Add(aFile.ReadDouble("RawValue", tIndex));
            }
            if (aFile.SubNodeExists("TimeStamp"))
            {
                TimeStamp = aFile.ReadDateTime("TimeStamp");
            }
        }

        /// <summary>
        /// Streams a single value back from a binary file.
        /// </summary>
        /// <param name="aBinaryReader">Open file to read from.</param>
        public virtual void StreamFromFile(BinaryReader aBinaryReader)
        {
            // The binary layout is an Int32 count followed by that many doubles, and no timestamp.
            // The reader must already be positioned at the count. A count of zero or less reads no
            // values.
            var tCount = aBinaryReader.ReadInt32();
            for (int tIndex = 0; tIndex < tCount; tIndex++)
            {
                RawValues.Add(aBinaryReader.ReadDouble());
            }
        }

        #endregion

        #region Extern methods

        #endregion

        #region Public functions

        #endregion

        #region Public properties
        #region Read/write

        #endregion

        #region Read only

        #endregion

        #endregion
        #endregion

        #region Non public properties
        #region Read/write
        /// <summary>
        /// Starts as an empty list, so the read methods can append without a null check.
        /// </summary>
        public List<double> RawValues = new List<double>();
        /// <summary>
        /// Time of completion of the measurement.
        /// </summary>
        public DateTime TimeStamp;
        #endregion

        #region Read only

        #endregion

        #endregion

        #region Non public methods

        #endregion
    }

    /// <summary>
    /// Stores an angle as degrees only. Radians, slope in mm per metre, and the compressed display
    /// value are all derived from mDegrees on each access.
    /// </summary>
    public class Angle
    {
        #region Public methods

        #region Static helper functions

        /// <summary>
        /// Converts a slope to degrees. For example, 1000 mm/m gives atan(1), which is 45 degrees.
        /// </summary>
        public static double MmPerMInDegrees(double aMmPerM)
        {
            var tAngle = new Angle();
            tAngle.MmPerM = aMmPerM;
            return tAngle.Degrees;
        }

        /// <summary>
        /// For example, 180 degrees gives pi.
        /// </summary>
        public static double DegreesInRad(double aDegrees)
        {
            return (aDegrees * System.Math.PI / 180.0);
        }
        #endregion
        #region Operator overloads

        /// <summary>
        /// Adds the degree values without wrapping, so 350 + 20 gives 370, not 10.
        /// </summary>
        public static Angle operator +(Angle a1, Angle a2)
        {
            Angle tAngleTemp = new Angle();
            tAngleTemp.mDegrees = a1.mDegrees + a2.mDegrees;
            return tAngleTemp;
        }

        public static Angle operator -(Angle a1, Angle a2)
        {
            Angle tAngleTemp = new Angle();
            tAngleTemp.mDegrees = a1.mDegrees - a2.mDegrees;
            return tAngleTemp;
        }

        public double Degrees
        {
            get
            {
                return mDegrees;
            }
            set
            {
                mDegrees = value;
            }
        }
        /// <summary>
        /// Converts on each read and write, so setting pi stores 180 degrees.
        /// </summary>
        public double Rad
        {
            get
            {
                return mDegrees * System.Math.PI / 180.0;
            }
            set
            {
                mDegrees = value * 180.0 / System.Math.PI;
            }
        }



        /// <summary>
        /// Slope as the tangent times 1000. For example, 45 degrees gives 1000 and 1 degree gives
        /// about 17.46. Near 90 degrees the value grows without bound.
        /// </summary>
        public double MmPerM
        {
            set
            {
                Rad = System.Math.Atan(value / 1000);
            }
            get
            {
                return System.Math.Tan(System.Math.PI * mDegrees / 180.0) * 1000.0;
            }

        }
        #endregion
        #region for display on graph

        /// <summary>
        /// property that returns the value for display on the scope
        /// theoretically different from mmPerM as we have tried to have a
        /// logarithmic non linear behaviour
        /// </summary>
        public double DegreesForGraphicDisplay
        {
            // Computes 5 * log10(10000 * tan|angle| + 1) and then restores the sign. For example,
            // 1 mm/m, where tan is 0.001, gives 5 * log10(11), about 5.21. An angle of 45 degrees
            // gives about 20.0. The zero branch matches the formula, because log10(1) is 0.
            get
            {
                double tEstimate;
                if (mDegrees == 0)
                {
                    return 0;
                }
                else
                {
                    tEstimate = (5 * System.Math.Log10((10000 * System.Math.Tan(System.Math.PI * System.Math.Abs(mDegrees) / 180.0)) + 1));
                }
                if (mDegrees < 0)
                {
                    tEstimate = tEstimate * -1;
                }
                return tEstimate;
            }
        }
        /// <summary>
        /// Treats the compressed display value as degrees and converts it to radians for plotting.
        /// </summary>
        public double RadForGraphicDisplay
        {
            get
            {
                return DegreesForGraphicDisplay * System.Math.PI / 180.0;
            }
        }
        #endregion
        #endregion

        #region Non public properties
        #region Read/write
        /// <summary>
        /// Defaults to 0, so a new Angle is zero in every unit.
        /// </summary>
        double mDegrees;
        #endregion

        #region Read only

        #endregion

        #endregion
    }

    /// <summary>
    /// Wraps the native eofit fitter. The fit runs lazily on the first GetFittedParamValue call
    /// after the values, the equation or the initial values change.
    /// </summary>
    public class LeastSquareFitter
    {
        #region public methods

        #region Public properties

        /// <summary>
        /// Only assigning a new array marks the fit as out of date. Changing elements inside the
        /// current array does not trigger a new fit.
        /// </summary>
        public double[] XValues
        {
            get { return mXValues; }
            set { mXValues = value; mFitDone = false; }
        }
        public double[] YValues
        {
            get { return mYValues; }
            set { mYValues = value; mFitDone = false; }
        }
        #endregion
        #endregion

        #region non public methods
        /// <summary>
        /// The steps run in a fixed order: create a handle on the data, raise the iteration limit,
        /// set each initial value, optimise, read back each parameter, and close the handle.
        /// Parameters are set and read in the order of mParamNames, so mCalculatedParamValues lines
        /// up with it index for index. Empty or null arrays throw on the [0] access.
        /// </summary>
        private void DoFit()
        {
            double lCalculatedValue = 0;

            // Create an equation handle for this equation using measured parameters
            // XValues and YValues must be filled in!!
            int lHandle = EqCreate(mEquation, ref mXValues[0], ref mYValues[0], mXValues.Length);

            // change default values:
            int lMaxIterations = 10000;
            // Allows up to 10000 iterations when the fit does not converge.
            SetMaxIterations(lHandle, lMaxIterations);
            GetMaxIterations(lHandle, ref lMaxIterations);

            for (int lIndex = 0; lIndex < mParamNames.Count; lIndex++)
            {
                string lParamName = mParamNames[lIndex];
                double lParamValue = mInitialParamValues[lIndex];

                // Set initial guesses in the equation
                // the name is created in the line mParamNames.Add(aName);
                EqSetInitialValue(lHandle, lParamName, lParamValue);
            }


            // Optimize for all parameters using the equation handle
            Optimize(lHandle);
            // Cleared so that the results always correspond to the current parameter list and not
            // to an earlier fit.
            mCalculatedParamValues.Clear();
            for (int lIndex = 0; lIndex < mParamNames.Count; lIndex++)
            {
                // Get parameters
                EqGetParam(lHandle, mParamNames[lIndex], ref lCalculatedValue);
                mCalculatedParamValues.Add(lCalculatedValue);
            }

            // Close the handle to release some memory
            Close(lHandle);
            // Marks the results as current, so GetFittedParamValue skips the fit until one of the
            // setters runs again.
            mFitDone = true;
        }
        #endregion

        #region Extern methods

        // Create a handle for an equation
        // aEquation = equation string (e.g. "P0+P1*X")
        // aXValues = ptr to array on x values
        // aYValues = ptr to array on y values
        // aNumValues = number of (x,y) pairs
        [DllImport("eofit.dll", EntryPoint = "EoFitEqCreate")]
        public static extern int EqCreate(String Equation, ref double X, ref double Y, int NumVals);

        // Set the maximum number of iterations if fit doesn't converge
        [DllImport("eofit.dll", EntryPoint = "EoFitSetMaxIterations")]
        public static extern int SetMaxIterations(int Handle, int MaxIterations);

        // Set the initial value of the parameters for the equation
        [DllImport("eofit.dll", EntryPoint = "EoFitEqSetInitialValue")]
        public static extern int EqSetInitialValue(int Handle, String VarName,
                                                   double InitialVal);

        // Optimize the equation
        [DllImport("eofit.dll", EntryPoint = "EoFitOptimize")]
        public static extern int Optimize(int Handle);

        // Get the value for a given parameter.  Returns the minimized value
        [DllImport("eofit.dll", EntryPoint = "EoFitEqGetParam")]
        public static extern int EqGetParam(int Handle, String VarName, ref double Val);

        // Close the Handles
        [DllImport("eofit.dll", EntryPoint = "EoFitClose")]
        public static extern void Close(int Handle);
        [DllImport("eofit.dll", EntryPoint = "EoFitGetMaxIterations")]
        public static extern int GetMaxIterations(int Handle, ref int MaxIterations);
        #endregion

        #region Non public properties
        /// <summary>
        /// Set through the Equation property and passed to EqCreate.
        /// </summary>
        String mEquation = "";
        /// <summary>
        /// Parallel to mInitialParamValues. Entry i of both lists describes the same parameter.
        /// </summary>
        private List<string> mParamNames = new List<string>();
        private List<double> mInitialParamValues = new List<double>();
        /// <summary>
        /// Filled by DoFit in the order of mParamNames.
        /// </summary>
        private List<double> mCalculatedParamValues = new List<double>();
        private double[] mXValues;
        private double[] mYValues;

        #endregion

        private bool mFitDone = false;
        private ChartSeries mData;



        /// <summary>
        /// Write-only. Assigning a series marks the fit as out of date.
        /// </summary>
        public ChartSeries Data
        {
            set { mData = value; mFitDone = false; }
        }

        public string Equation
        {
            set { mEquation = value; mFitDone = false; }
        }
        /// <summary>
        /// Always appends, so a repeated name gets a second entry and is sent to the native fitter
        /// twice, in call order.
        /// </summary>
        public void SetInitialValue(string aName, double anInitialValue)
        {
            mParamNames.Add(aName);
            mInitialParamValues.Add(anInitialValue);
            mFitDone = false;
        }
        /// <summary>
        /// Runs the fit first if anything changed since the last one. The loop does not stop at the
        /// first match, so with duplicate names the last entry wins. An unknown name returns 0.
        /// </summary>
        public double GetFittedParamValue(string aParamName)
        {
            double lReturnValue = 0;
            if (!mFitDone)
            {
                DoFit();
            }

            for (int lIndex = 0; lIndex < mCalculatedParamValues.Count; lIndex++)
            {
                if (mParamNames[lIndex] == aParamName)
                {
                    lReturnValue = mCalculatedParamValues[lIndex];
                }
            }
            return lReturnValue;
        }
    }

    /// <summary>
    /// List of doubles that adds extreme-value helpers.
    /// </summary>
    public class SeriesOfDouble : List<double>
    {
        /// <summary>
        /// Returns double.MinValue for an empty list. NaN entries are never chosen, because
        /// comparisons with NaN are false.
        /// </summary>
        public double HighestValue
        {
            get
            {
                double tHighestValue = double.MinValue;
                for (int tIndex = 0; tIndex < this.Count; tIndex++)
                {
                    if (this[tIndex] > tHighestValue)
                    {
                        tHighestValue = this[tIndex];
                    }
                }
                return tHighestValue;
            }
        }
        /// <summary>
        /// Returns double.MaxValue for an empty list. As with HighestValue, NaN entries are
        /// skipped.
        /// </summary>
        public double LowestValue
        {
            get
            {
                double tLowestValue = double.MaxValue;
                for (int tIndex = 0; tIndex < this.Count; tIndex++)
                {
                    if (this[tIndex] < tLowestValue)
                    {
                        tLowestValue = this[tIndex];
                    }
                }
                return tLowestValue;
            }
        }
    }

    /// <summary>
    /// Stores settings under HKEY_CURRENT_USER at APP_KEY\aSubKeyName. The typed getters write the
    /// default into the registry when a value is missing, so the first read also creates the entry.
    /// </summary>
    public class ApplicationSettings
    {
        private const string APP_KEY = "Software\\CalneTo\\CalneTo Measurement Studio";

        /// <summary>
        /// Write the setting.
        /// </summary>
        private static void WriteSetting(string aSubKeyName, string aValueName, Object aValue)
        {
            // CreateSubKey opens the key for writing and creates it if needed. SetValue derives
            // the registry type from the .NET type, storing a string as REG_SZ and an int as
            // REG_DWORD.
            RegistryKey lRegKey = Registry.CurrentUser.CreateSubKey(APP_KEY + "\\" + aSubKeyName);
            lRegKey.SetValue(aValueName, aValue);
            lRegKey.Close();
        }

        /// <summary>
        /// The key is reopened read-only after a missing key is written. When only the value is
        /// missing, it is written through a separate handle. The second GetValue on this handle
        /// then reads back the value just written.
        /// </summary>
        private static Object Setting(string aSubKeyName, string aValueName, Object aDefaultValue)
        {
            RegistryKey lRegKey = Registry.CurrentUser.OpenSubKey(APP_KEY + "\\" + aSubKeyName);

            if (lRegKey == null)
            {
                WriteSetting(aSubKeyName, aValueName, aDefaultValue);
                lRegKey = Registry.CurrentUser.OpenSubKey(APP_KEY + "\\" + aSubKeyName);
            }
            Object lRegValue = lRegKey.GetValue(aValueName);
            if (lRegValue == null)
            {
                WriteSetting(aSubKeyName, aValueName, aDefaultValue);
            }
            lRegValue = lRegKey.GetValue(aValueName);
            lRegKey.Close();
            return lRegValue;
        }

        /// <summary>
        /// Assumes the key exists. A missing key leaves lRegKey null and throws
        /// NullReferenceException.
        /// </summary>
        private static Object Setting(string aSubKeyName, string aValueName)
        {
            RegistryKey lRegKey = Registry.CurrentUser.OpenSubKey(APP_KEY + "\\" + aSubKeyName);

            Object lRegValue = lRegKey.GetValue(aValueName);
            lRegKey.Close();

            return lRegValue;

        }

        /// <summary>
        /// Only checks. Unlike Setting, it never creates the key or the value.
        /// </summary>
        public static bool SettingExists(string aSubKeyName, string aValueName)
        {
            RegistryKey lRegKey = Registry.CurrentUser.OpenSubKey(APP_KEY + "\\" + aSubKeyName);
            if (lRegKey == null)
            {
                return false;
            }
            else
            {
                Object lRegValue = lRegKey.GetValue(aValueName);
                lRegKey.Close();
                if (lRegValue == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// The cast to object makes the call resolve to the private overload. Without it, this
        /// method would call itself.
        /// </summary>
        public static void WriteSetting(string aSubKeyName, string aValueName, string aValue)
        {
            WriteSetting(aSubKeyName, aValueName, aValue as object);
        }

        /// <summary>
        /// The cast throws InvalidCastException if the stored value is not a string, for example a
        /// DWORD.
        /// </summary>
        public static string SettingAsString(string aSubKeyName, string aValueName, Object aDefaultValue)
        {
            return (string)Setting(aSubKeyName, aValueName, aDefaultValue);
        }

        public static void WriteSetting(string aSubKeyName, string aValueName, int aValue)
        {
            WriteSetting(aSubKeyName, aValueName, aValue as object);
        }

        /// <summary>
        /// Requires a DWORD value. A default passed as a string is stored as REG_SZ, and then this
        /// cast throws.
        /// </summary>
        public static int SettingAsInteger(string aSubKeyName, string aValueName, Object aDefaultValue)
        {
            return (int)Setting(aSubKeyName, aValueName, aDefaultValue);
        }

        /// <summary>
        /// Booleans are stored as DWORD 1 or 0.
        /// </summary>
        public static void WriteSetting(string aSubKeyName, string aValueName, bool aValue)
        {
            if (aValue)
                WriteSetting(aSubKeyName, aValueName, 1);
            else
                WriteSetting(aSubKeyName, aValueName, 0);
        }

        /// <summary>
        /// Writes the default first if the value is missing, then reads it. Any stored number other
        /// than 1 reads as false.
        /// </summary>
        public static bool SettingAsBoolean(string aSubKeyName, string aValueName, bool aDefaultValue)
        {
            if (!SettingExists(aSubKeyName, aValueName))
            {
                if (aDefaultValue)
                    WriteSetting(aSubKeyName, aValueName, 1);
                else
                    WriteSetting(aSubKeyName, aValueName, 0);
            }
            return ((int)Setting(aSubKeyName, aValueName, 0)) == 1;
        }

        /// <summary>
        /// Stored as invariant text, so 0.25 becomes "0.25" whatever the locale.
        /// </summary>
        public static void WriteSetting(string aSubKeyName, string aValueName, double aValue)
        {
            WriteSetting(aSubKeyName, aValueName, aValue.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Writes the default first if the value is missing, then parses the stored text with the
        /// invariant culture.
        /// </summary>
        public static double SettingAsDouble(string aSubKeyName, string aValueName, double aDefaultValue)
        {
            if (!SettingExists(aSubKeyName, aValueName))
            {
                WriteSetting(aSubKeyName, aValueName, aDefaultValue);
            }

            return double.Parse((string)Setting(aSubKeyName, aValueName), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Throws if the key is missing, because the underlying Setting overload assumes the key
        /// exists.
        /// </summary>
        public static double SettingAsDouble(string aSubKeyName, string aValueName)
        {
            return double.Parse((string)Setting(aSubKeyName, aValueName), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Stored as text in the current culture's default format.
        /// </summary>
        public static void WriteSetting(string aSubKeyName, string aValueName, DateTime aValue)
        {
            WriteSetting(aSubKeyName, aValueName, aValue.ToString());
        }

        /// <summary>
        /// Parsed with the current culture and throws if the value is missing.
        /// </summary>
        public static DateTime SettingAsDateTime(string aSubKeyName, string aValueName)
        {
            return DateTime.Parse((string)Setting(aSubKeyName, aValueName));
        }

    }

    /// <summary>
    /// Holds shared enums. Unknown is 0, so it is the default value of RotationDirection.
    /// </summary>
    public class Enumerations
    {
        public enum RotationDirection
        {
            Unknown = 0,
            Forward = 1,
            Backward = 2
        }
    }
}
