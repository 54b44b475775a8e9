/*
 * Holds the settings that control DSTV NC output and fills them from a parameter file. The
 * constructor gives part of the settings their defaults, seeds the information lines and builds
 * the per-shape hole and contour dimension-reference tables. Read then loads the file through
 * ParData and overwrites each setting from its keyword; a missing or unparseable enum or ID value
 * selects the matching DEFAULT constant. Repeated keywords are split on spaces by the Process
 * helpers, which write into ShapeTransformations, DrillInsteadOfPopMark, InformationList and the
 * hole-reference table, and they ignore any entry whose field count or codes don't match.
 * Construct the object before calling Read, because Read edits collections and records the
 * constructor creates.
 */
using TALLENEX.DSTV;
using TALLENEX.StruCam;
using TALLENEX.StruCam.Utility;
using System;
using System.Collections.Generic;
using System.IO;

namespace TALLENEX.CamDstv
{
    public class ParDstv
    {
        /// <summary>
        /// Starts as LEFTEDGE for both web and flange; COLUMNHOLEREF edits this same object in
        /// place, and only when both of its names parse.
        /// </summary>
        public DimesionalReferenceRecord ColumnHoleReference { get; set; }

        public double StampXPosition { get; set; }

        public bool DoScribing { get; set; }

        /// <summary>
        /// Comes from SPARFILE and is not set by the constructor, so it stays null until Read runs;
        /// a value with any character from Path.GetInvalidFileNameChars is replaced by
        /// "Scribe.par".
        /// </summary>
        public string ScribingParFileName { get; set; }

        public Feed FeedDirection { get; set; }

        /// <summary>
        /// Comes from FILENAME; Read uses "nc1" when the value is empty or holds a character that
        /// is not allowed in a file name.
        /// </summary>
        public string FileNameExtension { get; set; }

        public bool DSTVCatalogFile { get; set; }

        /// <summary>
        /// The constructor seeds four empty strings, so INFO entries can only replace indexes 0 to
        /// 3 and never make the list longer.
        /// </summary>
        public List<string> InformationList { get; set; }

        /// <summary>
        /// Keyed by shape, filled with defaults by SetupDefaultDimensionReferences, and then
        /// overridden or extended by each valid HOLEREFERENCE entry.
        /// </summary>
        private Dictionary<DstvUtility.Shape, DimesionalReferenceRecord> mHoleDimensionReferences;

        public Dictionary<DstvUtility.Shape, DimesionalReferenceRecord> HoleDimensionReferences
        {
            get { return mHoleDimensionReferences; }
            set { mHoleDimensionReferences = value; }
        }

        /// <summary>
        /// Filled with defaults by SetupDefaultDimensionReferences; Read has no keyword for it, so
        /// only this setter can replace it.
        /// </summary>
        private Dictionary<DstvUtility.Shape, DimesionalReferenceRecord> mContourDimensionReferences;

        public Dictionary<DstvUtility.Shape, DimesionalReferenceRecord> ContourDimensionReferences
        {
            get { return mContourDimensionReferences; }
            set { mContourDimensionReferences = value; }
        }

        public bool OutputSlots { get; set; }

        public bool DoStamp { get; set; }
        public bool DoFlatStamp { get; set; }

        public string StampText { get; set; }

        private double mStampHeight;

        /// <summary>
        /// Values under MINIMUMSTAMPHEIGHT are raised to it, for example STMPHEIGHT 2.5 is stored
        /// as 4.0, while the 8.0 default passes unchanged.
        /// </summary>
        public double StampHeight
        {
            get { return mStampHeight; }
            set 
            {   if (value < MINIMUMSTAMPHEIGHT)
                {
                    value = MINIMUMSTAMPHEIGHT;
                }
                mStampHeight = value; 
            }
        }


        public double StampAngle { get; set; }

        public double StampYPosition { get; set; }

        public double FlatStampXPosition { get; set; }

        public double FlatStampYPosition { get; set; }

        public bool CamStamp { get; set; }

        public bool DoPopMarking { get; set; }

        public string OrderID { get; set; }

        public string DrawingID { get; set; }

        public string PhaseID { get; set; }

        private int mAngleRounding;

        /// <summary>
        /// Clamped to the range 0 to 3: ANGRND 5 is stored as 3 and -1 as 0.
        /// </summary>
        public int AngleRounding
        {
            get { return mAngleRounding; }
            set
            {
                if (value > 3)
                {
                    value = 3;
                }
                else if (value < 0)
                {
                    value = 0;
                }
                mAngleRounding = value;
            }
        }

        public string PieceID { get; set; }

        public double[] CommentLines { get; set; }

        private int mUserAttributeColumn;
        /// <summary>
        /// Only 0 to 49 are kept; anything else, including 50, becomes -1, which is the off marker,
        /// so UACOL 12 stays 12 and UACOL 50 becomes -1.
        /// </summary>
        public int UserAttributeColumn
        {
            get { return mUserAttributeColumn; }
            set
            {   if (value < TURNEDOFFUSERCOLUMNATTRIBUTE || value >= MAXIMUMNUBEROFUSERATTRUBUTES)
                {
                    value = TURNEDOFFUSERCOLUMNATTRIBUTE;
                }
                mUserAttributeColumn = value;
            }
        }

        public string TextinUserAttributeForColumn { get; set; }

        public bool Comments { get; set; }

        private double mSquareSlotRoundingDiameter;

        /// <summary>
        /// Negative values are stored as 0.0; zero is also the default.
        /// </summary>
        public double SquareSlotRoundingDiameter
        {
            get { return mSquareSlotRoundingDiameter; }
            set
            {
                if (value < 0.0)
                {
                    value = 0.0;
                }
                mSquareSlotRoundingDiameter = value;
            }
        }

        public Transformations ShapeTransformations { get; set; }

        public bool DoCounterSinking { get; set; }

        public bool DoCountersinkingFarSideOfWeb { get; set; }

        public bool DoSquareHoles { get; set; }

        public bool DoThreadedHoles { get; set; }

        /// <summary>
        /// Both threaded-hole codes default to a space character when their keyword gives nothing
        /// usable.
        /// </summary>
        public char RightThreadedHoleCode { get; set; }

        public char LeftThreadedHoleCode { get; set; }

        public bool OutputMetric { get; set; }

        /// <summary>
        /// Defaults to 10000.0 when Read finds no MAXDRILLSIZE value.
        /// </summary>
        public double MaximumDiameterForDrill { get; set; }

        private double mDrillPopMarkSize;

        /// <summary>
        /// Taken from POPMARKDRILLSIZE with no range check; the default is 8.0.
        /// </summary>
        public double DrillPopMarkSize
        {
            get { return mDrillPopMarkSize; }
            set { mDrillPopMarkSize = value; }
        }

        public SlotOptionsRound RoundSlotOptions { get; set; }

        public SlotOptionsSquare SquareSlotOptions { get; set; }

        public double MinimumAngleForNotches { get; set; }

        public double MaximumAngleForNotches { get; set; }

        public double MaximumFilletRadius { get; set; }

        public NotchVersion DstvNotchVersion { get; set; }

        public DimensionReferenceSetting DimensionReferencing { get; set; }

        public Direction RadiusDirection { get; set; }

        public bool ArcReverse { get; set; }

        public YORIENTATION TopBottom { get; set; }

        public bool AKOutput { get; set; }

        public bool AkAll { get; set; }

        public bool UseFlats { get; set; }

        public LengthSettings.LengthOutput LengthOption { get; set; }

        /// <summary>
        /// Starts empty, and each valid DRILLPOPMARK entry appends one item; nothing checks for
        /// duplicates, so a repeated line adds a second identical item.
        /// </summary>
        public List<DrillPopMark> DrillInsteadOfPopMark { get; set; }

        /// <summary>
        /// Sets how many empty information lines the constructor creates, which bounds the index
        /// that INFO entries may use.
        /// </summary>
        private const int NUMBEROFCOMMENTLINES = 4;
        /// <summary>
        /// -1 turns the user attribute column off; 50 is the exclusive upper bound that the
        /// UserAttributeColumn setter checks against.
        /// </summary>
        private const int TURNEDOFFUSERCOLUMNATTRIBUTE = -1;
        private const int MAXIMUMNUBEROFUSERATTRUBUTES = 50;
        private const string DEFAULTORDER = "%MODEL";
        private const string DEFAULTDRAWINGID = "%MARK";
        private const string DEFAULTPHASEID = "1";
        private const string DEFAULTPIECEID = "1";
        private const bool DEFAULTPOPMARKSSETTING = true;
        private const bool DEFAULTSQUAREHOLES = false;
        private const bool DEFAULTCOUNTERSUNKHOLES = false;
        private const bool DEFAULTCOUNTERSUNKHOLESFARSIDE = false;
        private const bool DEFAULTTHREADEDHOLES = false;
        private const char DEFAULTTHREADEDHOLECODE = ' ';
        private const char DEFAULTLEFTTHREADEDHOLECODE = ' ';
        private const SlotOptionsSquare DEFAULTSQUARESLOT = SlotOptionsSquare.Slot;
        private const SlotOptionsRound DEFAULTROUNDEDSLOT = SlotOptionsRound.TwoHoles;
        private const double DEFAULTSQUARESLOTDIAMETER = 0.0;
        private const DimensionReferenceSetting DEFAULTUBFLANGEREFERENCING = DimensionReferenceSetting.EDGE;
        private const double DEFAULTMAXIMUMDRILLSIZE = 10000.0;
        private const double DEFAULTPOPMARKDRILLSIZE = 8.0;
        private const string DEFAULTFILENAMEEXTENSION = "nc1";
        private const int DEFAULTANGLEROUNDING = 3;
        private const bool DEFAULTDSTVCATALOG = false;
        private const Feed DEFAULTFEEDDIRECTION = Feed.Right;
        private const bool DEFAULTCOMMENTS = true;
        private const bool DEFAULTUNITS = true;
        private const LengthSettings.LengthOutput DEFAULTLENGTHOUTPUT = LengthSettings.LengthOutput.DateTimeWithNo30;
        private const double DEFAULTSTAMPHEIGHT = 8.0;
        /// <summary>
        /// Floor that the StampHeight setter enforces, including on values read from the file.
        /// </summary>
        private const double MINIMUMSTAMPHEIGHT = 4.0;
        private const double DEFAULTSTAMPXPOSITION = 500;
        private const double DEFAULTSTAMPYPOSITION = 30;
        private const string DEFAULTSTAMPTEXT = "%MODEL %MARK";
        private const double DEFAULTSTAMPANGLE = 0.0;
        private const bool DEFAULTCAMSTAMP = false;
        private const bool DEFAULTDOSTAMPING = true;
        private const bool DEFAULTDOFLATSTAMPING = true;
        private const double DEFAULTFLATSTAMPXPOSITION = 50;
        private const double DEFAULTFLATSTAMPYPOSITION = 30;
        private const double DEFAULTMINIMUMANGLE = 90.0;
        private const double DEFAULTMAXIMUMANGLE = 90.0;
        private const double DEFAULTMAXIMUMFILLETRADIUS = 50.0;
        private const NotchVersion DEFAULTNOTCHVERSION = NotchVersion.Standard1998;
        private const Direction DEFAULTRADDIRECTION = Direction.POSITIVE;
        private const bool DEFAULTARCREVERSE = false;
        private const YORIENTATION DEFAULTYORIENTATION = YORIENTATION.TOP;
        private const bool DEFAULTAKALL = true;
        private const bool DEFAULTAKOUTPUT = true;
        private const bool DEFAULTUSEFLATS = true;
        private const bool DEFAULTDOSCRIBING = false;
        private const string DEFAULTSCRIBEPARFILENAME = "Scribe.par";
        /// <summary>
        /// Equals the off marker, so the user attribute column stays off unless UACOL gives a value
        /// from 0 to 49.
        /// </summary>
        private const int DEFAULTUSERATTRIBUTECOLUMN = TURNEDOFFUSERCOLUMNATTRIBUTE;
        private const string DEFAULTUSERATTRIBUTETEXT = "COLUMN";

        /// <summary>
        /// Only the IDs, stamp text, drill, fillet and angle limits, angle rounding, the lists and
        /// the reference tables get defaults here; the other booleans, numbers and enums keep their
        /// C# zero values until Read runs. For example, FeedDirection is Feed.Left before Read,
        /// although DEFAULTFEEDDIRECTION is Right.
        /// </summary>
        public ParDstv()
        {
            OrderID = DEFAULTORDER;
            DrawingID = DEFAULTDRAWINGID;
            PhaseID = DEFAULTPHASEID;
            PieceID = DEFAULTPIECEID;
            StampText = DEFAULTSTAMPTEXT;
            DrillInsteadOfPopMark = new List<DrillPopMark>();
            ShapeTransformations = new Transformations();
            MaximumDiameterForDrill = DEFAULTMAXIMUMDRILLSIZE;
            MaximumFilletRadius = DEFAULTMAXIMUMFILLETRADIUS;
            MinimumAngleForNotches = DEFAULTMINIMUMANGLE;
            MaximumAngleForNotches = DEFAULTMAXIMUMANGLE;
            // Goes through the clamping setter; 3 is already in range, so it is stored unchanged.
            AngleRounding = DEFAULTANGLEROUNDING;
            InformationList = new List<string>();
            // The arguments are web reference first, then flange reference, the same order
            // ProcessDimensionalReferenceRecord uses.
            ColumnHoleReference = new DimesionalReferenceRecord(DimensionReference.LEFTEDGE, DimensionReference.LEFTEDGE);
            // Creates the fixed number of information slots that ProcessInfoLines later fills by
            // index.
            for (int infoLineIndex = 0; infoLineIndex < NUMBEROFCOMMENTLINES; infoLineIndex++)
            {
                InformationList.Add(string.Empty);
            }

            // Runs last; calling it again would discard any HOLEREFERENCE overrides that were
            // already applied.
            SetupDefaultDimensionReferences();

        }

        /// <summary>
        /// Builds ten entries in each table, each with its own new record, so changing one shape's
        /// record in place does not affect any other shape.
        /// </summary>
        private void SetupDefaultDimensionReferences()
        {
            // Hole defaults are mostly LEFTWEBFACE. H_Side uses LEFTFLANGEFACE for its flange;
            // H_RightSide and O_RightBottom use LEFTEDGE for the web, and H_Rt_FlangeSide uses
            // LEFTEDGE for both.
            mHoleDimensionReferences = new Dictionary<DstvUtility.Shape, DimesionalReferenceRecord>
            {
                {DstvUtility.Shape.H_Side,  new DimesionalReferenceRecord{WebReference = DimensionReference.LEFTWEBFACE,   FlangeReference = DimensionReference.LEFTFLANGEFACE}},
                {DstvUtility.Shape.H_WebSide,  new DimesionalReferenceRecord{WebReference = DimensionReference.LEFTWEBFACE,   FlangeReference = DimensionReference.LEFTWEBFACE}},
                {DstvUtility.Shape.H_RightSide,  new DimesionalReferenceRecord{WebReference = DimensionReference.LEFTEDGE,   FlangeReference = DimensionReference.LEFTWEBFACE}},
                {DstvUtility.Shape.H_Rt_FlangeSide,  new DimesionalReferenceRecord{WebReference = DimensionReference.LEFTEDGE,   FlangeReference = DimensionReference.LEFTEDGE}},
                {DstvUtility.Shape.O_WebTop,  new DimesionalReferenceRecord{WebReference = DimensionReference.LEFTWEBFACE,  FlangeReference = DimensionReference.LEFTWEBFACE}},
                {DstvUtility.Shape.O_Rt_FlangeTop,  new DimesionalReferenceRecord{WebReference = DimensionReference.LEFTWEBFACE,  FlangeReference = DimensionReference.LEFTWEBFACE}},
                {DstvUtility.Shape.O_WebBottom,  new DimesionalReferenceRecord{WebReference = DimensionReference.LEFTWEBFACE,  FlangeReference = DimensionReference.LEFTWEBFACE}},
                {DstvUtility.Shape.O_RightBottom,  new DimesionalReferenceRecord{WebReference = DimensionReference.LEFTEDGE,  FlangeReference = DimensionReference.LEFTWEBFACE}},
                {DstvUtility.Shape.V_Lft_flanceSide,  new DimesionalReferenceRecord{WebReference = DimensionReference.LEFTWEBFACE,  FlangeReference = DimensionReference.LEFTWEBFACE}},
                {DstvUtility.Shape.V_WebSide,  new DimesionalReferenceRecord{WebReference = DimensionReference.LEFTWEBFACE,  FlangeReference = DimensionReference.LEFTWEBFACE}},
            };
            // Contour defaults are mostly LEFTFLANGEFACE. H_Side uses LEFTEDGE for its flange,
            // while O_Rt_FlangeTop and O_WebBottom use LEFTEDGE for both.
            mContourDimensionReferences = new Dictionary<DstvUtility.Shape, DimesionalReferenceRecord>
            {
                {DstvUtility.Shape.H_Side,  new DimesionalReferenceRecord{WebReference = DimensionReference.LEFTFLANGEFACE,   FlangeReference = DimensionReference.LEFTEDGE}},
                {DstvUtility.Shape.H_WebSide,  new DimesionalReferenceRecord{WebReference = DimensionReference.LEFTFLANGEFACE,   FlangeReference = DimensionReference.LEFTFLANGEFACE}},
                {DstvUtility.Shape.H_RightSide,  new DimesionalReferenceRecord{WebReference = DimensionReference.LEFTFLANGEFACE,   FlangeReference = DimensionReference.LEFTFLANGEFACE}},
                {DstvUtility.Shape.H_Rt_FlangeSide,  new DimesionalReferenceRecord{WebReference = DimensionReference.LEFTFLANGEFACE,   FlangeReference = DimensionReference.LEFTFLANGEFACE}},
                {DstvUtility.Shape.O_WebTop,  new DimesionalReferenceRecord{WebReference = DimensionReference.LEFTFLANGEFACE,  FlangeReference = DimensionReference.LEFTFLANGEFACE}},
                {DstvUtility.Shape.O_Rt_FlangeTop,  new DimesionalReferenceRecord{WebReference = DimensionReference.LEFTEDGE,  FlangeReference = DimensionReference.LEFTEDGE}},
                {DstvUtility.Shape.O_WebBottom,  new DimesionalReferenceRecord{WebReference = DimensionReference.LEFTEDGE,  FlangeReference = DimensionReference.LEFTEDGE}},
                {DstvUtility.Shape.O_RightBottom,  new DimesionalReferenceRecord{WebReference = DimensionReference.LEFTFLANGEFACE,  FlangeReference = DimensionReference.LEFTFLANGEFACE}},
                {DstvUtility.Shape.V_Lft_flanceSide,  new DimesionalReferenceRecord{WebReference = DimensionReference.LEFTFLANGEFACE,  FlangeReference = DimensionReference.LEFTFLANGEFACE}},
                {DstvUtility.Shape.V_WebSide,  new DimesionalReferenceRecord{WebReference = DimensionReference.LEFTFLANGEFACE,  FlangeReference = DimensionReference.LEFTFLANGEFACE}},
            };
        }

        /// <summary>
        /// Returns true only when the file loads and every keyword is processed without an
        /// exception. If Load fails, nothing is changed and the result is false. If an exception is
        /// thrown, the message goes to the console and the result is false, but settings assigned
        /// before the exception keep their new values.
        /// </summary>
        public bool Read(string parFileName)
        {
            string valueString;
            bool returnValue = true;
            try
            {
                ParData parFile = new ParData(parFileName);
                parFile.ParameterSeparator = ' ';
                if (parFile.Load())
                {
                    DoPopMarking = parFile.ProcessOnOff("POPMARK", DEFAULTPOPMARKSSETTING);
                    DoCounterSinking = parFile.ProcessOnOff("CSINK", DEFAULTCOUNTERSUNKHOLES);
                    DoCountersinkingFarSideOfWeb = parFile.ProcessOnOff("CSINKFAR", DEFAULTCOUNTERSUNKHOLESFARSIDE);
                    DoSquareHoles = parFile.ProcessOnOff("SQUARE", DEFAULTSQUAREHOLES);
                    // The value is matched against SlotOptionsRound member names; for example
                    // "FourSmallHoles" selects that member, while a missing or unknown name gives
                    // TwoHoles. The same pattern repeats for every enum keyword below.
                    valueString = parFile.GetParameterValue("SLOT");
                    if (Utility.EnumTryParse<SlotOptionsRound>(valueString, out SlotOptionsRound roundSlotOption))
                    {
                        RoundSlotOptions = roundSlotOption;
                    }
                    else
                    {
                        RoundSlotOptions = DEFAULTROUNDEDSLOT;
                    }
                    valueString = parFile.GetParameterValue("SQUARESLOT");
                    if (Utility.EnumTryParse<SlotOptionsSquare>(valueString, out SlotOptionsSquare squareSlotOption))
                    {
                        SquareSlotOptions = squareSlotOption;
                    }
                    else
                    {
                        SquareSlotOptions = DEFAULTSQUARESLOT;
                    }
                    // Goes through the SquareSlotRoundingDiameter setter, so a negative value from
                    // the file is stored as 0.0.
                    SquareSlotRoundingDiameter = parFile.ProcessDouble("SQSLOTDIAM", DEFAULTSQUARESLOTDIAMETER);
                    DoThreadedHoles = parFile.ProcessOnOff("THREADEDHOLES", DEFAULTTHREADEDHOLES);
                    DrillPopMarkSize = parFile.ProcessDouble("POPMARKDRILLSIZE", DEFAULTPOPMARKDRILLSIZE);
                    valueString = parFile.GetParameterValue("UBFLANGE");
                    if (Utility.EnumTryParse<DimensionReferenceSetting>(valueString, out DimensionReferenceSetting dimensionReferenceSetting))
                    {
                        DimensionReferencing = dimensionReferenceSetting;
                    }
                    else
                    {
                        DimensionReferencing = DEFAULTUBFLANGEREFERENCING;
                    }
                    MaximumDiameterForDrill = parFile.ProcessDouble("MAXDRILLSIZE", DEFAULTMAXIMUMDRILLSIZE);
                    // There are three outcomes: empty gives "nc1", an invalid file-name character
                    // gives "nc1", and anything else is used as given.
                    valueString = parFile.GetParameterValue("FILENAME");
                    if (string.IsNullOrEmpty(valueString))
                    {
                        FileNameExtension = DEFAULTFILENAMEEXTENSION;
                    }
                    else if (valueString.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
                    {
                        FileNameExtension = DEFAULTFILENAMEEXTENSION;
                    }
                    else
                    {
                        FileNameExtension = valueString;
                    }
                    Comments = parFile.ProcessOnOff("COMMENTS", DEFAULTCOMMENTS);
                    valueString = parFile.GetParameterValue("ORDERID");
                    // A missing or empty ID falls back to its default text; any other text,
                    // including whitespace, is kept as it is.
                    OrderID = string.IsNullOrEmpty(valueString) ? DEFAULTORDER : valueString;
                    valueString = parFile.GetParameterValue("DRAWINGID");
                    DrawingID = string.IsNullOrEmpty(valueString) ? DEFAULTDRAWINGID : valueString;
                    valueString = parFile.GetParameterValue("PHASEID");
                    PhaseID = string.IsNullOrEmpty(valueString) ? DEFAULTPHASEID : valueString;
                    valueString = parFile.GetParameterValue("PIECEID");
                    PieceID = string.IsNullOrEmpty(valueString) ? DEFAULTPIECEID : valueString;

                    DSTVCatalogFile = parFile.ProcessOnOff("DSTVCAT", DEFAULTDSTVCATALOG);
                    // When ANGRND is missing or not an integer, nothing is assigned, so the
                    // earlier value stays (3 after construction). A parsed value still goes
                    // through the clamp, so "7" becomes 3.
                    valueString = parFile.GetParameterValue("ANGRND");
                    if ((!string.IsNullOrEmpty(valueString)) && int.TryParse(valueString, out int angleRounding))
                    {
                        AngleRounding = angleRounding;
                    }
                    valueString = parFile.GetParameterValue("FEED");
                    if (Utility.EnumTryParse<Feed>(valueString, out Feed feedDirection))
                    {
                        FeedDirection = feedDirection;
                    }
                    else
                    {
                        FeedDirection = DEFAULTFEEDDIRECTION;
                    }

                    valueString = parFile.GetParameterValue("LENGTH");
                    if (Utility.EnumTryParse<LengthSettings.LengthOutput>(valueString, out LengthSettings.LengthOutput lengthOption))
                    {
                        LengthOption = lengthOption;
                    }
                    else
                    {
                        LengthOption = DEFAULTLENGTHOUTPUT;
                    }
                    // Only "IMPERIAL", in any letter case, switches to imperial output; any other
                    // text, such as "inch", leaves the output metric.
                    valueString = parFile.GetParameterValue("UNITS");
                    if (valueString.ToUpper() == "IMPERIAL")
                    {
                        OutputMetric = false;
                    }
                    else
                    {
                        OutputMetric = DEFAULTUNITS;
                    }
                    AKOutput = parFile.ProcessOnOff("AKOUTPUT", DEFAULTAKOUTPUT);
                    DoStamp = parFile.ProcessOnOff("STAMP", DEFAULTDOSTAMPING);
                    valueString = parFile.GetParameterValue("STMPTEXT");
                    StampText = string.IsNullOrEmpty(valueString) ? DEFAULTSTAMPTEXT : valueString;
                    StampXPosition = parFile.ProcessDouble("STMPOSX", DEFAULTSTAMPXPOSITION);
                    StampYPosition = parFile.ProcessDouble("STMPOSY", DEFAULTSTAMPYPOSITION);
                    // Passes through the StampHeight setter, so a value below 4.0 is raised to
                    // 4.0.
                    StampHeight = parFile.ProcessDouble("STMPHEIGHT", DEFAULTSTAMPHEIGHT);
                    StampAngle = parFile.ProcessDouble("STMPANG", DEFAULTSTAMPANGLE);
                    CamStamp = parFile.ProcessOnOff("CAMSTAMP", DEFAULTCAMSTAMP);
                    DoFlatStamp = parFile.ProcessOnOff("FLTSTAMP", DEFAULTDOFLATSTAMPING);
                    FlatStampXPosition = parFile.ProcessDouble("FLTSTX", DEFAULTFLATSTAMPXPOSITION);
                    FlatStampYPosition = parFile.ProcessDouble("FLTSTY", DEFAULTFLATSTAMPYPOSITION);
                    UseFlats = parFile.ProcessOnOff("USEFLATS", DEFAULTUSEFLATS);
                    MinimumAngleForNotches = parFile.ProcessDouble("ANGMIN", DEFAULTMINIMUMANGLE);
                    MaximumAngleForNotches = parFile.ProcessDouble("ANGMAX", DEFAULTMAXIMUMANGLE);
                    MaximumFilletRadius = parFile.ProcessDouble("FILLET", DEFAULTMAXIMUMFILLETRADIUS);
                    valueString = parFile.GetParameterValue("NOTCH");
                    if (Utility.EnumTryParse<NotchVersion>(valueString, out NotchVersion notchVersion))
                    {
                        DstvNotchVersion = notchVersion;
                    }
                    else
                    {
                        DstvNotchVersion = DEFAULTNOTCHVERSION;
                    }
                    valueString = parFile.GetParameterValue("RADDIR");
                    if (Utility.EnumTryParse<Direction>(valueString, out Direction direction))
                    {
                        RadiusDirection = direction;
                    }
                    else
                    {
                        RadiusDirection = DEFAULTRADDIRECTION;
                    }
                    ArcReverse = parFile.ProcessOnOff("ARCREVERSE", DEFAULTARCREVERSE);
                    valueString = parFile.GetParameterValue("TOPBOT");
                    if (Utility.EnumTryParse<YORIENTATION>(valueString, out YORIENTATION yorientation))
                    {
                        TopBottom = yorientation;
                    }
                    else
                    {
                        TopBottom = DEFAULTYORIENTATION;
                    }
                    AKOutput = parFile.ProcessOnOff("AKOUTPUT", DEFAULTAKOUTPUT);
                    AkAll = parFile.ProcessOnOff("AKALL", DEFAULTAKALL);
                    DoScribing = parFile.ProcessOnOff("SCRIBE", DEFAULTDOSCRIBING);
                    // Only invalid file-name characters cause the "Scribe.par" fallback; any other
                    // value, including an empty one, is stored as given.
                    valueString = parFile.GetParameterValue("SPARFILE");
                    if (valueString.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
                    {
                        ScribingParFileName = DEFAULTSCRIBEPARFILENAME;
                    }
                    else
                    {
                        ScribingParFileName = valueString;
                    }
                    // Passes through the UserAttributeColumn setter, so a column outside 0 to 49
                    // turns the feature off (-1).
                    UserAttributeColumn = parFile.ProcessInt("UACOL", DEFAULTUSERATTRIBUTECOLUMN);
                    RightThreadedHoleCode = parFile.ProcessChar("RIGHTTHREADEDHOLECODE", DEFAULTTHREADEDHOLECODE);
                    LeftThreadedHoleCode = parFile.ProcessChar("LEFTTHREADEDHOLECODE", DEFAULTLEFTTHREADEDHOLECODE);

                    // A missing or empty UACOLTEXT gives "COLUMN".
                    valueString = parFile.GetParameterValue("UACOLTEXT");
                    if (string.IsNullOrEmpty(valueString))
                    {
                        TextinUserAttributeForColumn = DEFAULTUSERATTRIBUTETEXT;
                    }
                    else
                    {
                        TextinUserAttributeForColumn = valueString;
                    }
         
                    // Each ROTATEPART entry is handled on its own, so the last entry for a given
                    // shape and axis wins.
                    List<string> transformationStringList = new List<string>();
                    if (parFile.GetParameterValueArray("ROTATEPART", ref transformationStringList))
                    {
                        foreach (var transformationString in transformationStringList)
                        {
                            ProcessRotationString(transformationString, ShapeTransformations);
                        }
                    }
                    // Each FIXEDSTAMP entry may set the fixed stamp face for one shape; later
                    // entries for the same shape overwrite earlier ones.
                    List<string> stampRotationStringList = new List<string>();
                    if (parFile.GetParameterValueArray("FIXEDSTAMP", ref stampRotationStringList))
                    {
                        foreach (var stampRotationString in stampRotationStringList)
                        {
                            ProcessFixedStampString(stampRotationString, ShapeTransformations);
                        }
                    }
                    // Each valid DRILLPOPMARK entry adds one item to DrillInsteadOfPopMark, on top
                    // of the items already in the list.
                    List<string> drillInsteadOfPopMarkStringList = new List<string>();
                    if (parFile.GetParameterValueArray("DRILLPOPMARK", ref drillInsteadOfPopMarkStringList))
                    {
                        foreach (var drillInsteadOfPopMarkString in drillInsteadOfPopMarkStringList)
                        {
                            ProcessDrillPopMarkString(drillInsteadOfPopMarkString);
                        }
                    }
                    // Each INFO entry has the form "index text", for example "2 HEAT", which sets
                    // InformationList[2] to "HEAT".
                    List<string> infoLineStringList = new List<string>();
                    if (parFile.GetParameterValueArray("INFO", ref infoLineStringList))
                    {
                        foreach (var infoLineString in infoLineStringList)
                        {
                            ProcessInfoLines(infoLineString, InformationList);
                        }
                    }
                    // Edits the existing ColumnHoleReference in place; a value without exactly two
                    // valid names leaves the current references unchanged.
                    valueString = parFile.GetParameterValue("COLUMNHOLEREF");
                    ProcessDimensionalReference(valueString, ColumnHoleReference);
                    // Each HOLEREFERENCE entry has the form "shape web flange", and it replaces or
                    // adds that shape's record in the hole table.
                    List<string> holeReferenceStringList = new List<string>();
                    if (parFile.GetParameterValueArray("HOLEREFERENCE", ref holeReferenceStringList))
                    {
                        foreach (var holeReferenceString in holeReferenceStringList)
                        {
                            ProcessDimensionalReferenceRecord(holeReferenceString, mHoleDimensionReferences);
                        }
                    }
                }
                else
                {
                    returnValue = false;
                }
            }
            catch (Exception ex)
            {
                // Catching here keeps any parsing exception inside Read, which reports it only
                // through the false return value and this console line.
                Console.WriteLine("Error occured with message  \n" + ex.Message);
                returnValue = false;
            }
            return returnValue;
        }

        /// <summary>
        /// The member names are the text Read accepts for SLOT.
        /// </summary>
        public enum SlotOptionsRound
        {
            Slot,
            SingleHole,
            InternalContour,
            FourSmallHoles,
            TwoHoles,
            Ignore,
        }

        /// <summary>
        /// The member names are the text Read accepts for SQUARESLOT.
        /// </summary>
        public enum SlotOptionsSquare
        {
            Slot,
            InternalContour,
            RoundedCorners,
            Ignore,
        }

        /// <summary>
        /// The member names are the text Read accepts for FEED.
        /// </summary>
        public enum Feed
        {
            Left,
            Right
        }

        /// <summary>
        /// The member names are the text Read accepts for UBFLANGE.
        /// </summary>
        public enum DimensionReferenceSetting
        {
            EDGE,
            SYMMETRIC,
        }

        /// <summary>
        /// The member names are the text Read accepts for NOTCH.
        /// </summary>
        public enum NotchVersion
        {
            Standard1990,
            Standard1998,
        }

        /// <summary>
        /// The member names are the text Read accepts for RADDIR.
        /// </summary>
        public enum Direction
        {
            POSITIVE,
            NEGATIVE,
        }


        /// <summary>
        /// The member names are the text Read accepts for TOPBOT.
        /// </summary>
        public enum YORIENTATION
        {
            TOP,
            BOTTOM,
        }
        /// <summary>
        /// Needs exactly two space-separated DimensionReference names, and both must parse before
        /// either field changes, so a half-valid line leaves the record as it was. For example,
        /// "LEFTEDGE LEFTWEBFACE" sets web to LEFTEDGE and flange to LEFTWEBFACE on the caller's
        /// object.
        /// </summary>
        public void ProcessDimensionalReference(string parameterString, DimesionalReferenceRecord referenceRecord)
        {
            char[] seperator = { ' ' };
            string[] stringFields = parameterString.Split(seperator, StringSplitOptions.RemoveEmptyEntries);
            if (stringFields.Length == 2 && Utility.EnumTryParse<DimensionReference>(stringFields[0], out DimensionReference webReference) && Utility.EnumTryParse<DimensionReference>(stringFields[1], out DimensionReference flangeReference))
            {
                referenceRecord.WebReference = webReference;
                referenceRecord.FlangeReference = flangeReference;
            }
        }

        /// <summary>
        /// Needs exactly three fields: shape, web reference and flange reference, and all three
        /// must parse. Each valid line stores a new record instead of changing the existing one, so
        /// the default records are not shared with overrides, and a later line for the same shape
        /// replaces an earlier one.
        /// </summary>
        public void ProcessDimensionalReferenceRecord(string parameterString, Dictionary<DstvUtility.Shape, DimesionalReferenceRecord> holeReferences)
        {
            char[] seperator = { ' ' };
            string[] stringFields = parameterString.Split(seperator, StringSplitOptions.RemoveEmptyEntries);
            if (stringFields.Length == 3 && Utility.EnumTryParse<DstvUtility.Shape>(stringFields[0], out DstvUtility.Shape shape) && Utility.EnumTryParse<DimensionReference>(stringFields[1], out DimensionReference webReference) && Utility.EnumTryParse<DimensionReference>(stringFields[2], out DimensionReference flangeReference))
            {
                var dimensionRecord = new DimesionalReferenceRecord(webReference, flangeReference);
                if (holeReferences.ContainsKey(shape))
                {
                    holeReferences[shape] = dimensionRecord;
                }
                else
                {
                    holeReferences.Add(shape, dimensionRecord);
                }
            }
        }

        /// <summary>
        /// Accepts exactly two fields, so text containing a space splits into more fields and the
        /// entry is ignored. The index must lie from 0 to Count minus 1; with the four seeded
        /// slots, "4 X" and "-1 X" are both dropped.
        /// </summary>
        private void ProcessInfoLines(string parameterString, List<string> informationList)
        {
            char[] space = { ' ' };
            string[] subString = parameterString.Split(space, StringSplitOptions.RemoveEmptyEntries);
            if (subString.Length == 2)
            {
                int validInfoLineIndex = 0;
                if (int.TryParse(subString[0], out int infoLineIndex))
                {
                    if ((infoLineIndex >= validInfoLineIndex) && (infoLineIndex < informationList.Count))
                    {
                        informationList[infoLineIndex] = subString[1];
                    }
                }
            }
        }

        /// <summary>
        /// The first field is a profile code that ConvertProfileCode turns into a shape, and only
        /// the five listed shapes accept a rotation. A second field of "H" or "V", in any letter
        /// case, sets that shape in the horizontal or vertical map; any other letter is ignored.
        /// </summary>
        private static bool ProcessRotationString(string parameterString, Transformations pieceTransformations)
        {
            char[] space = { ' ' };
            bool returnValue = false;
            string[] subString = parameterString.Split(space, StringSplitOptions.RemoveEmptyEntries);
            if (subString.Length == 2)
            {
                if (DstvUtility.ConvertProfileCode(subString[0], out DstvUtility.Shape shape))
                {
                    switch (shape)
                    {
                        case DstvUtility.Shape.H_Side:
                        case DstvUtility.Shape.H_RightSide:
                        case DstvUtility.Shape.H_Rt_FlangeSide:
                        case DstvUtility.Shape.O_Rt_FlangeTop:
                        case DstvUtility.Shape.O_WebBottom:
                            {
                                if (subString[1].ToUpper() == "H")
                                {
                                    pieceTransformations.HorizontalTransformations[shape] = Transformations.Rotation.Horizontal;
                                }
                                else if (subString[1].ToUpper() == "V")
                                {
                                    pieceTransformations.VerticalTransformations[shape] = Transformations.Rotation.Vertical;
                                }
                            }
                            break;
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Accepts two fields: a profile code and a face word of which only the first letter
        /// counts, lowercased. Only "o" or "u" pass the filter, so "Over" gives Face.Top and
        /// "under" gives Face.Right, while "h" and "v" are rejected even though GetDstvFace knows
        /// them. Only the five listed shapes are stored.
        /// </summary>
        private static void ProcessFixedStampString(string parameterString, Transformations shapeTransformations)
        {
            char[] space = { ' ' };
            string[] subString = parameterString.Split(space, StringSplitOptions.RemoveEmptyEntries);
            if (subString.Length == 2)
            {
                if (DstvUtility.ConvertProfileCode(subString[0], out DstvUtility.Shape shape))
                {
                    switch (shape)
                    {
                        case DstvUtility.Shape.H_Side:
                        case DstvUtility.Shape.H_RightSide:
                        case DstvUtility.Shape.H_Rt_FlangeSide:
                        case DstvUtility.Shape.O_Rt_FlangeTop:
                        case DstvUtility.Shape.O_WebBottom:
                            {
                                Face rotatedFace = Face.NONE;
                                string code = subString[1].Substring(0, 1).ToLower();
                                if ((code.IndexOfAny("ou".ToCharArray()) != -1) && GetDstvFace(code, ref rotatedFace))
                                {
                                    shapeTransformations.FixedStampTransformations[shape] = rotatedFace;
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Maps the single lowercase letters u, v, o and h to Right, Left, Top and Bottom. Any
        /// other text gives NONE and false, and because the match is case-sensitive, callers
        /// lowercase the letter first.
        /// </summary>
        private static bool GetDstvFace(string code, ref Face dstvFace)
        {
            bool returnValue = true;
            switch (code)
            {
                case "u":
                    dstvFace = Face.Right;
                    break;
                case "v":
                    dstvFace = Face.Left;
                    break;
                case "o":
                    dstvFace = Face.Top;
                    break;
                case "h":
                    dstvFace = Face.Bottom;
                    break;
                default:
                    dstvFace = Face.NONE;
                    returnValue = false;
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Needs three fields: a profile code, then a before face and an after face, each read by
        /// its lowercased first letter. The two letters must differ and must both be web letters
        /// (v, h) or both be flange letters (o, u); a mixed pair such as v and o adds nothing.
        /// </summary>
        private void ProcessDrillPopMarkString(string parameterString)
        {
            char[] space = { ' ' };
            char[] webFaceCodes = { 'v', 'h' };
            char[] flangeFaceCodes = { 'o', 'u' };
            string[] subString = parameterString.Split(space, StringSplitOptions.RemoveEmptyEntries);
            if (subString.Length == 3)
            {
                if (DstvUtility.ConvertProfileCode(subString[0], out DstvUtility.Shape shape))
                {

                    string beforeFaceCode = subString[1].Substring(0, 1).ToLower();
                    string afterFaceCode = subString[2].Substring(0, 1).ToLower();
                    if (!beforeFaceCode.Equals(afterFaceCode))
                    {
                        // A web-face pair is stored only for the five web shapes listed below; for
                        // example, before "v" and after "h" on H_Side append an item with Left and
                        // then Bottom.
                        if ((beforeFaceCode.IndexOfAny(webFaceCodes) != -1) && (afterFaceCode.IndexOfAny(webFaceCodes) != -1))
                        {
                            switch (shape)
                            {
                                case DstvUtility.Shape.H_Side:
                                case DstvUtility.Shape.H_RightSide:
                                case DstvUtility.Shape.H_WebSide:
                                case DstvUtility.Shape.O_WebTop:
                                case DstvUtility.Shape.O_RightBottom:
                                    {
                                        Face beforeFace = Face.NONE;
                                        Face afterFace = Face.NONE;
                                        // The letters were already checked against the face sets,
                                        // so both lookups succeed here and the item is appended.
                                        if (GetDstvFace(beforeFaceCode, ref beforeFace) && GetDstvFace(afterFaceCode, ref afterFace))
                                        {
                                            DrillPopMark drillPopMark = new DrillPopMark(shape, beforeFace, afterFace);
                                            DrillInsteadOfPopMark.Add(drillPopMark);
                                        }
                                    }
                                    break;
                            }
                        }
                        else if ((beforeFaceCode.IndexOfAny(flangeFaceCodes) != -1) && (afterFaceCode.IndexOfAny(flangeFaceCodes) != -1))
                        {
                            if ((shape == DstvUtility.Shape.H_WebSide) || (shape == DstvUtility.Shape.V_Lft_flanceSide))
                            {
                                Face beforeFace = Face.NONE;
                                Face afterFace = Face.NONE;
                                if (GetDstvFace(beforeFaceCode, ref beforeFace) && GetDstvFace(afterFaceCode, ref afterFace))
                                {
                                    DrillPopMark drillPopMark = new DrillPopMark(shape, beforeFace, afterFace);
                                    DrillInsteadOfPopMark.Add(drillPopMark);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
