/*
 * Converts CAM part files into DSTV NC data for a list of marks. RunCmd or RunOptions run on a
 * background worker and gather into fields the model name, output and CAM paths, DSTV settings,
 * flats, catalog and countersink data. They then call ProcessMarks, which loads each mark's CAM
 * file into a Piece and passes it to ProcessPiece. ProcessPiece reorients the piece and fills a
 * DstvData in a fixed order: the header first, because later steps read its shape, flange width
 * and mitres, then holes, contours, bends, stamps, scribing and SL polylines, and finally writes
 * the file. Reference lookups read the mDstvParameters field while the other steps use the
 * settings passed in, and several steps change the piece's holes and profiles in place.
 */
namespace TALLENEX.CamDstv
{
    using TALLENEX.DSTV;
    using TALLENEX.Interfaces;
    using TALLENEX.StruCam;
    using TALLENEX.StruCam.Utility;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Globalization;
    using TALLENEX.StruCam.Security;
    using TALLENEX.StruCam.IO;
    using global::CamDstv;

    /// <summary>
    /// Registered as a plug-in under the key "CAMDSTV"; it implements both IPlugIn and ITextOutput.
    /// </summary>
    [Plugin("CAMDSTV")]
    public class CamDstvPostProcessor : IPlugIn, ITextOutput
    {
        // Constants
        protected readonly string CATALOGNAME; // Should never be changed so internal constant

        /// <summary>
        /// Relative paths built in the constructor with the platform separator and later appended
        /// to a model or installation folder. For example DEFAULTPARFILENAME becomes
        /// "\PAR\dstv.par" on Windows, so model JOB1 gives "JOB1\PAR\dstv.par".
        /// </summary>
        private readonly string DEFAULTPARFILENAME; //Name of dstv par file
        /// <summary>
        /// Relative path of the countersunk-hole geometry data, loaded into
        /// CounterSunkGeometryHandle by RunCmd and RunOptions.
        /// </summary>
        private readonly string COUNTERSUNKGEOMETRYFILE;

        /// <summary>
        /// Default CAM folder under the model, used by RunCmd when no CAM file location is given.
        /// </summary>
        private const string CAMFOLDERNAME = @"cam";

        private const int PROGRAMNUMBER = 64;
        /// <summary>
        /// General tolerance of 0.01, used for flat matching, the square-slot rounding test,
        /// head-versus-bolt diameter comparison, drill-size limits and the rat-hole radius and
        /// sweep checks.
        /// </summary>
        private const double TOLD2 = 0.01;
        /// <summary>
        /// Margin in degrees added to both ends of the configured notch angle range, so with both
        /// limits at exactly 90 a measured corner of 89.9 still passes (89.85 &lt; 89.9 &lt;
        /// 90.15).
        /// </summary>
        private const double NOTCH_ANGLETOLERANCE = 0.15;
        private const double NOTCH_FILLETRADIUSTOLERANCE = 0.001;

        /// <summary>
        /// Percentage reported once all marks are done; also the scale for the per-mark progress
        /// value.
        /// </summary>
        private const int COMPLETE = 100;

        /// <summary>
        /// Folder name LoadParData uses for the default dstv.par path when no full par file name is
        /// set.
        /// </summary>
        private const string PARDIRECTORY = @"Par";

        // Class variables
        private string mOutputDirectory;

        private StocksizeCatalog mDstvCatalog;
        /// <summary>
        /// Active DSTV settings. Most steps receive settings as a parameter, but
        /// GetHoleDimensionalReference and GetProfileDimensionalReference always read this field,
        /// so a caller passing other settings to ProcessPiece still gets references from here.
        /// LoadParData only fills it while it is null.
        /// </summary>
        private ParDstv mDstvParameters;
        /// <summary>
        /// Full par file path from the command options; when empty, RunCmd sets a model default and
        /// LoadParData falls back to the model's Par folder.
        /// </summary>
        private string mFullDstvParFile;
        /// <summary>
        /// Model parameters read in RunCmd, or in RunOptions when no par object is supplied; its
        /// DataSet selects the global "Par_" folder used when the local par file has to be copied
        /// in.
        /// </summary>
        private ModelPar mModelPar;
        /// <summary>
        /// Extra header lines; ProcessPiece writes each one with a "** " prefix.
        /// </summary>
        private List<string> mHeaderComments;

        // Properties
        public CounterSunkGeometry CounterSunkGeometryHandle
        {
            // Countersink geometry lookup, used by ProcessCounterSunkHole only when running as a
            // post processor; RunCmd and RunOptions replace it on each call.
            get;
            set;
        }

        public StandardFlats StandardFlatsHandle
        {
            // Standard flats table that ProcessPiece asks whether a plate must be rotated. The
            // constructor does not create it, so it must be set before a plate is processed with
            // UseFlats on.
            get;
            set;
        }

        // Properties
        public StocksizeCatalog StockSizeHandle
        {
            // Stock size catalog that ProcessHeaderData asks for the DSTV profile name when
            // DSTVCatalogFile is on; it must be set before such a piece is processed.
            get;
            set;
        }

        public string ContractName
        {
            get;
            set;
        }

        public string ModelName
        {
            // Model name used as the root for par, catalog and CAM paths and passed to every text
            // template; RunCmd and RunOptions stop when it is longer than 80 characters.
            get;
            set;
        }

        public string ContractPath
        {
            // Folder holding the CAM files; ProcessMarks joins it with a separator and the mark
            // name.
            get;
            set;
        }

        public List<MarkRecord> MarkRecordList
        {
            // Marks to convert. ProcessMarks throws when the list is empty, and the constructor
            // does not create it, so RunCmd, RunOptions or a caller must set it first.
            get;
            set;
        }

        public ParDstv DstvParameters
        {
            get
            {
                return mDstvParameters;
            }

            set
            {
                mDstvParameters = value;
            }
        }

        /// <summary>
        /// True from the constructor. When true, ProcessPiece adds a stamp and countersunk holes
        /// take their sizes from the geometry file. When false, no stamp is made and countersinks
        /// use the hole's own head diameter, depth and angle.
        /// </summary>
        public bool IsRunningAsPostProcessor
        {
            get;
            set;
        }

        public List<string> HeaderComments
        {
            get
            {
                return mHeaderComments;
            }

            set
            {
                mHeaderComments = value;
            }
        }

        /// <summary>
        /// Builds the separator-dependent relative paths and the default objects. MarkRecordList,
        /// StandardFlatsHandle and StockSizeHandle stay null until RunCmd, RunOptions or a caller
        /// sets them.
        /// </summary>
        public CamDstvPostProcessor()
        {
            // The catalog path is relative, for example "/catalog/dstv.cat" on Linux, and is
            // prefixed with the model or installation folder when it is loaded.
            CATALOGNAME = $@"{Path.DirectorySeparatorChar}catalog{Path.DirectorySeparatorChar}dstv.cat";
            DEFAULTPARFILENAME = $@"{Path.DirectorySeparatorChar}PAR{Path.DirectorySeparatorChar}dstv.par";
            COUNTERSUNKGEOMETRYFILE = $@"{Path.DirectorySeparatorChar}data{Path.DirectorySeparatorChar}countersunkholes.dat";
            mDstvCatalog = new StocksizeCatalog();
            mDstvParameters = new ParDstv();
            CounterSunkGeometryHandle = new CounterSunkGeometry();
            ModelName = string.Empty;
            IsRunningAsPostProcessor = true;
            mHeaderComments = new List<string>();
        }

        /// <summary>
        /// Runs the conversion over MarkRecordList, reporting progress through the worker, writing
        /// one DSTV file per valid mark and recording one error for each failing mark. Each mark
        /// has its own try block, so a failure never stops the others. Returns false only when
        /// cancellation is seen; in that case no summary is printed and progress never reaches 100.
        /// </summary>
        private bool ProcessMarks()
        {
            // Both checks run before any work, so a missing settings object or an empty list
            // throws instead of producing an empty summary.
            if (mDstvParameters == null)
            {
                throw new ArgumentNullException("dstvParameters", "Parameter cannot be null");
            }

            if (MarkRecordList.Count < 1)
            {
                throw new ArgumentException("There must be marks to process", "markList");
            }

            //Clear errors and warnings
            List<ErrorsStruct> errors = new List<ErrorsStruct>();
            // Nothing in this method adds a warning, so this list reaches DoSummary empty and only
            // errors are reported in detail.
            List<WarningsStruct> warnings = new List<WarningsStruct>();
            // One timestamp is taken for the whole run, so every mark's output folder from GetPath
            // shares it.
            string strDateTime = ProgramHelper.GetStrDateTime(System.DateTime.Now);
            int totalMarkCount = MarkRecordList.Count;
            int completedMarkCount = 0;
            foreach (MarkRecord currentMarkRecord in MarkRecordList)
            {
                // Progress is computed before the counter is incremented, using integer division.
                // With 3 marks the reports are 0, 33 and 66, and the final 100 is sent after the
                // loop.
                int progress = (completedMarkCount * COMPLETE) / totalMarkCount;
                ++completedMarkCount;
                Plugin.PostProcessorWorker.ReportProgress(progress, string.Empty);
                CamFileStruCad camfile = new CamFileStruCad();

                // CAM file path: contract path, a separator, the mark name and the CAM file
                // extension.
                string fullFilePath = ContractPath + Path.DirectorySeparatorChar + currentMarkRecord.MarkName + StruCamConstants.CAMFILEEXTENSION;
                string msg = DstvStrings.PROCESSINGMARK;
                Output.OutputMessage(string.Format(CultureInfo.CurrentCulture, msg, currentMarkRecord.MarkName), true);

                // A fresh Piece for each mark, because camfile.Process fills it and later steps
                // change it in place.
                Piece currentPiece = new Piece();

                try
                {
                    if (camfile.Load(fullFilePath))
                    {
                        // Cancellation is checked only after a CAM file has loaded, so a request
                        // is noticed at the next mark that loads; returning here skips the
                        // summary.
                        if (Plugin.PostProcessorWorker.CancellationPending)
                        {
                            return false;
                        }

                        // When Process returns false, no error entry is recorded and the mark is
                        // skipped without a message.
                        if (camfile.Process(currentPiece))
                        {
                            // The output folder is derived from the output directory, model name,
                            // run timestamp and the piece.
                            string path = ProgramHelper.GetPath(mOutputDirectory, ModelName, strDateTime, currentPiece);

                            // Shapes outside the IsValidShape list are reported and recorded as
                            // InvalidShape instead of being written.
                            if (IsValidShape(currentPiece.PieceSection.Shape))
                            {
                                // The file name is the piece mark plus the extension from the DSTV
                                // settings; mark B12 with extension "nc1" gives "B12.nc1".
                                string outputFileName = path + Path.DirectorySeparatorChar + currentPiece.Mark + "." + mDstvParameters.FileNameExtension;
                                ProcessPiece(currentPiece, outputFileName, mDstvParameters);
                            }
                            else
                            {
                                msg = ErrorStrings.InvalidShape;
                                Output.OutputMessage(string.Format(CultureInfo.CurrentCulture, msg, currentPiece.Section.Shape), true);
                                ErrorsStruct error = new ErrorsStruct();
                                error.Mark = currentMarkRecord.MarkName;
                                error.ErrorCode = ErrorHandler.ErrorCode.InvalidShape;
                                errors.Add(error);
                            }
                        }
                    }
                    else
                    {
                        // A CAM file that fails to load is recorded as CannotOpenCamFile, and the
                        // loop moves on to the next mark.
                        ErrorsStruct error = new ErrorsStruct();
                        error.Mark = currentMarkRecord.MarkName;
                        error.ErrorCode = ErrorHandler.ErrorCode.CannotOpenCamFile;
                        errors.Add(error);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception while processing a mark is printed and recorded as
                    // ErrorProcessingMark, so one bad file does not end the run.
                    Output.OutputMessage(ErrorStrings.ErrorProcessingMark + Environment.NewLine + ex.Message, true);
                    ErrorsStruct error = new ErrorsStruct();
                    error.Mark = currentMarkRecord.MarkName;
                    error.ErrorCode = ErrorHandler.ErrorCode.ErrorProcessingMark;
                    errors.Add(error);
                }
            }

            Output.OutputMessage(GeneralStrings.ProcessingComplete, true);
            // The summary and the final 100 percent report run only when the loop completes
            // without cancellation.
            DoSummary(errors, warnings);
            Plugin.PostProcessorWorker.ReportProgress(COMPLETE, string.Empty);

            return true;
        }

        /// <summary>
        /// Overwrites a fixed set of options on the given settings with standard values; options
        /// not listed here keep their current values. Set1990StandardDefaults and
        /// Set1998StandardDefaults call it and then choose the notch version.
        /// </summary>
        private static void SetDstvStandardDefaults(ParDstv dstvParameters)
        {
            dstvParameters.AkAll = false;
            dstvParameters.AKOutput = false;
            dstvParameters.Comments = true;
            dstvParameters.DoCounterSinking = true;
            dstvParameters.DoCountersinkingFarSideOfWeb = true;
            dstvParameters.DoFlatStamp = true;
            dstvParameters.DoPopMarking = true;
            dstvParameters.DoScribing = true;
            dstvParameters.DoSquareHoles = true;
            dstvParameters.DoStamp = true;
            dstvParameters.DoThreadedHoles = true;
            // With the largest double as the size, any pop mark that DrillInsteadOfPopMark turns
            // into a drill gets this diameter unless the settings change it later.
            dstvParameters.DrillPopMarkSize = Double.MaxValue;
            // Off means header profile names come straight from the piece's stock size instead of
            // from the catalog.
            dstvParameters.DSTVCatalogFile = false;
            dstvParameters.LengthOption = LengthSettings.LengthOutput.PieceLength;
            dstvParameters.RoundSlotOptions = ParDstv.SlotOptionsRound.Slot;
            dstvParameters.SquareSlotOptions = ParDstv.SlotOptionsSquare.Slot;
            // With CamStamp on, ProcessStamp takes the stamp X from a stamp-tool hole when one
            // exists, and PreparePiece may flip pieces whose fixed stamp face differs from the
            // default.
            dstvParameters.CamStamp = true;
            // Stamp placement and text size used by ProcessStamp. Plates use the FlatStamp
            // positions instead, and StampXPosition is not set here.
            dstvParameters.StampYPosition = 30;
            dstvParameters.StampHeight = 8;
            dstvParameters.StampAngle = 0;
            dstvParameters.FlatStampXPosition = 50;
            dstvParameters.FlatStampYPosition = 30;
        }

        /// <summary>
        /// Applies the shared defaults to mDstvParameters and selects Standard1990 notch output, in
        /// which the notch tests write only the notch point.
        /// </summary>
        public void Set1990StandardDefaults()
        {
            SetDstvStandardDefaults(mDstvParameters);
            mDstvParameters.DstvNotchVersion = ParDstv.NotchVersion.Standard1990;
        }

        /// <summary>
        /// Applies the same defaults with Standard1998 notch output, in which the notch tests write
        /// the corner point followed by the notch point.
        /// </summary>
        public void Set1998StandardDefaults()
        {
            SetDstvStandardDefaults(mDstvParameters);
            mDstvParameters.DstvNotchVersion = ParDstv.NotchVersion.Standard1998;
        }

        /// <summary>
        /// Resets mDstvParameters to the Standard1990 defaults, a change that stays in place for
        /// later pieces, then converts the piece. The second argument is passed on as the full
        /// output file name.
        /// </summary>
        public void ProcessPiece1990Standard(Piece currentPiece, string outputDirectory)
        {
            Set1990StandardDefaults();
            this.ProcessPiece(currentPiece, outputDirectory, mDstvParameters);
        }

        /// <summary>
        /// Same as ProcessPiece1990Standard, but with Standard1998 notch output.
        /// </summary>
        public void ProcessPiece1998Standard(Piece currentPiece, string outputDirectory)
        {
            Set1998StandardDefaults();
            this.ProcessPiece(currentPiece, outputDirectory, mDstvParameters);
        }

        /// <summary>
        /// Converts one loaded piece and writes it to fileName. Step order matters:
        /// ProcessHeaderData sets the header shape, flange width and mitres that the hole
        /// references, tee Y conversion and contour bevel check read. Rotation, flips and tee
        /// remapping change currentPiece itself, so converting the same Piece object again would
        /// apply them again.
        /// </summary>
        public void ProcessPiece(Piece currentPiece, string fileName, ParDstv dstvParameters)
        {
            // The shape text is saved before any rotation, and ConvertShapeToDstvShape below uses
            // this saved value.
            string strInternalShape = currentPiece.PieceSection.Shape;
            DstvUtility.Shape dstvShape;

            // For plates with UseFlats on, the flats table is searched for a pair matching length,
            // depth and web thickness within 0.01. Only a reversed match rotates the plate so that
            // it lines up with the stored flat.
            if (currentPiece.IsAPlate() && dstvParameters.UseFlats)
            {
                StandardFlats.FlatMatch eOrientation = StandardFlatsHandle.FindFirstFlatOfPair(currentPiece.Length, currentPiece.Section.Depth, currentPiece.Section.WebThickness, TOLD2);
                if (eOrientation != StandardFlats.FlatMatch.NoMatch && (eOrientation == StandardFlats.FlatMatch.MatchReversed))
                {
                    currentPiece.Rotate(false);
                }
            }

            DstvUtility.ConvertShapeToDstvShape(strInternalShape, out dstvShape);

            DstvData currentDstvData = new DstvData();
            // PreparePiece runs before anything is read from the piece, because it flips and
            // rotates the geometry for the target shape.
            PreparePiece(currentPiece, dstvShape, dstvParameters);

            // Header first: later steps read Header.Shape for dimension references,
            // Header.FlangeWidth for tee Y positions, and the four mitres for the bevel check in
            // ProcessContours.
            this.ProcessHeaderData(currentPiece, currentDstvData.Header, dstvParameters);
            this.ProcessHoles(currentPiece, dstvParameters, currentDstvData);
            this.ProcessContours(currentPiece, currentDstvData, dstvParameters);
            this.ProcessBends(currentPiece, currentDstvData, dstvParameters);
            // Stamps are added only when running as a post processor; a caller of ProcessPiece
            // with this flag off gets none.
            if (IsRunningAsPostProcessor)
            {
                this.ProcessStamp(currentPiece, currentDstvData, dstvParameters);
            }

            if (dstvParameters.DoScribing)
            {
                ProcessScribing(currentPiece, currentDstvData, dstvParameters);
            }

            // SL polylines are always copied; no option turns them off.
            ProcessSLBlocks(currentPiece, currentDstvData, dstvParameters);

            foreach (string header in mHeaderComments)
            {
                currentDstvData.HeaderComments.Add("** " + header);
            }

            // The executing assembly's version is passed to Write together with the unit, comment,
            // length and angle rounding options.
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            currentDstvData.Write(fileName, dstvParameters.OutputMetric, dstvParameters.Comments, dstvParameters.LengthOption, dstvParameters.AngleRounding, version);
        }

        /// <summary>
        /// Copies each SL polyline and its points one to one into DstvData.SlotLines, keeping face,
        /// coordinates, dimension reference and radius. The only translation is the power flag:
        /// true becomes Full and anything else Low.
        /// </summary>
        private void ProcessSLBlocks(Piece currentPiece, DstvData dstvData, ParDstv dstvParameters)
        {
            foreach (SLPolyLine polyline in currentPiece.SLPolyLines)
            {
                DstvSLPolyLine dstvPolyLine = new DstvSLPolyLine();
                dstvPolyLine.Face = polyline.Face;
                foreach (SLPoint slpoint in polyline.SLPoints)
                {
                    DstvSLPoint dstvSLPoint = new DstvSLPoint();
                    dstvSLPoint.Face = slpoint.Face;
                    dstvSLPoint.X = slpoint.Point.X;
                    dstvSLPoint.Y = slpoint.Point.Y;
                    dstvSLPoint.DimensionReference = slpoint.DimRef;
                    if (slpoint.FullPower == true)
                    {
                        dstvSLPoint.Power = DstvUtility.SLPowerCode.Full;
                    }
                    else
                    {
                        dstvSLPoint.Power = DstvUtility.SLPowerCode.Low;
                    }
                    dstvSLPoint.Radius = slpoint.Radius;

                    dstvPolyLine.CutPoint.Add(dstvSLPoint);
                }
                dstvData.SlotLines.Add(dstvPolyLine);
            }
        }

        /// <summary>
        /// Prints the run summary: a heading framed by blank lines, then a no-errors-or-warnings
        /// line when both lists are empty. When there are errors it prints a count, a header and
        /// one red line per error, with the mark and the error text separated by a tab. Warnings
        /// are never listed; they only suppress the no-errors line.
        /// </summary>
        private void DoSummary(List<ErrorsStruct> errors, List<WarningsStruct> warnings)
        {
            string strMsg = GeneralStrings.Summary;
            Output.OutputMessage(string.Empty, true);
            Output.OutputMessage(strMsg, true);
            Output.OutputMessage(string.Empty, true);
            if (errors.Count == 0 && warnings.Count == 0)
            {
                Output.OutputMessage(GeneralStrings.NoErrorsOrWarnings, true);
            }

            if (errors.Count > 0)
            {
                strMsg = GeneralStrings.NumberofErrorsFound;
                Output.OutputMessage(string.Format(CultureInfo.CurrentCulture, strMsg, errors.Count), true);
                strMsg = GeneralStrings.Header;
                Output.OutputMessage(strMsg, true);
                foreach (ErrorsStruct error in errors)
                {
                    String strErrorCode = ErrorHandler.ErrorString(error.ErrorCode);
                    Output.OutputMessage(error.Mark + "\t" + strErrorCode, Color.Red, true);
                }

                Output.OutputMessage(string.Empty, true);
            }
        }

        /// <summary>
        /// Accepts 13 shape codes, compared after upper-casing with the invariant culture, so "ub"
        /// and "UB" both pass. Any other code returns false, and ProcessMarks then records
        /// InvalidShape.
        /// </summary>
        private static bool IsValidShape(String strShape)
        {
            bool bReturn;
            string actualValue = strShape.ToUpper(CultureInfo.InvariantCulture);

            switch (actualValue)
            {
                case "ASB":
                case "RSA":
                case "UB":
                case "PFC":
                case "RSC":
                case "PLT":
                case "FLT":
                case "FLAT":
                case "ROD":
                case "CHS":
                case "SHS":
                case "RHS":
                case "TEE":
                    bReturn = true;
                    break;
                default:
                    bReturn = false;
                    break;
            }

            return bReturn;
        }

        /// <summary>
        /// A piece counts as a column when the configured user attribute index is in range and that
        /// attribute equals the configured column text, ignoring case. A negative index, or one
        /// past the end of the list, gives false instead of throwing; for example index 2 with only
        /// two attributes returns false.
        /// </summary>
        private static bool IsMarkAColumn(ParDstv parametersDstv, Piece currentPiece)
        {
            bool bColumn = false;

            if (parametersDstv.UserAttributeColumn >= 0 &&
                parametersDstv.UserAttributeColumn < currentPiece.UserAttributes.Count &&
                currentPiece.UserAttributes[parametersDstv.UserAttributeColumn].Equals(parametersDstv.TextinUserAttributeForColumn, StringComparison.OrdinalIgnoreCase))
            {
                bColumn = true;
            }

            return bColumn;
        }

        /// <summary>
        /// Reorients the piece before any output is built. Channels always get top view face "R"
        /// and a vertical flip. For shapes that allow transformations, the horizontal and vertical
        /// tables in the settings each trigger one operation when they contain the shape. With
        /// CamStamp on, a fixed stamp face that differs from the shape's default face adds a
        /// horizontal flip.
        /// </summary>
        private static void PreparePiece(Piece currentPiece, DstvUtility.Shape shape, ParDstv parametersDstv)
        {
            if (currentPiece.IsAChannel())
            {
                currentPiece.CurrentTopViewFace = "R";
                currentPiece.FlipV();
            }

            if (Transformations.IsAValidShapeForTransformation(shape))
            {
                if (parametersDstv.ShapeTransformations.HorizontalTransformations.ContainsKey(shape))
                {
                    currentPiece.FlipH();
                }

                if (parametersDstv.ShapeTransformations.VerticalTransformations.ContainsKey(shape))
                {
                    currentPiece.RotateV();
                }

                Face currentStampFace;
                Face defaultStampFace;
                if (parametersDstv.CamStamp)
                {
                    if (parametersDstv.ShapeTransformations.FixedStampTransformations.TryGetValue(shape, out currentStampFace))
                    {
                        // No extra flip is made when the shape has no default stamp face.
                        if (DstvUtility.GetDefaultStampFace(currentPiece.Section.Shape, out defaultStampFace))
                        {
                            if (defaultStampFace != currentStampFace)
                            {
                                currentPiece.FlipH();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds at most one stamp carrying the piece's template text. Non-plates need DoStamp,
        /// plates need DoFlatStamp, and both need a default stamp face for the section shape. With
        /// CamStamp on, a stamp-tool hole supplies X (and, for plates, the face); a plate with
        /// CamStamp on but no such hole gets no stamp and returns false. Otherwise the result says
        /// whether a default stamp face was found.
        /// </summary>
        private bool ProcessStamp(Piece currentPiece, DstvData currentDstvData, ParDstv dstvSettings)
        {
            bool bReturn = false;
            Face internalFace;
            bReturn = DstvUtility.GetDefaultStampFace(currentPiece.Section.Shape, out internalFace);
            DstvUtility.Shape internalShape;
            DstvUtility.ConvertProfileCode(currentPiece.Section.Shape, out internalShape);
            // Every stamp made here uses the X-origin, Y-origin reference.
            DimensionReference reference = DimensionReference.XOriginYOrigin;
            bool bMarkIsAPlate = currentPiece.IsAPlate();

            // The text is built once from the stamp template, model name and unit choice, and both
            // branches share it.
            String textString = currentPiece.GetTextFromTextTemplate(dstvSettings.StampText, ModelName, dstvSettings.OutputMetric);

            if (dstvSettings.DoStamp == true && bMarkIsAPlate == false)
            {
                if (bReturn == true)
                {
                    DstvStamp newStamp = new DstvStamp();
                    newStamp.Face = internalFace;
                    newStamp.Y = dstvSettings.StampYPosition;
                    newStamp.TextHeight = dstvSettings.StampHeight;
                    newStamp.TextAngle = dstvSettings.StampAngle;
                    newStamp.Text = textString;
                    newStamp.DimensionReference = reference;

                    if (dstvSettings.CamStamp == true)
                    {
                        bool camStampFound;
                        Hole currentHole;
                        Face currentStampFace;
                        GetStampFromPiece(currentPiece, out camStampFound, out currentHole);
                        // For non-plates, the fixed stamp face table can replace the face, but
                        // only when a stamp-tool hole was found.
                        bool bStampFaceFound = dstvSettings.ShapeTransformations.FixedStampTransformations.TryGetValue(internalShape, out currentStampFace);
                        if (camStampFound == true)
                        {
                            newStamp.X = currentHole.WorldX;
                            if (bStampFaceFound == true)
                            {
                                newStamp.Face = currentStampFace;
                            }
                        }
                        else
                        {
                            // Without a stamp-tool hole, the configured StampXPosition is used.
                            newStamp.X = dstvSettings.StampXPosition;
                        }
                    }
                    else
                    {
                        newStamp.X = dstvSettings.StampXPosition;
                    }

                    currentDstvData.StampLists.Add(newStamp);
                }
            }
            else if (dstvSettings.DoFlatStamp == true && bMarkIsAPlate == true)
            {
                bReturn = DstvUtility.GetDefaultStampFace(currentPiece.Section.Shape, out internalFace);
                if (bReturn == true)
                {
                    DstvStamp newStamp = new DstvStamp();
                    newStamp.Face = internalFace;
                    newStamp.X = dstvSettings.FlatStampXPosition;
                    newStamp.Y = dstvSettings.FlatStampYPosition;
                    newStamp.TextHeight = dstvSettings.StampHeight;
                    newStamp.TextAngle = dstvSettings.StampAngle;
                    newStamp.Text = textString;
                    newStamp.DimensionReference = reference;

                    if (dstvSettings.CamStamp == true)
                    {
                        bool camStampFound;
                        Hole currentHole;
                        GetStampFromPiece(currentPiece, out camStampFound, out currentHole);
                        if (camStampFound == true)
                        {
                            // Plate stamps take both X and face from the stamp-tool hole, while Y
                            // stays at FlatStampYPosition.
                            newStamp.X = currentHole.WorldX;
                            newStamp.Face = currentHole.WorldFace;
                        }
                        else
                        {
                            return false;
                        }
                    }

                    currentDstvData.StampLists.Add(newStamp);
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Scans HoleList in order and stops at the first hole whose tool type is Stamp. When none
        /// is found the flag is false and currentHole holds the last hole checked, or null for an
        /// empty list, so callers use the hole only when the flag is true.
        /// </summary>
        private static void GetStampFromPiece(Piece currentPiece, out bool bCamStampFound, out Hole currentHole)
        {
            bCamStampFound = false;
            int ii = 0;
            currentHole = null;
            while (bCamStampFound == false && ii < currentPiece.HoleList.Count)
            {
                currentHole = currentPiece.HoleList[ii];
                if (currentHole.ToolType == ToolType.Stamp)
                {
                    bCamStampFound = true;
                }

                ++ii;
            }
        }

        /// <summary>
        /// Chooses the dimension reference for a hole. Holes on Fron or Back take the web
        /// reference, and every other assigned face takes the flange reference. Column universal
        /// beams use the column record; every other case looks the shape up in
        /// mDstvParameters.HoleDimensionReferences. Returns false, leaving the default reference
        /// value, for an unassigned face or a shape missing from the table.
        /// </summary>
        private bool GetHoleDimensionalReference(
            Hole currentHole,
            DstvUtility.Shape shape,
            bool bColumn,
            DimesionalReferenceRecord columnReference,
            out DimensionReference dimension)
        {
            bool bFound = true;
            dimension = default(DimensionReference);
            Face holeFace = currentHole.WorldFace;
            if (holeFace == Face.Unassigned)
            {
                return false;
            }

            if (bColumn && shape == DstvUtility.Shape.UniversalBeam)
            {
                if (holeFace == Face.Fron || holeFace == Face.Back)
                {
                    dimension = columnReference.WebReference;
                }
                else
                {
                    dimension = columnReference.FlangeReference;
                }

                bFound = true;
            }
            else
            {
                try
                {
                    // The dictionary indexer throws KeyNotFoundException for an unknown shape, and
                    // the catch turns that into a false result.
                    DimesionalReferenceRecord record = mDstvParameters.HoleDimensionReferences[shape];
                    if (holeFace == Face.Fron || holeFace == Face.Back)
                    {
                        dimension = record.WebReference;
                    }
                    else
                    {
                        dimension = record.FlangeReference;
                    }
                }
                catch (KeyNotFoundException)
                {
                    bFound = false;
                }
            }

            return bFound;
        }

        /// <summary>
        /// Makes the same web-or-flange choice as for holes, but from ContourDimensionReferences
        /// and with no column case. It serves profiles, and holes or slots that become internal
        /// contours. Returns false, with the default reference, for an unassigned face or a shape
        /// not in the table.
        /// </summary>
        private bool GetProfileDimensionalReference(
            DstvUtility.Shape shape,
            Face face,
            out DimensionReference dimension)
        {
            bool bFound = true;
            dimension = default(DimensionReference);
            if (face == Face.Unassigned)
            {
                return false;
            }
            try
            {
                DimesionalReferenceRecord contour = mDstvParameters.ContourDimensionReferences[shape];
                if (face == Face.Fron || face == Face.Back)
                {
                    dimension = contour.WebReference;
                }
                else
                {
                    dimension = contour.FlangeReference;
                }
            }
            catch (KeyNotFoundException)
            {
                bFound = false;
            }

            return bFound;
        }

        /// <summary>
        /// Fills the DSTV header from the piece. Returns false early when the section shape has no
        /// DSTV shape, or when DSTVCatalogFile is on and the catalog has no name for the stock
        /// size; all fields after that point are then left unset.
        /// </summary>
        private bool ProcessHeaderData(Piece currentPiece, DstvHeader header, ParDstv dstvParameters)
        {
            DstvUtility.Shape dstvShape;
            DstvUtility.ConvertShapeToDstvShape(currentPiece.Section.Shape, out dstvShape);

            // The piece's own value wins; an empty or null value counts as missing, and the
            // matching text template fills the field instead.
            if (!String.IsNullOrEmpty(currentPiece.OrderIdentification))
            {
                header.OrderIdentification = currentPiece.OrderIdentification;
            }
            else
            {
                string order = currentPiece.GetTextFromTextTemplate(dstvParameters.OrderID, ModelName, dstvParameters.OutputMetric);
                header.OrderIdentification = order;
            }

            if (!String.IsNullOrEmpty(currentPiece.DrawingIdentification))
            {
                header.DrawingIdentification = currentPiece.DrawingIdentification;
            }
            else
            {
                string drawing = currentPiece.GetTextFromTextTemplate(dstvParameters.DrawingID, ModelName, dstvParameters.OutputMetric);
                header.DrawingIdentification = drawing;
            }

            if (!String.IsNullOrEmpty(currentPiece.PhaseIdentification))
            {
                header.PhaseIdentification = currentPiece.PhaseIdentification;
            }
            else
            {
                string phase = currentPiece.GetTextFromTextTemplate(dstvParameters.PhaseID, ModelName, dstvParameters.OutputMetric);
                header.PhaseIdentification = phase;
            }

            if (!String.IsNullOrEmpty(currentPiece.PieceIdentification))
            {
                header.PieceIdentification = currentPiece.PieceIdentification;
            }
            else
            {
                string mark = currentPiece.GetTextFromTextTemplate(dstvParameters.PieceID, ModelName, dstvParameters.OutputMetric);
                header.PieceIdentification = mark;
            }

            header.SteelQuality = currentPiece.Grade;
            header.Quantity = currentPiece.Quantity;

            DstvUtility.Shape headerShape;
            // The header shape comes from PieceSection.Shape; the hole, contour and tee handling
            // that follows relies on it.
            if (DstvUtility.ConvertShapeToDstvShape(currentPiece.PieceSection.Shape, out headerShape))
            {
                header.Shape = headerShape;
            }
            else
            {
                return false;
            }

            // With DSTVCatalogFile on, StockSizeHandle must already be loaded; a stock size it
            // does not know ends header filling here.
            if (dstvParameters.DSTVCatalogFile == true)
            {
                string catalogName;
                if (StockSizeHandle.GetCatalogName(currentPiece.Section.StockSize, out catalogName))
                {
                    header.ProfileName = catalogName;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                header.ProfileName = currentPiece.Section.StockSize;
            }

            header.Length = currentPiece.Length;
            // The saw length comes from ExtendedLength, while Length is the plain piece length.
            header.SawLength = currentPiece.ExtendedLength();

            // Section sizes are set before the mitres; ProcessContours later reads the mitres back
            // from the header.
            MapSectionDataToDstv(currentPiece, header);

            header.WeightPerMetre = currentPiece.Weight;
            header.PaintingSurface = currentPiece.Area;

            MapMitresToDstv(currentPiece, header);

            // The four text information lines are filled only for pieces flagged as members; an
            // empty template slot gives an empty line.
            if (currentPiece.Member == true)
            {
                for (int jj = 0; jj < 4; jj++)
                {
                    if (String.IsNullOrEmpty(dstvParameters.InformationList[jj]))
                    {
                        header.TextInformation[jj] = string.Empty;
                    }
                    else
                    {
                        header.TextInformation[jj] = currentPiece.GetTextFromTextTemplate(dstvParameters.InformationList[jj], ModelName, dstvParameters.OutputMetric);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Copies the web and flange mitres into the header, with signs and slots that depend on
        /// the shape. A plain section with WebMitres {10, -5} and FlangeMitres {3, 4} gives web
        /// start -10, web end 5, flange start 3 and flange end 4. Tees swap web and flange and
        /// negate the values taken from the flange mitres. Angles negate all four values and also
        /// swap flange start and end.
        /// </summary>
        public static void MapMitresToDstv(Piece currentPiece, DstvHeader header)
        {
            if (currentPiece.IsATee())
            {
                header.FlangeStartMitre = currentPiece.WebMitres[0];
                header.FlangeEndMitre = currentPiece.WebMitres[1];
                header.WebStartMitre = -currentPiece.FlangeMitres[0];
                header.WebEndMitre = -currentPiece.FlangeMitres[1];
            }
            else if (currentPiece.IsAAngle())
            {
                header.WebStartMitre = -currentPiece.WebMitres[0];
                header.WebEndMitre = -currentPiece.WebMitres[1];
                header.FlangeEndMitre = -currentPiece.FlangeMitres[0];
                header.FlangeStartMitre = -currentPiece.FlangeMitres[1];
            }
            else
            {
                header.WebStartMitre = -currentPiece.WebMitres[0];
                header.WebEndMitre = -currentPiece.WebMitres[1];
                header.FlangeStartMitre = currentPiece.FlangeMitres[0];
                header.FlangeEndMitre = currentPiece.FlangeMitres[1];
            }
        }

        /// <summary>
        /// Writes profile height, flange width, thicknesses and root radius to the header. Shape
        /// codes are compared exactly, so a lower-case code falls through to the general branch.
        /// </summary>
        private static void MapSectionDataToDstv(Piece currentPiece, DstvHeader header)
        {
            if (currentPiece.PieceSection.Shape == "ASB")
            {
                // ASB sizes are taken from the raw parameter list only when it has exactly 8
                // entries; otherwise the size fields stay unset. Where two flange values exist the
                // larger is used, so widths 200 and 180 give 200.
                if (currentPiece.Section.Parameters.Count == 8)
                {
                    header.ProfileHeight = currentPiece.PieceSection.Depth;
                    header.FlangeWidth = Math.Max(currentPiece.Section.Parameters[1], currentPiece.Section.Parameters[2]);
                    header.FlangeThickness = Math.Max(currentPiece.Section.Parameters[3], currentPiece.Section.Parameters[4]);
                    header.WebThickness = currentPiece.Section.Parameters[5];
                    header.RootRadius = Math.Max(currentPiece.Section.Parameters[6], currentPiece.Section.Parameters[7]);
                }
            }
            else if (currentPiece.PieceSection.Shape == "ROD")
            {
                // A rod has a single size, so its depth goes into both height and flange width,
                // and the thicknesses stay unset.
                header.ProfileHeight = currentPiece.PieceSection.Depth;
                header.FlangeWidth = currentPiece.PieceSection.Depth;
            }
            else if (currentPiece.PieceSection.Shape == "CHS")
            {
                // For circular hollow sections, the width value is written as the flange width and
                // as both thicknesses.
                header.ProfileHeight = currentPiece.PieceSection.Depth;
                header.FlangeWidth = currentPiece.PieceSection.Width;
                header.FlangeThickness = currentPiece.PieceSection.Width;
                header.WebThickness = currentPiece.PieceSection.Width;
            }
            else if (currentPiece.PieceSection.Shape == "TEE")
            {
                // Tees are written with width and depth swapped, and with flange and web thickness
                // swapped.
                header.ProfileHeight = currentPiece.PieceSection.Width;
                header.FlangeWidth = currentPiece.PieceSection.Depth;
                header.FlangeThickness = currentPiece.PieceSection.WebThickness;
                header.WebThickness = currentPiece.PieceSection.FlangeThickness;
                header.RootRadius = currentPiece.PieceSection.RootRadius;
            }
            else
            {
                header.ProfileHeight = currentPiece.PieceSection.Depth;
                header.FlangeWidth = currentPiece.PieceSection.Width;
                header.FlangeThickness = currentPiece.PieceSection.FlangeThickness;
                header.WebThickness = currentPiece.PieceSection.WebThickness;
                header.RootRadius = currentPiece.PieceSection.RootRadius;
            }
        }

        /// <summary>
        /// Rotates the four CAM faces one step for tee output: Fron becomes Top, Bott becomes Fron,
        /// Back becomes Bott and Top becomes Back. Any other face, such as Unassigned, is returned
        /// unchanged.
        /// </summary>
        public static Face CamFaceToDstvTeeFace(Face camFace)
        {
            Face dstvFace = camFace;
            switch (camFace)
            {
                case Face.Fron:
                {
                    dstvFace = Face.Top;
                    break;
                }
                case Face.Bott:
                {
                    dstvFace = Face.Fron;
                    break;
                }
                case Face.Back:
                {
                    dstvFace = Face.Bott;
                    break;
                }
                case Face.Top:
                {
                    dstvFace = Face.Back;
                    break;
                }
            }

            return dstvFace;
        }

        /// <summary>
        /// Mirrors Y across the header flange width for points on Fron or Back, and leaves other
        /// faces unchanged; with flange width 150, a Y of 40 becomes 110. The header must already
        /// be filled, which ProcessPiece guarantees by calling ProcessHeaderData first.
        /// </summary>
        private double CamPosYToDstvTeePosY(Face camFace, double camPosY, DstvData currentDstvData)
        {
            double dstvPosY = camPosY;
            if (camFace == Face.Back)
            {
                dstvPosY = currentDstvData.Header.FlangeWidth - camPosY;
            }
            else if (camFace == Face.Fron)
            {
                dstvPosY = currentDstvData.Header.FlangeWidth - camPosY;
            }

            return dstvPosY;
        }

        /// <summary>
        /// Writes all holes of the piece. Holes in Group or ConnectCombing groups go first, group
        /// by group, each into its own comment block that collects the entries made for it. A group
        /// of any other type leaves its holes in the working list, and everything left there is
        /// then written with no comment block.
        /// </summary>
        private void ProcessHoles(Piece currentPiece, ParDstv dstvSettings, DstvData currentDstvData)
        {
            List<Hole> holesToProcess = new List<Hole>();
            holesToProcess.AddRange(currentPiece.HoleList);
            foreach (HoleGroup currentGroup in currentPiece.HoleGroups)
            {
                DstvCommentBlock recordedBlock = new DstvCommentBlock();
                switch (currentGroup.TypeOfGroup)
                {
                    case HoleGroup.GroupType.Group:
                        {
                            recordedBlock.TypeOfBlock = DstvCommentBlock.BlockType.GroupForCommentHoleBlock;
                            break;
                        }
                    case HoleGroup.GroupType.ConnectCombing:
                        {
                            recordedBlock.TypeOfBlock = DstvCommentBlock.BlockType.ConnCombForCommentHoleBlock;
                            break;
                        }
                }

                // Only groups with a recognised type get a comment block added to DstvData.
                if (recordedBlock.TypeOfBlock != DstvCommentBlock.BlockType.Unassigned)
                {
                    foreach (Hole currentHole in currentGroup.Holes)
                    {
                        // Removing the hole from the working list keeps it from being written
                        // again in the ungrouped pass.
                        holesToProcess.Remove(currentHole);
                        ProcessSlotOrHole(currentHole, currentPiece, dstvSettings, currentDstvData, recordedBlock);
                    }

                    currentDstvData.CommentBlocks.Add(recordedBlock);
                }
            }

            foreach (Hole currentHole in holesToProcess)
            {
                ProcessSlotOrHole(currentHole, currentPiece, dstvSettings, currentDstvData, null);
            }
        }

        /// <summary>
        /// For tee pieces, first remaps the hole's face and Y into the DSTV tee system, changing
        /// the Hole object itself. Virtual holes are then skipped, and the rest go to slot or hole
        /// handling according to IsSlot.
        /// </summary>
        private void ProcessSlotOrHole(
            Hole currentHole,
            Piece currentPiece,
            ParDstv dstvSettings,
            DstvData currentDstvData,
            DstvCommentBlock commentBlock)
        {
            if (currentPiece.PieceSection.Shape == "TEE")
            {
                Face currentCamFace = currentHole.Face;
                double currentCamPositionY = currentHole.Y;

                Face dstvTeeFace = CamFaceToDstvTeeFace(currentCamFace);
                double dstvTeePosY = CamPosYToDstvTeePosY(currentCamFace, currentCamPositionY, currentDstvData);

                // The new values are written back into the hole, so handling the same hole again
                // would remap it a second time.
                currentHole.Face = dstvTeeFace;
                currentHole.Y = dstvTeePosY;
            }

            if (currentHole.IsVirtual == false)
            {
                if (currentHole.IsSlot == true)
                {
                    ProcessSlot(currentHole, dstvSettings, currentDstvData, commentBlock);
                }
                else
                {
                    ProcessHole(currentHole, dstvSettings, currentDstvData, commentBlock);
                }
            }
        }

        /// <summary>
        /// Uses the hole's own reference when it has one, otherwise the default for its shape, face
        /// and column status. Only Round and SquareSlot tool types produce output; any other type
        /// returns false and adds nothing.
        /// </summary>
        private bool ProcessSlot(Hole currentHole, ParDstv dstvSettings, DstvData currentDstvData, DstvCommentBlock commentBlock)
        {
            DimensionReference reference;
            if (currentHole.DimReference.HasValue == false)
            {
                bool bColumn;
                bColumn = IsMarkAColumn(dstvSettings, currentHole.ParentPiece);
                // The result of the lookup is not checked, so a missing table entry leaves the
                // default reference value.
                GetHoleDimensionalReference(currentHole, currentDstvData.Header.Shape, bColumn, dstvSettings.ColumnHoleReference, out reference);
            }
            else
            {
                reference = (DimensionReference)currentHole.DimReference;
            }

            bool bReturn = false;
            switch (currentHole.ToolType)
            {
                case ToolType.Round:
                {
                    bReturn = ProcessRoundedSlot(currentHole, dstvSettings, currentDstvData, commentBlock, reference);
                    break;
                }
                case ToolType.SquareSlot:
                {
                    bReturn = ProcessSquareSlot(currentHole, dstvSettings, currentDstvData, commentBlock, reference);
                    break;
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Writes a square slot in one of three forms chosen by SquareSlotOptions: a DSTV slot with
        /// no corner rounding, an internal contour, or a slot with rounded corners whose sizes
        /// shrink by the rounding diameter. The angle is converted to radians only for the offset
        /// calculation; the written angle stays in degrees.
        /// </summary>
        private bool ProcessSquareSlot(Hole currentHole, ParDstv dstvSettings, DstvData currentDstvData, DstvCommentBlock commentBlock, DimensionReference reference)
        {
            bool bReturn = false;
            double holeAngle = currentHole.WorldSlotAngle;
            double holeAngleInRadians = ((Math.PI / 180) * holeAngle);

            switch (dstvSettings.SquareSlotOptions)
            {
                case ParDstv.SlotOptionsSquare.Slot:
                {
                    // A rounding of 0 is below the 0.01 tolerance, so both offsets are 0 and the
                    // slot is written at the hole's world position.
                    double roundingDiameter = 0;
                    AdjustmentsForSquareSlot(
                        currentHole.Diameter,
                        dstvSettings,
                        roundingDiameter,
                        holeAngleInRadians,
                        out double adjust_x,
                        out double adjust_y,
                        out _);
                    DstvHole newHole = new DstvHole
                    {
                        X = currentHole.WorldX + adjust_x,
                        Y = currentHole.WorldY + adjust_y,
                        TypeOfHole = DstvHole.HoleType.Drill,
                        Face = currentHole.WorldFace,
                        Diameter = roundingDiameter,
                        IsASlot = true,
                        SlotHeight = currentHole.Diameter, //swap width and height
                        SlotWidth = currentHole.SlotLength,
                        Angle = holeAngle,
                        DimensionReference = reference
                    };

                    currentDstvData.Holes.Add(newHole);
                    if (!(commentBlock is null))
                    {
                        commentBlock.ItemsInBlock.Add(newHole);
                    }

                    bReturn = true;
                    break;
                }
                case ParDstv.SlotOptionsSquare.InternalContour:
                {
                    bReturn = ConvertSquareSlotToInternalContour(currentHole, currentDstvData, commentBlock);
                    break;
                }
                case ParDstv.SlotOptionsSquare.RoundedCorners:
                {
                    // Example: diameter 20, slot length 60, rounding 10 and angle 0 give offsets x
                    // 5 and y -5, slot height 10 and slot width 50.
                    double roundingDiameter = dstvSettings.SquareSlotRoundingDiameter;
                    AdjustmentsForSquareSlot(
                        currentHole.Diameter,
                        dstvSettings,
                        roundingDiameter,
                        holeAngleInRadians,
                        out double adjust_x,
                        out double adjust_y,
                        out _);
                    DstvHole newHole = new DstvHole
                    {
                        X = currentHole.WorldX + adjust_x,
                        Y = currentHole.WorldY + adjust_y,
                        TypeOfHole = DstvHole.HoleType.Drill,
                        Face = currentHole.WorldFace,
                        DimensionReference = reference,
                        IsASlot = true,
                        Diameter = 0,
                        SlotHeight = currentHole.Diameter - dstvSettings.SquareSlotRoundingDiameter,
                        SlotWidth = currentHole.SlotLength - dstvSettings.SquareSlotRoundingDiameter,
                        Angle = currentHole.WorldSlotAngle
                    };

                    currentDstvData.Holes.Add(newHole);
                    if (!(commentBlock is null))
                    {
                        commentBlock.ItemsInBlock.Add(newHole);
                    }

                    bReturn = true;
                    break;
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Computes the X and Y shift of a square slot's reference point when the corners are
        /// rounded, rotated by the slot angle, and the reduced slot width. A rounding diameter
        /// within 0.01 of zero gives no shift and the full diameter. Example: diameter 20, rounding
        /// 10 and angle 90 degrees give x 5, y 5 and width 10.
        /// </summary>
        private static void AdjustmentsForSquareSlot(double diameter, ParDstv dstvSettings, double roundingDiameter, double angleInRadians, out double xincrement, out double yincrement, out double slotWidth)
        {
            xincrement = 0;
            yincrement = 0;
            if (Math.Abs(roundingDiameter) > TOLD2)
            {
                xincrement = 0.5 * roundingDiameter * Math.Cos(angleInRadians) + 0.5 * (diameter - roundingDiameter) * Math.Sin(angleInRadians);
                yincrement = -0.5 * (diameter - roundingDiameter) * Math.Cos(angleInRadians) + 0.5 * roundingDiameter * Math.Sin(angleInRadians);
                slotWidth = diameter - roundingDiameter;
            }
            else
            {
                slotWidth = diameter;
                xincrement = 0;
                yincrement = 0;
            }
        }

        /// <summary>
        /// Writes a round-ended slot in one of four forms chosen by RoundSlotOptions: a DSTV slot,
        /// a single hole at the slot midpoint, an internal contour, or two holes at the slot ends.
        /// Every hole made is also added to the comment block when one is given.
        /// </summary>
        private bool ProcessRoundedSlot(Hole currentHole, ParDstv dstvSettings, DstvData currentDstvData, DstvCommentBlock commentBlock, DimensionReference reference)
        {
            bool bReturn = false;
            Face face = currentHole.WorldFace;
            DstvUtility.Shape shape = currentDstvData.Header.Shape;
            double dSlotAngle = currentHole.WorldSlotAngle;

            switch (dstvSettings.RoundSlotOptions)
            {
                // The slot is written as it stands: world position, slot length as width, slot
                // height, diameter and angle in degrees.
                case ParDstv.SlotOptionsRound.Slot:
                {
                    DstvHole newHole = new DstvHole
                    {
                        X = currentHole.WorldX,
                        Y = currentHole.WorldY,
                        IsASlot = true,
                        SlotWidth = currentHole.SlotLength,
                        SlotHeight = currentHole.SlotHeight,
                        Face = currentHole.WorldFace,
                        Diameter = currentHole.Diameter,
                        TypeOfHole = DstvHole.HoleType.Drill,
                        Angle = dSlotAngle,
                        DimensionReference = reference
                    };

                    currentDstvData.Holes.Add(newHole);
                    if (!(commentBlock is null))
                    {
                        commentBlock.ItemsInBlock.Add(newHole);
                    }

                    bReturn = true;

                    break;
                }
                case ParDstv.SlotOptionsRound.SingleHole:
                {
                    double x = currentHole.WorldX;
                    double y = currentHole.WorldY;
                    face = currentHole.WorldFace;
                    dSlotAngle = currentHole.WorldSlotAngle;

                    double angle = ((Math.PI / 180) * dSlotAngle);
                    // Half the slot length along the slot angle gives the midpoint; length 40 at 0
                    // degrees moves the hole 20 in X and 0 in Y.
                    double dx = 0.5 * currentHole.SlotLength * Math.Cos(angle);
                    double dy = 0.5 * currentHole.SlotLength * Math.Sin(angle);

                    DstvHole newHole = new DstvHole
                    {
                        X = x + dx,
                        Y = y + dy,
                        Diameter = currentHole.Diameter,
                        TypeOfHole = DstvHole.HoleType.Drill,
                        DimensionReference = reference,
                        Face = face
                    };

                    currentDstvData.Holes.Add(newHole);
                    if (!(commentBlock is null))
                    {
                        commentBlock.ItemsInBlock.Add(newHole);
                    }

                    bReturn = true;
                    break;
                }
                case ParDstv.SlotOptionsRound.InternalContour:
                {
                    // This form takes its reference from the contour reference table, not from the
                    // hole reference passed in.
                    bReturn = ConvertRoundedSlotToInternalContour(currentHole, shape, currentDstvData, commentBlock);
                    break;
                }
                case ParDstv.SlotOptionsRound.TwoHoles:
                {
                    double x = currentHole.WorldX;
                    double y = currentHole.WorldY;
                    face = currentHole.WorldFace;
                    dSlotAngle = currentHole.WorldSlotAngle;

                    double angle = ((Math.PI / 180) * dSlotAngle);
                    // The start hole sits at the world position and the end hole one slot length
                    // along the angle; at 90 degrees with length 40, the end hole is 40 higher in
                    // Y.
                    DstvHole startHole = new DstvHole
                    {
                        X = x,
                        Y = y,
                        Diameter = currentHole.Diameter,
                        TypeOfHole = DstvHole.HoleType.Drill,
                        DimensionReference = reference,
                        Face = face
                    };
                    DstvHole endHole = new DstvHole
                    {
                        X = x + (currentHole.SlotLength * Math.Cos(angle)),
                        Y = y + (currentHole.SlotLength * Math.Sin(angle)),
                        Diameter = currentHole.Diameter,
                        TypeOfHole = DstvHole.HoleType.Drill,
                        DimensionReference = reference,
                        Face = face
                    };

                    currentDstvData.Holes.Add(startHole);
                    currentDstvData.Holes.Add(endHole);
                    if (!(commentBlock is null))
                    {
                        commentBlock.ItemsInBlock.Add(startHole);
                        commentBlock.ItemsInBlock.Add(endHole);
                    }

                    bReturn = true;
                    break;
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Replaces a round slot with a closed internal contour: two straight sides half the
        /// diameter either side of the slot centre line, joined by end arcs of that radius, with
        /// the first point repeated at the end. At (100, 50), angle 0, diameter 20 and length 40
        /// the points are (100, 60), (140, 60) radius 10, (140, 40), (100, 40) radius 10, then
        /// (100, 60). Other holes return false.
        /// </summary>
        private bool ConvertRoundedSlotToInternalContour(Hole currentHole, DstvUtility.Shape shape, DstvData currentDstvData, DstvCommentBlock commentBlock)
        {
            bool bReturn = false;
            Face face = currentHole.WorldFace;
            GetProfileDimensionalReference(shape, face, out DimensionReference reference);
            if (currentHole.ToolType == ToolType.Round && currentHole.IsSlot == true)
            {
                double angle = ((Math.PI / 180) * currentHole.WorldSlotAngle);
                double r = 0.5 * currentHole.Diameter;
                double x = currentHole.WorldX;
                double y = currentHole.WorldY;
                DstvContourPoint pt1 = new DstvContourPoint
                {
                    X = x - (r * Math.Sin(angle)),
                    Y = y + (r * Math.Cos(angle)),
                    Radius = 0,
                    DimensionReference = reference,
                    Face = face
                };

                DstvContourPoint pt2 = new DstvContourPoint
                {
                    X = x + (currentHole.SlotLength * Math.Cos(angle)) - (r * Math.Sin(angle)),
                    Y = y + (currentHole.SlotLength * Math.Sin(angle)) + (r * Math.Cos(angle)),
                    Radius = r,
                    DimensionReference = reference,
                    Face = face
                };

                DstvContourPoint pt3 = new DstvContourPoint
                {
                    X = x + (currentHole.SlotLength * Math.Cos(angle)) + (r * Math.Sin(angle)),
                    Y = y + (currentHole.SlotLength * Math.Sin(angle)) - (r * Math.Cos(angle)),
                    Radius = 0,
                    DimensionReference = reference,
                    Face = face
                };

                DstvContourPoint pt4 = new DstvContourPoint
                {
                    X = x + (r * Math.Sin(angle)),
                    Y = y - (r * Math.Cos(angle)),
                    Radius = r,
                    DimensionReference = reference,
                    Face = face
                };

                DstvContour contour = new DstvContour
                {
                    TypeOfContour = DstvContour.ContourType.InternalKOI,
                    Face = face
                };

                contour.ContourPoints.Add(pt1);
                contour.ContourPoints.Add(pt2);
                contour.ContourPoints.Add(pt3);
                contour.ContourPoints.Add(pt4);
                contour.ContourPoints.Add(pt1);

                // Not adding to comment block as creating KOI to replicate what it was initially intented to do
                currentDstvData.InternalContours.Add(contour);

                bReturn = true;
            }

            return bReturn;
        }

        /// <summary>
        /// Replaces a non-virtual square slot with a closed rectangle of straight edges along the
        /// slot angle, half the diameter either side of the centre line. At (100, 50), angle 0,
        /// diameter 20 and length 60 the points are (100, 60), (160, 60), (160, 40), (100, 40) and
        /// back to (100, 60). The contour is not added to the comment block.
        /// </summary>
        private bool ConvertSquareSlotToInternalContour(Hole currentHole, DstvData currentDstvData, DstvCommentBlock commentBlock)
        {
            bool bReturn = false;
            DstvUtility.Shape shape = currentDstvData.Header.Shape;
            Face face = currentHole.WorldFace;
            GetProfileDimensionalReference(shape, face, out DimensionReference reference);
            if (currentHole.ToolType == ToolType.SquareSlot && currentHole.IsVirtual == false)
            {
                DstvContour contour = new DstvContour
                {
                    TypeOfContour = DstvContour.ContourType.InternalKOI,
                    Face = face
                };

                double angle = ((Math.PI / 180) * currentHole.WorldSlotAngle);
                double r = 0.5 * currentHole.Diameter;
                double x = currentHole.WorldX;
                double y = currentHole.WorldY;
                DstvContourPoint pt1 = new DstvContourPoint
                {
                    X = x - (r * Math.Sin(angle)),
                    Y = y + (r * Math.Cos(angle)),
                    Radius = 0,
                    DimensionReference = reference,
                    Face = face
                };

                DstvContourPoint pt2 = new DstvContourPoint
                {
                    X = x + (currentHole.SlotLength * Math.Cos(angle)) - (r * Math.Sin(angle)),
                    Y = y + (currentHole.SlotLength * Math.Sin(angle)) + (r * Math.Cos(angle)),
                    Radius = 0,
                    DimensionReference = reference,
                    Face = face
                };

                DstvContourPoint pt3 = new DstvContourPoint
                {
                    X = x + (currentHole.SlotLength * Math.Cos(angle)) + (r * Math.Sin(angle)),
                    Y = y + (currentHole.SlotLength * Math.Sin(angle)) - (r * Math.Cos(angle)),
                    Radius = 0,
                    DimensionReference = reference,
                    Face = face
                };

                DstvContourPoint pt4 = new DstvContourPoint
                {
                    X = x + (r * Math.Sin(angle)),
                    Y = y - (r * Math.Cos(angle)),
                    Radius = 0,
                    DimensionReference = reference,
                    Face = face
                };

                contour.ContourPoints.Add(pt1);
                contour.ContourPoints.Add(pt2);
                contour.ContourPoints.Add(pt3);
                contour.ContourPoints.Add(pt4);
                contour.ContourPoints.Add(pt1);

                currentDstvData.InternalContours.Add(contour);

                bReturn = true;
            }

            return bReturn;
        }

        /// <summary>
        /// Dispatches a hole by tool type after choosing its reference the same way ProcessSlot
        /// does. Options can turn countersunk and square holes into plain round drilling. Pop marks
        /// produce nothing when DoPopMarking is off, and tool types not listed return false with no
        /// output.
        /// </summary>
        private bool ProcessHole(Hole currentHole, ParDstv dstvSettings, DstvData currentDstvData, DstvCommentBlock commentBlock)
        {
            bool bReturn = false;
            DimensionReference reference;
            if (currentHole.DimReference.HasValue == false)
            {
                bool bColumn;
                bColumn = IsMarkAColumn(dstvSettings, currentHole.ParentPiece);
                GetHoleDimensionalReference(currentHole, currentDstvData.Header.Shape, bColumn, dstvSettings.ColumnHoleReference, out reference);
            }
            else
            {
                reference = (DimensionReference)currentHole.DimReference;
            }

            switch (currentHole.ToolType)
            {
                case ToolType.Round:
                // Angle probes are handled exactly like round tool holes.
                case ToolType.AngleProbe:
                {
                    if (currentHole.IsSlot == true)
                    {
                        bReturn = ProcessRoundedSlot(currentHole, dstvSettings, currentDstvData, commentBlock, reference);
                    }
                    else
                    {
                        bReturn = ProcessRoundHole(currentHole, dstvSettings, currentDstvData, commentBlock, reference);
                    }

                    break;
                }
                case ToolType.CounterSinking:
                {
                    if (dstvSettings.DoCounterSinking == true)
                    {
                        bReturn = ProcessCounterSunkHole(currentHole, dstvSettings, currentDstvData, commentBlock, reference);
                    }
                    else
                    {
                        bReturn = ProcessRoundHole(currentHole, dstvSettings, currentDstvData, commentBlock, reference);
                    }

                    break;
                }
                case ToolType.Square:
                {
                    if (dstvSettings.DoSquareHoles == true)
                    {
                        bReturn = ProcessSquareHole(currentHole, dstvSettings, currentDstvData, commentBlock, reference);
                    }
                    else
                    {
                        bReturn = ProcessRoundHole(currentHole, dstvSettings, currentDstvData, commentBlock, reference);
                    }

                    break;
                }
                case ToolType.SquareSlot:
                {
                    // Square Slots are handled in the ProcessSlot function - should never be drilled
                    bReturn = ProcessSquareSlot(currentHole, dstvSettings, currentDstvData, commentBlock, reference);
                    break;
                }
                case ToolType.Marking:
                {
                    if (dstvSettings.DoPopMarking == true)
                    {
                        bReturn = ProcessPopMarks(currentHole, dstvSettings, currentDstvData, commentBlock, reference);
                    }

                    break;
                }
                case ToolType.RightHandThread:
                case ToolType.LeftHandThread:
                case ToolType.TapDrill:
                {
                    bReturn = ProcessThreadedHole(currentHole, dstvSettings, currentDstvData, commentBlock, reference);
                    break;
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Writes a pop mark, or a drilled hole instead when an entry in DrillInsteadOfPopMark
        /// matches both the header shape and the mark's face. The drill then takes that entry's
        /// drill face and DrillPopMarkSize as its diameter; a plain pop mark keeps the mark's face
        /// and a diameter of 0. Always returns true.
        /// </summary>
        private bool ProcessPopMarks(Hole currentHole, ParDstv dstvSettings, DstvData currentDstvData, DstvCommentBlock commentBlock, DimensionReference reference)
        {
            bool bReturn = true;

            Face face = currentHole.WorldFace;

            bool bFaceFound = false;
            if (dstvSettings.DrillInsteadOfPopMark.Count > 0)
            {
                bool bComplete = false;
                int ii = 0;
                int jj = dstvSettings.DrillInsteadOfPopMark.Count;
                // The search stops at the first match, so when two entries share a shape and face
                // only the earlier one applies.
                while (bComplete == false && ii < jj)
                {
                    DrillPopMark currentDrill = dstvSettings.DrillInsteadOfPopMark[ii];
                    if (currentDrill.DstvCode == currentDstvData.Header.Shape && currentDrill.PopMarkFace == face)
                    {
                        bComplete = true;
                        face = currentDrill.DrillFace;
                        bFaceFound = true;
                    }
                    else
                    {
                        ++ii;
                    }
                }
            }

            if (bFaceFound == true)
            {
                DstvHole drillPopMark = new DstvHole
                {
                    X = currentHole.WorldX,
                    Y = currentHole.WorldY,
                    Diameter = dstvSettings.DrillPopMarkSize,
                    TypeOfHole = DstvHole.HoleType.Drill,
                    DimensionReference = reference,
                    Face = face
                };

                currentDstvData.Holes.Add(drillPopMark);
                if (!(commentBlock is null))
                {
                    commentBlock.ItemsInBlock.Add(drillPopMark);
                }

                bReturn = true;
            }
            else
            {
                DstvHole popMark = new DstvHole
                {
                    X = currentHole.WorldX,
                    Y = currentHole.WorldY,
                    Diameter = 0,
                    TypeOfHole = DstvHole.HoleType.PopMark,
                    DimensionReference = reference,
                    Face = currentHole.WorldFace
                };

                currentDstvData.Holes.Add(popMark);
                if (!(commentBlock is null))
                {
                    commentBlock.ItemsInBlock.Add(popMark);
                }

                bReturn = true;
            }

            return bReturn;
        }

        /// <summary>
        /// With DoThreadedHoles on, a hole becomes a right-hand thread when its code equals
        /// RightThreadedHoleCode or its tool is RightHandThread. That test comes before the
        /// left-hand one, so a hole matching both is written right-handed. A tap drill whose code
        /// matches neither gives no output. With the option off, nothing is written and the result
        /// is false.
        /// </summary>
        private bool ProcessThreadedHole(Hole currentHole, ParDstv dstvSettings, DstvData currentDstvData, DstvCommentBlock commentBlock, DimensionReference reference)
        {
            bool bReturn = false;
            if (dstvSettings.DoThreadedHoles == true)
            {
                if (currentHole.HoleCode.Equals(dstvSettings.RightThreadedHoleCode) || currentHole.ToolType == ToolType.RightHandThread)
                {
                    DstvHole newHole = new DstvHole
                    {
                        X = currentHole.WorldX,
                        Y = currentHole.WorldY,
                        Diameter = currentHole.Diameter,
                        TypeOfHole = DstvHole.HoleType.RightHandThread,
                        Face = currentHole.WorldFace,
                        DimensionReference = reference
                    };

                    currentDstvData.Holes.Add(newHole);
                    if (!(commentBlock is null))
                    {
                        commentBlock.ItemsInBlock.Add(newHole);
                    }

                    bReturn = true;
                }
                else if (currentHole.HoleCode.Equals(dstvSettings.LeftThreadedHoleCode) || currentHole.ToolType == ToolType.LeftHandThread)
                {
                    DstvHole newHole = new DstvHole
                    {
                        X = currentHole.WorldX,
                        Y = currentHole.WorldY,
                        Diameter = currentHole.Diameter,
                        TypeOfHole = DstvHole.HoleType.LeftHandThread,
                        Face = currentHole.WorldFace,
                        DimensionReference = reference
                    };

                    currentDstvData.Holes.Add(newHole);
                    if (!(commentBlock is null))
                    {
                        commentBlock.ItemsInBlock.Add(newHole);
                    }

                    bReturn = true;
                }
            }
            else if (currentHole.HoleCode.Equals(dstvSettings.RightThreadedHoleCode) || currentHole.HoleCode.Equals(dstvSettings.LeftThreadedHoleCode))
            {
                bReturn = false;
            }

            return bReturn;
        }

        /// <summary>
        /// Writes a countersunk hole. As a post processor it needs CounterSunkGeometryHandle and a
        /// matching record, or returns false. A record whose head diameter equals the bolt diameter
        /// within 0.01 gives a plain drill of the record's depth. Any other record gives a
        /// countersink entry with head diameter, depth and angle plus a nested drill of the
        /// record's hole diameter. When not running as a post processor, the hole's own values are
        /// used, and the cast of Depth throws when it has no value.
        /// </summary>
        private bool ProcessCounterSunkHole(Hole currentHole, ParDstv dstvSettings, DstvData currentDstvData, DstvCommentBlock commentBlock, DimensionReference reference)
        {
            bool bReturn = false;
            if (currentHole.ToolType == ToolType.CounterSinking)
            {
                if (IsRunningAsPostProcessor)
                {
                    if (!(CounterSunkGeometryHandle is null))
                    {
                        if (IsOnFarWeb() && dstvSettings.DoCountersinkingFarSideOfWeb == false)
                        {
                            bReturn = ProcessRoundHole(currentHole, dstvSettings, currentDstvData, commentBlock, reference);
                        }

                        if (CounterSunkGeometryHandle.GetGeometryRecord(currentHole, out CounterSunkGeometryRecord geometry))
                        {
                            if (StruCam.Checks.TolEQ(geometry.HeadDiameter, geometry.BoltDiameter, TOLD2))
                            {
                                Face face = currentHole.WorldFace;
                                DstvHole newHole = new DstvHole
                                {
                                    X = currentHole.WorldX,
                                    Y = currentHole.WorldY,
                                    Diameter = currentHole.Diameter,
                                    TypeOfHole = DstvHole.HoleType.Drill,
                                    Depth = geometry.HoleDepth,
                                    Face = face,
                                    DimensionReference = reference
                                };

                                currentDstvData.Holes.Add(newHole);
                                if (!(commentBlock is null))
                                {
                                    commentBlock.ItemsInBlock.Add(newHole);
                                }

                                bReturn = true;
                            }
                            else
                            {
                                Face face = currentHole.WorldFace;
                                DstvHole newHole = new DstvHole
                                {
                                    X = currentHole.WorldX,
                                    Y = currentHole.WorldY,
                                    TypeOfHole = DstvHole.HoleType.Countersunk,
                                    Diameter = geometry.HeadDiameter,
                                    Depth = geometry.HoleDepth,
                                    Angle = geometry.Angle,
                                    Face = face,
                                    DimensionReference = reference
                                };

                                DstvHole newNestedHole = new DstvHole
                                {
                                    X = currentHole.WorldX,
                                    Y = currentHole.WorldY,
                                    TypeOfHole = DstvHole.HoleType.Drill,
                                    Diameter = geometry.HoleDiameter,
                                    Face = face,
                                    DimensionReference = reference
                                };

                                // The countersink entry is always added before its drill, so the
                                // two stay next to each other in the hole list and the comment
                                // block.
                                currentDstvData.Holes.Add(newHole);
                                currentDstvData.Holes.Add(newNestedHole);
                                if (!(commentBlock is null))
                                {
                                    commentBlock.ItemsInBlock.Add(newHole);
                                    commentBlock.ItemsInBlock.Add(newNestedHole);
                                }

                                bReturn = true;
                            }
                        }
                    }
                }
                else
                {
                    Face face = currentHole.WorldFace;
                    DstvHole newHole = new DstvHole
                    {
                        X = currentHole.WorldX,
                        Y = currentHole.WorldY,
                        TypeOfHole = DstvHole.HoleType.Countersunk,
                        Diameter = (double)currentHole.HeadDiameter,
                        Depth = (double)currentHole.Depth,
                        CounterSunkAngle = currentHole.CounterSunkAngle,
                        Face = face,
                        DimensionReference = reference
                    };

                    DstvHole newNestedHole = new DstvHole
                    {
                        X = currentHole.WorldX,
                        Y = currentHole.WorldY,
                        TypeOfHole = DstvHole.HoleType.Drill,
                        Diameter = currentHole.Diameter,
                        Face = face,
                        DimensionReference = reference
                    };

                    currentDstvData.Holes.Add(newHole);
                    currentDstvData.Holes.Add(newNestedHole);
                    if (!(commentBlock is null))
                    {
                        commentBlock.ItemsInBlock.Add(newHole);
                        commentBlock.ItemsInBlock.Add(newNestedHole);
                    }

                    bReturn = true;
                }
            }

            return bReturn;
        }

        private static bool IsOnFarWeb()
        {
            return false;
        }

        /// <summary>
        /// Holes wider than MaximumDiameterForDrill by more than 0.01 become an internal contour,
        /// which is not added to the comment block; all others become a drill entry. A hole with a
        /// depth becomes a blind drill of that depth, and one without is written with depth 0 as a
        /// through hole.
        /// </summary>
        private bool ProcessRoundHole(Hole currentHole, ParDstv dstvSettings, DstvData currentDstvData, DstvCommentBlock commentBlock, DimensionReference reference)
        {
            bool bReturn = false;
            if (StruCam.Checks.TolGT(currentHole.Diameter, dstvSettings.MaximumDiameterForDrill, TOLD2))
            {
                DstvContour internalContour = new DstvContour();
                DstvUtility.Shape shape = currentDstvData.Header.Shape;
                // The new contour is kept only when the conversion succeeds, which needs a
                // diameter above 0.01.
                bReturn = ConvertRoundHoleToIKBlock(currentHole, shape, internalContour);
                if (bReturn == true)
                {
                    currentDstvData.InternalContours.Add(internalContour);
                }
            }
            else
            {
                double x = currentHole.WorldX;
                double y = currentHole.WorldY;
                Face face = currentHole.WorldFace;
                DstvHole newHole = new DstvHole
                {
                    X = x,
                    Y = y,
                    Diameter = currentHole.Diameter,
                    TypeOfHole = DstvHole.HoleType.Drill,
                    Face = face,
                    DimensionReference = reference
                };

                if (currentHole.Depth.HasValue)
                {
                    newHole.Depth = (double)currentHole.Depth;
                    newHole.TypeOfHole = DstvHole.HoleType.BlindDrill;
                }
                else
                {
                    newHole.Depth = 0; // Through Hole
                }

                currentDstvData.Holes.Add(newHole);
                if (!(commentBlock is null))
                {
                    commentBlock.ItemsInBlock.Add(newHole);
                }

                bReturn = true;
            }

            return bReturn;
        }

        /// <summary>
        /// Square holes over the drill limit become a square internal contour. Smaller ones are
        /// written as a square DSTV slot whose side equals the diameter, shifted half a side in
        /// negative X; diameter 20 at world X 300 is written at X 290 with width and height 20.
        /// </summary>
        private bool ProcessSquareHole(Hole currentHole, ParDstv dstvSettings, DstvData currentDstvData, DstvCommentBlock commentBlock, DimensionReference reference)
        {
            bool bReturn = false;
            if (StruCam.Checks.TolGT(currentHole.Diameter, dstvSettings.MaximumDiameterForDrill, TOLD2))
            {
                DstvContour internalContour = new DstvContour();
                bReturn = ConvertSquareHoleToInternalContour(currentHole, currentDstvData, commentBlock, internalContour);
                if (bReturn == true)
                {
                    currentDstvData.InternalContours.Add(internalContour);
                }
            }
            else
            {
                double x = 0.0 - (0.5 * currentHole.Diameter);
                double y = 0;
                Face face = currentHole.WorldFace;
                DstvHole newHole = new DstvHole
                {
                    X = currentHole.WorldX + x,
                    Y = currentHole.WorldY + y,
                    TypeOfHole = DstvHole.HoleType.Drill,
                    IsASlot = true,
                    SlotHeight = currentHole.Diameter,
                    SlotWidth = currentHole.Diameter,
                    Face = face,
                    DimensionReference = reference
                };
                currentDstvData.Holes.Add(newHole);
                if (!(commentBlock is null))
                {
                    commentBlock.ItemsInBlock.Add(newHole);
                }

                bReturn = true;
            }

            return bReturn;
        }

        /// <summary>
        /// Builds an axis-aligned square centred on the hole, with side equal to the diameter,
        /// running clockwise from the top-right corner and closing at the start. Centre (100, 50)
        /// and diameter 20 give (110, 60), (110, 40), (90, 40), (90, 60), (110, 60). Holes that are
        /// not Square tools, or are no wider than 0.01, return false and leave the contour empty.
        /// </summary>
        private bool ConvertSquareHoleToInternalContour(Hole currentHole, DstvData currentDstvData, DstvCommentBlock commentBlock, DstvContour internalContour)
        {
            bool bReturn = false;
            DstvUtility.Shape shape = currentDstvData.Header.Shape;
            Face face = currentHole.WorldFace;
            GetProfileDimensionalReference(shape, face, out DimensionReference reference);
            if (currentHole.ToolType == ToolType.Square && currentHole.Diameter > TOLD2)
            {
                internalContour.TypeOfContour = DstvContour.ContourType.InternalKOI;
                internalContour.Face = face;
                double r = 0.5 * currentHole.Diameter;
                double x = currentHole.WorldX;
                double y = currentHole.WorldY;
                DstvContourPoint pt1 = new DstvContourPoint
                {
                    X = x + r,
                    Y = y + r,
                    Radius = 0,
                    DimensionReference = reference,
                    Face = face
                };

                DstvContourPoint pt2 = new DstvContourPoint
                {
                    X = x + r,
                    Y = y - r,
                    Radius = 0,
                    DimensionReference = reference,
                    Face = face
                };

                DstvContourPoint pt3 = new DstvContourPoint
                {
                    X = x - r,
                    Y = y - r,
                    Radius = 0,
                    DimensionReference = reference,
                    Face = face
                };

                DstvContourPoint pt4 = new DstvContourPoint
                {
                    X = x - r,
                    Y = y + r,
                    Radius = 0,
                    DimensionReference = reference,
                    Face = face
                };

                internalContour.Face = face;
                internalContour.ContourPoints.Add(pt1);
                internalContour.ContourPoints.Add(pt2);
                internalContour.ContourPoints.Add(pt3);
                internalContour.ContourPoints.Add(pt4);
                internalContour.ContourPoints.Add(pt1);

                bReturn = true;
            }

            return bReturn;
        }

        /// <summary>
        /// Describes a large round hole as an internal contour made of two half-circle arcs, from
        /// the rightmost point to the leftmost and back, each with radius half the diameter.
        /// Diameter 30 at (200, 100) gives (215, 100), (185, 100), (215, 100), all with radius 15.
        /// Diameters of 0.01 or less return false.
        /// </summary>
        private bool ConvertRoundHoleToIKBlock(Hole currentHole, DstvUtility.Shape shape, DstvContour internalContour)
        {
            bool bReturn = false;
            if (currentHole.Diameter > TOLD2)
            {
                Face face = currentHole.WorldFace;
                GetProfileDimensionalReference(shape, face, out DimensionReference reference);
                internalContour.TypeOfContour = DstvContour.ContourType.InternalKOI;
                internalContour.Face = face;
                double r = 0.5 * currentHole.Diameter;
                DstvContourPoint pt1 = new DstvContourPoint
                {
                    X = currentHole.WorldX + r,
                    Y = currentHole.WorldY,
                    Radius = r,
                    DimensionReference = reference,
                    Face = face
                };

                DstvContourPoint pt2 = new DstvContourPoint
                {
                    X = currentHole.WorldX - r,
                    Y = currentHole.WorldY,
                    Radius = r,
                    DimensionReference = reference,
                    Face = face
                };

                DstvContourPoint pt3 = new DstvContourPoint
                {
                    X = currentHole.WorldX + r,
                    Y = currentHole.WorldY,
                    Radius = r,
                    DimensionReference = reference,
                    Face = face
                };

                internalContour.ContourPoints.Add(pt1);
                internalContour.ContourPoints.Add(pt2);
                internalContour.ContourPoints.Add(pt3);
                internalContour.Face = face;

                bReturn = true;
            }

            return bReturn;
        }

        /// <summary>
        /// Converts a CAM coordinate and a one-letter face code to DSTV X, Y and face. X is
        /// mirrored along the piece when holes are X-reversed, so length 6000 and X 500 give 5500.
        /// For tees, codes y and f also mirror Y across the section depth. A letter not listed
        /// leaves the face Unassigned.
        /// </summary>
        private void MapCamToDstv(Piece currentPiece, double xcam, double ycam, char faceCode, out double xcoordinate, out double ycoordinate, out Face holeFace)
        {
            holeFace = Face.Unassigned;
            if (currentPiece.HolesXReversed == true)
            {
                xcoordinate = currentPiece.Length - xcam;
            }
            else
            {
                xcoordinate = xcam;
            }

            ycoordinate = ycam;

            if (currentPiece.Section.Shape == "TEE")
            {
                if (faceCode == 'y')
                {
                    holeFace = Face.Bott;
                    ycoordinate = currentPiece.Section.Depth - ycam;
                }
                else if (faceCode == 'f')
                {
                    holeFace = Face.Top;
                    ycoordinate = currentPiece.Section.Depth - ycam;
                }
                else if (faceCode == 'w')
                {
                    holeFace = Face.Fron;
                }
            }
            else
            {
                if (faceCode == 'y')
                {
                    holeFace = Face.Back;
                }
                else if (faceCode == 'f')
                {
                    holeFace = Face.Fron;
                }
                else if (faceCode == 'w')
                {
                    holeFace = Face.Bott;
                }
                else if (faceCode == 'z')
                {
                    holeFace = Face.Top;
                }
            }
        }

        /// <summary>
        /// Decides whether outer profiles are written as DSTV outer contours, then writes the inner
        /// hole profiles. Outer profiles are written when AKOutput is on, for ASB sections, or when
        /// any outer profile reports features through HasProfileFeaturesCheckBevels against the
        /// header mitres. Both passes skip faces that OutputFace excludes for the shape, unless
        /// AkAll is on.
        /// </summary>
        private void ProcessContours(Piece currentPiece, DstvData currentDstvData, ParDstv dstvSettings)
        {
            bool bIllegalBevel = false;
            if (!dstvSettings.AKOutput && currentPiece.Section.Shape != "ASB")
            {
                foreach (Profile currentProfile in currentPiece.Profiles)
                {
                    if (currentProfile.ProfileTypeSetting == Profile.ProfileType.OuterProfile)
                    {
                        bIllegalBevel = currentProfile.HasProfileFeaturesCheckBevels(
                            currentDstvData.Header.WebStartMitre,
                            currentDstvData.Header.WebEndMitre,
                            currentDstvData.Header.FlangeStartMitre,
                            currentDstvData.Header.FlangeEndMitre);
                        // The loop stops at the first outer profile that needs output, so a later
                        // profile cannot reset the flag to false.
                        if (bIllegalBevel)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                bIllegalBevel = true;
            }

            if (bIllegalBevel)
            {
                foreach (Profile currentProfile in currentPiece.Profiles)
                {
                    if (dstvSettings.AkAll || OutputFace(currentProfile.WorldFace, currentDstvData.Header.Shape))
                    {
                        if (currentProfile.ProfileTypeSetting == Profile.ProfileType.OuterProfile)
                        {
                            ProcessContour(dstvSettings, currentDstvData, currentProfile);
                        }
                    }
                }
            }

            // Inner hole profiles are written whatever the bevel check found.
            foreach (Profile currentProfile in currentPiece.Profiles)
            {
                if (dstvSettings.AkAll || OutputFace(currentProfile.WorldFace, currentDstvData.Header.Shape))
                {
                    if (currentProfile.ProfileTypeSetting == Profile.ProfileType.Hole)
                    {
                        ProcessContour(dstvSettings, currentDstvData, currentProfile);
                    }
                }
            }
        }

        /// <summary>
        /// Filters contour faces by DSTV shape: beams drop Fron, angles and tapered channels drop
        /// Back, channels drop Back, Top and Bott, 3D channels drop Back and Bott, and tees drop
        /// Top. Sheets and any shape not listed keep every face.
        /// </summary>
        private static bool OutputFace(Face face, DstvUtility.Shape shape)
        {
            bool bReturn = true;

            switch (shape)
            {
                case DstvUtility.Shape.UniversalBeam:
                {
                    if (face == Face.Fron)
                    {
                        bReturn = false;
                    }

                    break;
                }
                case DstvUtility.Shape.Angle:
                case DstvUtility.Shape.TaperedChannel:
                {
                    if (face == Face.Back)
                    {
                        bReturn = false;
                    }

                    break;
                }
                case DstvUtility.Shape.Channel:
                {
                    if (face == Face.Back || face == Face.Top || face == Face.Bott)
                    {
                        bReturn = false;
                    }

                    break;
                }
                case DstvUtility.Shape.Channel3d:
                {
                    if (face == Face.Back || face == Face.Bott)
                    {
                        bReturn = false;
                    }

                    break;
                }
                case DstvUtility.Shape.Tee:
                {
                    if (face == Face.Top)
                    {
                        bReturn = false;
                    }

                    break;
                }
                case DstvUtility.Shape.Sheet:
                {
                    break;
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Turns one non-stamp profile into an outer or inner DSTV contour; profiles without a
        /// usable reference are skipped. Tee and channel profiles are changed in place first: tees
        /// get their face rotated and Y mirrored, and channels move Fron profiles to Back. The
        /// contour face is then read again from the profile's world face.
        /// </summary>
        private void ProcessContour(ParDstv dstvSettings, DstvData currentDstvData, Profile currentProfile)
        {
            if (currentProfile.ProfileTypeSetting != Profile.ProfileType.StampProfile)
            {
                DimensionReference reference;
                if (!GetContourDimensionalReference(currentDstvData, currentProfile, out reference))
                {
                    return;
                }

                Face worldFace = currentProfile.WorldFace;
                DstvContour contour = new DstvContour
                {
                    Face = worldFace
                };

                if (currentDstvData.Header.Shape == DstvUtility.Shape.Tee)
                {
                    Face camFace = currentProfile.Face;
                    currentProfile.Face = CamFaceToDstvTeeFace(camFace);
                    bool bNeedRevers = false;
                    foreach (ProfilePoint profilePoint in currentProfile.ProfilePoints)
                    {
                        double originalY = profilePoint.Y;
                        profilePoint.Y = CamPosYToDstvTeePosY(camFace, profilePoint.Y, currentDstvData);
                        // A changed Y means the profile was mirrored, which flips its direction,
                        // so the point order is reversed afterwards.
                        if (profilePoint.Y != originalY)
                        {
                            bNeedRevers = true;
                        }
                    }

                    if (bNeedRevers)
                    {
                        currentProfile.ReverseProfilePoints();
                    }

                    worldFace = currentProfile.WorldFace;
                    contour.Face = worldFace;
                }
                else if (currentDstvData.Header.Shape == DstvUtility.Shape.Channel)
                {
                    if (currentProfile.Face == Face.Fron)
                    {
                        currentProfile.Face = Face.Back;
                        // Moving a profile to the opposite face also reverses its points and moves
                        // its bevels to the other side.
                        currentProfile.ReverseProfilePointsAndFlipBevelsToOtherSide();
                    }

                    worldFace = currentProfile.WorldFace;
                    contour.Face = worldFace;
                }

                if (currentProfile.ProfileTypeSetting == Profile.ProfileType.OuterProfile)
                {
                    contour.TypeOfContour = DstvContour.ContourType.OuterKOI;
                    ProcessContourCompositeCurve(dstvSettings, currentProfile, reference, worldFace, contour);
                    currentDstvData.ExternalContours.Add(contour);
                }
                else
                {
                    contour.TypeOfContour = DstvContour.ContourType.InternalKOI;
                    ProcessContourCompositeCurve(dstvSettings, currentProfile, reference, worldFace, contour);
                    currentDstvData.InternalContours.Add(contour);
                }
            }
        }

        /// <summary>
        /// Uses the first profile point's own DSTV reference when it has one, otherwise the contour
        /// table entry for the header shape and the profile's world face. Profiles with fewer than
        /// two points return false and are skipped by the caller; only in that case does the
        /// reference stay EndXOriginYOrigin.
        /// </summary>
        private bool GetContourDimensionalReference(DstvData currentDstvData, Profile currentProfile, out DimensionReference reference)
        {
            bool bReturn = true;
            reference = DimensionReference.EndXOriginYOrigin;
            if (currentProfile.ProfilePoints.Count >= 2)
            {
                if (!(currentProfile.ProfilePoints[0].DstvDimensionalReference is null))
                {
                    reference = (DimensionReference)currentProfile.ProfilePoints[0].DstvDimensionalReference;
                }
                else
                {
                    // This works for general profiles, but not for ordered and other non standard profiles as the face can be unassigned even though the other points are assigned
                    bReturn = GetProfileDimensionalReference(currentDstvData.Header.Shape, currentProfile.WorldFace, out reference);
                }
            }
            else
            {
                bReturn = false;
            }

            return bReturn;
        }

        /// <summary>
        /// Takes the reference stored on the scribe contour and always returns true, so
        /// ProcessFitting never stops at its reference check.
        /// </summary>
        private bool GetContourDimensionalReference(DstvData currentDstvData, Contour currentContour, out DimensionReference reference)
        {
            reference = currentContour.DstvDimensionalReference;
            return true;
        }

        /// <summary>
        /// Converts a profile into DSTV contour points. The profile is first forced to a winding
        /// that depends on its face (clockwise on Fron and Bott, anticlockwise on Top and Back),
        /// and outer profiles are made to start at their minimum X and Y. Each curve then adds its
        /// start point; on outer profiles, notches, tangent notches and rat holes are detected from
        /// the types of the previous, current and next curves. The first point is appended again to
        /// close the contour.
        /// </summary>
        public void ProcessContourCompositeCurve(ParDstv dstvSettings, Profile currentProfile, DimensionReference reference, Face worldFace, DstvContour contour)
        {
            Geometry.Side profileSide = Geometry.Side.Right;
            if (currentProfile.Face == Face.Fron || currentProfile.Face == Face.Bott)
            {
                if (currentProfile.ContourDirection != Profile.WindingOrder.Clockwise)
                {
                    currentProfile.SetRotation(Profile.WindingOrder.Clockwise);
                }

                // profileSide tells TestForWNotch which side of a line is the inside of a corner
                // for this winding. Faces other than these four keep Right and their current
                // winding.
                profileSide = Geometry.Side.Left;
            }
            else if (currentProfile.Face == Face.Top || currentProfile.Face == Face.Back)
            {
                if (currentProfile.ContourDirection != Profile.WindingOrder.AntiClockwise)
                {
                    currentProfile.SetRotation(Profile.WindingOrder.AntiClockwise);
                }

                profileSide = Geometry.Side.Right;
            }

            bool bOuterProfile = currentProfile.ProfileTypeSetting == Profile.ProfileType.OuterProfile;
            if (bOuterProfile)
            {
                currentProfile.SetStartMinXMinY();
            }

            CompositeCurve compositeCurve = currentProfile.ProfileToCompositeCurve();
            int count = compositeCurve.CurveList.Count;
            // Inner contours are reversed after conversion, so they run opposite to the winding
            // set above.
            if (!bOuterProfile)
            {
                compositeCurve.Reverse();
            }

            bool bContourIsAntiClockwise = false;
            // When the list starts with an arc, the last curve is moved to the front; arc, line A,
            // line B becomes line B, arc, line A, so the output starts at a line.
            if (count > 1 && compositeCurve.CurveList[0].GetType() == typeof(Arc))
            {
                Curve curve = compositeCurve.CurveList[count - 1];
                compositeCurve.CurveList.Remove(curve);
                compositeCurve.CurveList.Insert(0, curve);
            }

            // Read after SetRotation, so it reflects the forced winding; arc radii are signed
            // against it.
            bContourIsAntiClockwise = currentProfile.ContourDirection == Profile.WindingOrder.AntiClockwise;

            for (int ii = 0; ii < count; ++ii)
            {
                int previousIndex = compositeCurve.GetPreviousIndex(ii);
                int nextIndex = compositeCurve.GetNextIndex(ii);
                Curve currentCurve = compositeCurve.CurveList[ii];
                Curve previousCurve = compositeCurve.CurveList[previousIndex];
                Curve nextCurve = compositeCurve.CurveList[nextIndex];

                // This plain point is used only in the line-after-line case, which hands it to
                // TestForWNotch to add.
                DstvContourPoint contourPoint = new DstvContourPoint
                {
                    Face = worldFace,
                    DimensionReference = reference,
                    X = currentCurve.GetStartPoint.X,
                    Y = currentCurve.GetStartPoint.Y,
                    WeldPrepAngle1 = currentCurve.FirstBevel.X,
                    WeldPrepHeight1 = currentCurve.FirstBevel.Y,
                    WeldPrepAngle2 = currentCurve.SecondBevel.X,
                    WeldPrepHeight2 = currentCurve.SecondBevel.Y
                };
                bool bNotch = false;
                if (bOuterProfile && currentCurve.GetType() == typeof(Line) && previousCurve.GetType() == typeof(Line))
                {
                    // TestForWNotch adds the point itself, either plain or followed by an L weld
                    // notch.
                    bNotch = TestForWNotch(dstvSettings, reference, worldFace, contour, TOLD2, profileSide, currentCurve, previousCurve, contourPoint, bNotch);
                }
                else if (bOuterProfile && previousCurve.GetType() == typeof(Line) && currentCurve.GetType() == typeof(Arc) && nextCurve.GetType() == typeof(Line))
                {
                    // A line, arc, line run becomes a tangent notch when the test passes, and the
                    // test then adds the points; otherwise the arc start is added with its signed
                    // radius.
                    if (!TestForTangentialNotch(bContourIsAntiClockwise, previousCurve, currentCurve, nextCurve, dstvSettings, reference, worldFace, contour, profileSide))
                    {
                        Arc currentArc = (Arc)currentCurve;
                        DstvContourPoint contourPoint0 = new DstvContourPoint
                        {
                            Face = worldFace,
                            DimensionReference = reference,
                            X = currentCurve.GetStartPoint.X,
                            Y = currentCurve.GetStartPoint.Y,
                            Notch = DstvUtility.NotchType.PointLocation,
                            Radius = currentArc.SignedRadius(bContourIsAntiClockwise),
                            WeldPrepAngle1 = currentCurve.FirstBevel.X,
                            WeldPrepHeight1 = currentCurve.FirstBevel.Y,
                            WeldPrepAngle2 = currentCurve.SecondBevel.X,
                            WeldPrepHeight2 = currentCurve.SecondBevel.Y
                        };

                        contour.ContourPoints.Add(contourPoint0);
                    }
                }
                else if (bOuterProfile && previousCurve.GetType() == typeof(Line) && currentCurve.GetType() == typeof(Arc) && nextCurve.GetType() == typeof(Arc))
                {
                    // A line followed by two arcs is a rat hole when the arcs share a radius and
                    // sweep 180 and then 90 degrees. In that case the arc start and an L weld
                    // notch point at the arc centre are added.
                    if (TestForRatHole(previousCurve, currentCurve, nextCurve, dstvSettings, reference, worldFace, contour, profileSide))
                    {
                        Arc currentArc = (Arc)currentCurve;
                        DstvContourPoint contourPoint0 = new DstvContourPoint
                        {
                            Face = worldFace,
                            DimensionReference = reference,
                            X = currentCurve.GetStartPoint.X,
                            Y = currentCurve.GetStartPoint.Y,
                            Notch = DstvUtility.NotchType.PointLocation,
                            Radius = currentArc.SignedRadius(bContourIsAntiClockwise),
                            WeldPrepAngle1 = currentCurve.FirstBevel.X,
                            WeldPrepHeight1 = currentCurve.FirstBevel.Y,
                            WeldPrepAngle2 = currentCurve.SecondBevel.X,
                            WeldPrepHeight2 = currentCurve.SecondBevel.Y
                        };

                        // Create the rat hole
                        DstvContourPoint contourPoint1 = new DstvContourPoint
                        {
                            Face = worldFace,
                            DimensionReference = reference,
                            X = currentArc.Centre.X,
                            Y = currentArc.Centre.Y,
                            Notch = DstvUtility.NotchType.LWeldNotch,
                            Radius = currentArc.SignedRadius(bContourIsAntiClockwise),
                            WeldPrepAngle1 = currentCurve.FirstBevel.X,
                            WeldPrepHeight1 = currentCurve.FirstBevel.Y,
                            WeldPrepAngle2 = currentCurve.SecondBevel.X,
                            WeldPrepHeight2 = currentCurve.SecondBevel.Y
                        };

                        contour.ContourPoints.Add(contourPoint0);
                        contour.ContourPoints.Add(contourPoint1);
                    }
                    else
                    {
                        Arc currentArc = (Arc)currentCurve;
                        DstvContourPoint contourPoint0 = new DstvContourPoint
                        {
                            Face = worldFace,
                            DimensionReference = reference,
                            X = currentCurve.GetStartPoint.X,
                            Y = currentCurve.GetStartPoint.Y,
                            Notch = DstvUtility.NotchType.PointLocation,
                            Radius = currentArc.SignedRadius(bContourIsAntiClockwise),
                            WeldPrepAngle1 = currentCurve.FirstBevel.X,
                            WeldPrepHeight1 = currentCurve.FirstBevel.Y,
                            WeldPrepAngle2 = currentCurve.SecondBevel.X,
                            WeldPrepHeight2 = currentCurve.SecondBevel.Y
                        };

                        contour.ContourPoints.Add(contourPoint0);
                    }
                }
                else if (bOuterProfile && previousCurve.GetType() == typeof(Arc) && currentCurve.GetType() == typeof(Arc) && !TestForRatHole(null, previousCurve, currentCurve, dstvSettings, reference, worldFace, contour, profileSide))
                {
                    Arc currentArc = (Arc)currentCurve;
                    DstvContourPoint contourPoint0 = new DstvContourPoint
                    {
                        Face = worldFace,
                        DimensionReference = reference,
                        X = currentCurve.GetStartPoint.X,
                        Y = currentCurve.GetStartPoint.Y,
                        Notch = DstvUtility.NotchType.PointLocation,
                        Radius = currentArc.SignedRadius(bContourIsAntiClockwise),
                        WeldPrepAngle1 = currentCurve.FirstBevel.X,
                        WeldPrepHeight1 = currentCurve.FirstBevel.Y,
                        WeldPrepAngle2 = currentCurve.SecondBevel.X,
                        WeldPrepHeight2 = currentCurve.SecondBevel.Y
                    };

                    contour.ContourPoints.Add(contourPoint0);
                }
                else if (currentCurve.GetType() == typeof(Arc))
                {
                    // Just add the curve as a normal arc with no fancy adjustments or tangent notches/rat holes
                    Arc currentArc = (Arc)currentCurve;
                    DstvContourPoint contourPoint0 = new DstvContourPoint
                    {
                        Face = worldFace,
                        DimensionReference = reference,
                        X = currentCurve.GetStartPoint.X,
                        Y = currentCurve.GetStartPoint.Y,
                        Notch = DstvUtility.NotchType.PointLocation,
                        Radius = currentArc.SignedRadius(bContourIsAntiClockwise),
                        WeldPrepAngle1 = currentCurve.FirstBevel.X,
                        WeldPrepHeight1 = currentCurve.FirstBevel.Y,
                        WeldPrepAngle2 = currentCurve.SecondBevel.X,
                        WeldPrepHeight2 = currentCurve.SecondBevel.Y
                    };

                    contour.ContourPoints.Add(contourPoint0);
                }
                else if (currentCurve.GetType() == typeof(Line))
                {
                    // Lines in inner contours, and lines after arcs in outer ones, are written as
                    // points with radius 0.
                    DstvContourPoint contourPoint0 = new DstvContourPoint
                    {
                        Face = worldFace,
                        DimensionReference = reference,
                        X = currentCurve.GetStartPoint.X,
                        Y = currentCurve.GetStartPoint.Y,
                        Notch = DstvUtility.NotchType.PointLocation,
                        Radius = 0,
                        WeldPrepAngle1 = currentCurve.FirstBevel.X,
                        WeldPrepHeight1 = currentCurve.FirstBevel.Y,
                        WeldPrepAngle2 = currentCurve.SecondBevel.X,
                        WeldPrepHeight2 = currentCurve.SecondBevel.Y
                    };

                    contour.ContourPoints.Add(contourPoint0);
                }
            }

            // The same point object is added again at the end to close the contour.
            contour.ContourPoints.Add(contour.ContourPoints[0]);
        }

        /// <summary>
        /// True when two arcs have radii within 0.01 of each other, and the first sweeps 180
        /// degrees and the second 90, each within 0.01 degree. Radii 15 and 15 with sweeps 180 and
        /// 90 pass; sweeps 180 and 95 fail. The first curve argument is not examined, so null is
        /// accepted.
        /// </summary>
        private bool TestForRatHole(Curve previousCurve, Curve curve, Curve nextCurve, ParDstv dstvSettings, DimensionReference reference, Face worldFace, DstvContour contour, Geometry.Side profileSide)
        {
            Arc currentArc = (Arc)curve;
            Arc nextArc = (Arc)nextCurve;
            bool bRatHole = false;
            if (Math.Abs(currentArc.Radius - nextArc.Radius) > TOLD2)
            {
                return bRatHole;
            }

            if (Math.Abs(((180.0 / Math.PI) * (Geometry.AngleBetweenPoints(currentArc.Centre, currentArc.GetStartPoint, currentArc.EndPoint))) - 180.0) > TOLD2)
            {
                return bRatHole;
            }

            if (Math.Abs(((180.0 / Math.PI) * (Geometry.AngleBetweenPoints(nextArc.Centre, nextArc.GetStartPoint, nextArc.EndPoint))) - 90.0) > TOLD2)
            {
                return bRatHole;
            }

            bRatHole = true;
            return bRatHole;
        }

        /// <summary>
        /// An arc is a tangent notch when its sweep lies inside the notch angle limits widened by
        /// 0.15 degrees and it turns opposite to the contour's winding. It then adds the arc start
        /// (1998 output only) and a tangent notch point at start plus end minus centre, which
        /// reflects the centre through the chord midpoint: start (0, 0), end (10, 10) and centre
        /// (10, 0) give (0, 10). Returns whether points were added.
        /// </summary>
        private bool TestForTangentialNotch(bool contourIsAntiClockwise, Curve previousCurve, Curve curve, Curve nextCurve, ParDstv dstvSettings, DimensionReference reference, Face worldFace, DstvContour contour, Geometry.Side profileSide)
        {
            bool bTangentialNotch = false;
            Arc currentArc = (Arc)curve;
            double angle = (180.0 / Math.PI) * Geometry.AngleBetweenPoints(currentArc.Centre, currentArc.GetStartPoint, currentArc.EndPoint);
            bool isTransferableArc = currentArc.IsAnticlockwise != contourIsAntiClockwise;
            if ((angle > dstvSettings.MinimumAngleForNotches - NOTCH_ANGLETOLERANCE && angle < dstvSettings.MaximumAngleForNotches + NOTCH_ANGLETOLERANCE) && isTransferableArc)
            {
                bTangentialNotch = true;
            }

            if (bTangentialNotch == true)
            {
                DstvContourPoint contourPoint0 = new DstvContourPoint();
                contourPoint0.Face = worldFace;
                contourPoint0.DimensionReference = reference;
                contourPoint0.X = curve.GetStartPoint.X;
                contourPoint0.Y = curve.GetStartPoint.Y;
                contourPoint0.Notch = DstvUtility.NotchType.PointLocation;
                contourPoint0.Radius = currentArc.SignedRadius(contourIsAntiClockwise);
                contourPoint0.WeldPrepAngle1 = curve.FirstBevel.X;
                contourPoint0.WeldPrepHeight1 = curve.FirstBevel.Y;
                contourPoint0.WeldPrepAngle2 = curve.SecondBevel.X;
                contourPoint0.WeldPrepHeight2 = curve.SecondBevel.Y;

                Pair centre = currentArc.StartPoint + currentArc.EndPoint - currentArc.Centre;
                DstvContourPoint contourPoint1 = new DstvContourPoint();
                contourPoint1.Face = worldFace;
                contourPoint1.DimensionReference = reference;
                contourPoint1.X = centre.X;
                contourPoint1.Y = centre.Y;
                contourPoint1.Notch = DstvUtility.NotchType.TangentNotch;
                contourPoint1.Radius = currentArc.SignedRadius(contourIsAntiClockwise);
                contourPoint1.WeldPrepAngle1 = curve.FirstBevel.X;
                contourPoint1.WeldPrepHeight1 = curve.FirstBevel.Y;
                contourPoint1.WeldPrepAngle2 = curve.SecondBevel.X;
                contourPoint1.WeldPrepHeight2 = curve.SecondBevel.Y;

                if (dstvSettings.DstvNotchVersion == ParDstv.NotchVersion.Standard1990)
                {
                    contour.ContourPoints.Add(contourPoint1);
                }
                else
                {
                    contour.ContourPoints.Add(contourPoint0);
                    contour.ContourPoints.Add(contourPoint1);
                }
            }

            return bTangentialNotch;
        }

        /// <summary>
        /// Checks the corner between the previous line and the current line. When the current
        /// line's end lies on profileSide of the previous line, the corner angle is measured in
        /// degrees, and if it falls inside the widened notch limits an L weld notch point is added
        /// at the corner; limits 60 to 120 accept a 90 degree corner. Otherwise the plain point
        /// passed in is added. The caller passes bNotch as false, and the result is returned.
        /// </summary>
        private static bool TestForWNotch(ParDstv dstvSettings, DimensionReference reference, Face worldFace, DstvContour contour, double TOLD2, Geometry.Side profileSide, Curve currentCurve, Curve previousCurve, DstvContourPoint contourPoint, bool bNotch)
        {
            if (Geometry.SideOfLine(previousCurve.GetStartPoint, previousCurve.GetEndPoint, currentCurve.GetEndPoint) == profileSide)
            {
                // Internal Angle
                double angle = (180.0 / Math.PI) * Geometry.AngleBetweenPoints(previousCurve.GetEndPoint, currentCurve.GetEndPoint, previousCurve.GetStartPoint);

                if (angle > dstvSettings.MinimumAngleForNotches - NOTCH_ANGLETOLERANCE && angle < dstvSettings.MaximumAngleForNotches + NOTCH_ANGLETOLERANCE)
                {
                    bNotch = true;
                }
            }

            // Write notch
            if (bNotch)
            {
                DstvContourPoint notch = new DstvContourPoint();

                notch.Face = worldFace;
                notch.DimensionReference = reference;
                notch.X = currentCurve.GetStartPoint.X;
                notch.Y = currentCurve.GetStartPoint.Y;
                notch.Notch = DstvUtility.NotchType.LWeldNotch;
                notch.WeldPrepAngle1 = currentCurve.FirstBevel.X;
                notch.WeldPrepHeight1 = currentCurve.FirstBevel.Y;
                notch.WeldPrepAngle2 = currentCurve.SecondBevel.X;
                notch.WeldPrepHeight2 = currentCurve.SecondBevel.Y;

                // Standard1990 output writes only the notch point; Standard1998 writes the plain
                // corner point followed by the notch point.
                if (dstvSettings.DstvNotchVersion == ParDstv.NotchVersion.Standard1990)
                {
                    contour.ContourPoints.Add(notch);
                }
                else
                {
                    contour.ContourPoints.Add(contourPoint);
                    contour.ContourPoints.Add(notch);
                }
            }
            else
            {
                contour.ContourPoints.Add(contourPoint);
            }

            return bNotch;
        }

        /// <summary>
        /// Copies each bend's axis start and end, angle and radius into DstvData.BendLines without
        /// change.
        /// </summary>
        private void ProcessBends(Piece currentPiece, DstvData currentDstvData, ParDstv dstvSettings)
        {
            foreach (Bend currentBend in currentPiece.Bends)
            {
                DstvBend newBend = new DstvBend
                {
                    XBendAxisStart = currentBend.BendAxisStart.X,
                    YBendAxisStart = currentBend.BendAxisStart.Y,
                    XBendAxisEnd = currentBend.BendAxisEnd.X,
                    YBendAxisEnd = currentBend.BendAxisEnd.Y,
                    BendAngle = currentBend.BendAngle,
                    BendRadius = currentBend.BendRadius
                };

                currentDstvData.BendLines.Add(newBend);
            }
        }

        /// <summary>
        /// Writes scribe marks and fitting stamps. Fittings in weld or layout marking groups go
        /// first, into comment blocks carrying the group's identifiers. A group whose data is not
        /// of the expected type keeps an unassigned block and is not recorded, and its fittings are
        /// written in the ungrouped pass with the rest.
        /// </summary>
        private void ProcessScribing(Piece currentPiece, DstvData currentDstvData, ParDstv dstvSettings)
        {
            List<Fitting> fittingsToProcess = new List<Fitting>();
            fittingsToProcess.AddRange(currentPiece.Fittings);
            foreach (FittingGroup currentGroup in currentPiece.FittingGroups)
            {
                DstvCommentBlock recordedBlock = new DstvCommentBlock();
                switch (currentGroup.TypeOfGroup)
                {
                    case FittingGroup.GroupType.WeldMarking:
                    {
                        if (currentGroup.Data is FittingGroupWeldMarkingData newData)
                        {
                            recordedBlock.TypeOfBlock = DstvCommentBlock.BlockType.Wel;
                            DstvCommentWeldMarkingData dstvData = new DstvCommentWeldMarkingData(newData.WeldGuid, newData.PrimaryGuid, newData.SecondaryGuid);
                            recordedBlock.BlockData = dstvData;
                        }

                        break;
                    }
                    case FittingGroup.GroupType.LayoutMarking:
                    {
                        if (currentGroup.Data is FittingGroupLayoutMarkingData newData)
                        {
                            recordedBlock.TypeOfBlock = DstvCommentBlock.BlockType.Lay;
                            DstvCommentLayoutMarkingData dstvData = new DstvCommentLayoutMarkingData(newData.PrimaryGuid, newData.SecondaryGuid);
                            recordedBlock.BlockData = dstvData;
                        }

                        break;
                    }
                }

                if (recordedBlock.TypeOfBlock != DstvCommentBlock.BlockType.Unassigned)
                {
                    foreach (Fitting currentFitting in currentGroup.Fittings)
                    {
                        fittingsToProcess.Remove(currentFitting);
                        ProcessFitting(currentPiece, currentDstvData, currentFitting, recordedBlock);
                    }

                    currentDstvData.CommentBlocks.Add(recordedBlock);
                }
            }

            foreach (Fitting currentFitting in fittingsToProcess)
            {
                ProcessFitting(currentPiece, currentDstvData, currentFitting, null);
            }
        }

        /// <summary>
        /// Adds one scribe contour for each contour of the fitting, then a stamp with the fitting's
        /// mark name. For tees, contours on Fron or Back are first flipped in Y, and every
        /// contour's face is remapped with CamFaceToDstvTeeFace, changing the contour itself.
        /// Extract fittings use the EtP mark type and all others Gen.
        /// </summary>
        private void ProcessFitting(Piece currentPiece, DstvData currentDstvData, Fitting currentFitting, DstvCommentBlock commentBlock)
        {
            foreach (ScribeContour currentContour in currentFitting.Contours)
            {
                DimensionReference reference;
                Face currentFittingFace = currentContour.WorldFace;
                if (!GetContourDimensionalReference(currentDstvData, currentContour, out reference))
                {
                    return;
                }

                Face currentFace = currentFittingFace;
                if (currentPiece.PieceSection.Shape == "TEE")
                {
                    if (currentFittingFace == Face.Fron || currentFittingFace == Face.Back)
                    {
                        currentContour.FlipInFaceYAxis(false);
                    }

                    currentFace = CamFaceToDstvTeeFace(currentFittingFace);
                    currentContour.Face = currentFace;
                }

                DstvScribeContour scribeContour = new DstvScribeContour(currentFitting.TypeOfProfileMark == Fitting.ProfileMarkType.Extract ? DstvScribeContour.MarkType.EtP : DstvScribeContour.MarkType.Gen)
                {
                    Face = currentFace
                };

                scribeContour.MarkPoint = currentContour.ToListOfDstvScribePoints();
                currentDstvData.MarkContours.Add(scribeContour);
                if (!(commentBlock is null))
                {
                    commentBlock.ItemsInBlock.Add(scribeContour);
                }
            }

            // No stamp is made for an empty mark name or for one starting with "$".
            if (!string.IsNullOrEmpty(currentFitting.MarkName) && !currentFitting.MarkName.StartsWith("$"))
            {
                DimensionReference reference;
                if (currentFitting.DstvDimensionalReference.HasValue)
                {
                    reference = (DimensionReference)currentFitting.DstvDimensionalReference;
                }
                else
                {
                    // Add an appropriate default reference code.
                    this.GetProfileDimensionalReference(currentDstvData.Header.Shape, currentFitting.Face, out reference);
                }

                // The stamp uses the fitting's own X, Y, face, height and angle, with no tee
                // remapping.
                DstvStamp stamp = new DstvStamp
                {
                    X = currentFitting.X,
                    Y = currentFitting.Y,
                    Face = currentFitting.Face,
                    DimensionReference = reference,
                    TextHeight = currentFitting.Height,
                    TextAngle = currentFitting.Angle,
                    Text = currentFitting.MarkName
                };

                currentDstvData.StampLists.Add(stamp);
                if (!(commentBlock is null))
                {
                    commentBlock.ItemsInBlock.Add(stamp);
                }
            }
        }

        public event OutputTextEventHandler OutputTextEvent;
        public event ProgressEventHandler ProgressEvent;

        /// <summary>
        /// Command entry run on a background worker with CommandOptions as its argument. It returns
        /// silently when the global folder is unknown, the model name or output folder is empty, or
        /// the model name exceeds 80 characters. It then fills defaults for the CAM folder and par
        /// file, forces the par data to reload, loads marks, flats, catalog and countersink
        /// geometry from the model, and calls ProcessMarks.
        /// </summary>
        public void RunCmd(object sender, System.ComponentModel.DoWorkEventArgs eventArgs)
        {
            string globalPath = StruCadHelper.GetGlobalStrucadFolder();
            if (string.IsNullOrEmpty(globalPath))
                return;

            // The worker argument must be a CommandOptions, or the cast throws.
            CommandOptions commandOptions = (CommandOptions)eventArgs.Argument;
            if (String.IsNullOrEmpty(commandOptions.ModelName) || String.IsNullOrEmpty(commandOptions.OutputDirectory))
            {
                return;
            }

            ModelName = commandOptions.ModelName;
            if (ModelName.Length > 80)
                return;

            mOutputDirectory = commandOptions.OutputDirectory;
            ContractPath = commandOptions.CamFileLocation;
            if (string.IsNullOrEmpty(ContractPath))
            {
                // The default CAM location is model, separator, "cam", separator; model JOB1 gives
                // "JOB1/cam/" on Linux.
                ContractPath = ModelName + Path.DirectorySeparatorChar + CAMFOLDERNAME + Path.DirectorySeparatorChar;
            }

            mFullDstvParFile = commandOptions.ParFileName;
            if (String.IsNullOrEmpty(mFullDstvParFile))
            {
                // The default par file is the model folder plus the relative PAR path built in the
                // constructor.
                mFullDstvParFile = ModelName + DEFAULTPARFILENAME;
            }

            mModelPar = new ModelPar(ModelName);
            mModelPar.Read();
            // Cleared so that LoadParData reads the par file instead of keeping settings from an
            // earlier run; mFullDstvParFile must already be set at this point.
            mDstvParameters = null;
            LoadParData(mModelPar.DataSet);
            ContractName = mModelPar.Contract;
            MarkRecordList = new List<MarkRecord>();
            // Marks are collected from the model and CAM folder into the new list; if none are
            // found, ProcessMarks throws.
            ProgramHelper.LoadMarksList(ModelName, ContractPath, MarkRecordList);
            StandardFlatsHandle = new StandardFlats(ModelName);
            if (!StandardFlatsHandle.Read())
            {
                Output.OutputMessage(GeneralStrings.UNABLETOLOADFLATS, true);
                return;
            }

            //Load the catalog only once
            StockSizeHandle = new StocksizeCatalog();
            // Both files are loaded relative to the model folder, for example JOB1 followed by the
            // relative catalog path.
            StockSizeHandle.Load(ModelName+CATALOGNAME);

            CounterSunkGeometryHandle = new CounterSunkGeometry();
            CounterSunkGeometryHandle.Load(ModelName+COUNTERSUNKGEOMETRYFILE);

            ProcessMarks();
        }

        /// <summary>
        /// Entry used when options arrive as an ObjectOptions object. It needs an installation
        /// directory, a token in GUID form, a model name and output folder, a model name of at most
        /// 80 characters and at least one mark, and returns silently otherwise. Supplied par
        /// settings, flats, catalog and countersink data are used as given. Missing ones are read
        /// from the model or the installation directory, and a failed load ends the run before
        /// ProcessMarks.
        /// </summary>
        public void RunOptions(object sender, System.ComponentModel.DoWorkEventArgs eventArgs)
        {
            // The worker argument must be an ObjectOptions, or the cast throws.
            ObjectOptions commandOptions = (ObjectOptions)eventArgs.Argument;
            if (String.IsNullOrEmpty(commandOptions.InstallationDirectory))
            {
                return;
            }

            // Anything not in GUID form ends the run silently.
            if (!Security.IsAGuid(commandOptions.Token))
            {
                return;
            }

            if (String.IsNullOrEmpty(commandOptions.ModelName) || String.IsNullOrEmpty(commandOptions.OutputDirectory))
            {
                return;
            }

            ModelName = commandOptions.ModelName;
            if (ModelName.Length > 80)
                return;

            mOutputDirectory = commandOptions.OutputDirectory;
            ContractPath = commandOptions.CamFileLocation;

            mDstvParameters = (ParDstv)commandOptions.ParObject;
            // With no par object, the model parameters are read and LoadParData uses
            // mFullDstvParFile if an earlier run set it, otherwise the model's Par folder.
            if (mDstvParameters == null)
            {
                mModelPar = new ModelPar(ModelName);
                mModelPar.Read();
                LoadParData(mModelPar.DataSet);
            }

            ContractName = commandOptions.ContractName;
            // Checked here so that ProcessMarks, which throws on an empty list, is never reached
            // without marks.
            if (commandOptions.MarkRecordList.Count < 1)
            {
                return;
            }

            MarkRecordList = commandOptions.MarkRecordList;

            if (commandOptions.StdFlats == null)
            {
                StandardFlatsHandle = new StandardFlats(commandOptions.InstallationDirectory);
                if (!StandardFlatsHandle.Read())
                {
                    Output.OutputMessage(GeneralStrings.UNABLETOLOADFLATS, true);
                    return;
                }
            }
            else
            {
                StandardFlatsHandle = commandOptions.StdFlats;
            }

            if (commandOptions.Catalog == null)
            {
                StockSizeHandle = new StocksizeCatalog();
                if (!StockSizeHandle.Load(commandOptions.InstallationDirectory + CATALOGNAME))
                {
                    return;
                }
            }
            else
            {
                StockSizeHandle = commandOptions.Catalog;
            }
            if (commandOptions.CounterSunk == null)
            {
                CounterSunkGeometryHandle = new CounterSunkGeometry();
                if (!CounterSunkGeometryHandle.Load(commandOptions.InstallationDirectory + COUNTERSUNKGEOMETRYFILE))
                {
                    return;
                }
            }
            else
            {
                CounterSunkGeometryHandle = commandOptions.CounterSunk;
            }

            ProcessMarks();
        }

        private void Process()
        {
            // Writes the program banner through Utility.WriteBanner.
            Utility.WriteBanner("LorviVia  CAM to DSTV Post Processor");
        }

        //Parameters (DSTV)
        public void LoadParData(String dataSet)
        {
            // Does nothing while settings already exist, so callers clear mDstvParameters to force
            // a reload. Otherwise it reads the par file from mFullDstvParFile or the model's Par
            // folder, first copying it from the global "Par_" folder for dataSet when the local
            // file is missing.
            if (mDstvParameters == null)
            {
                //Create empty DSTV par data
                mDstvParameters = new ParDstv();

                //DSTV par
                String strDstvFilePath;
                // With model JOB1 and no full name set, this gives "JOB1/Par/dstv.par" on Linux.
                if (string.IsNullOrEmpty(mFullDstvParFile))
                {
                    strDstvFilePath = ModelName + Path.DirectorySeparatorChar + PARDIRECTORY + Path.DirectorySeparatorChar + "dstv.par";
                }
                else
                {
                    strDstvFilePath = mFullDstvParFile;
                }

                if (!File.Exists(strDstvFilePath))
                {
                    String strFileName = Path.GetFileName(strDstvFilePath);
                    // The global copy has the same file name inside a "Par_" plus dataSet folder;
                    // data set A gives a folder named "Par_A" under the global folder.
                    string strGlobalFullname = StruCadHelper.GetGlobalStrucadFolder() + Path.DirectorySeparatorChar + "Par_" + dataSet + Path.DirectorySeparatorChar + strFileName;
                    string strLocalFullname = strDstvFilePath;
                    string strLocalPath = Path.GetDirectoryName(strLocalFullname);
                    if (!Directory.Exists(strLocalPath))
                    {
                        // The local folder is created first because File.Copy does not create
                        // directories; File.Copy throws if the global file does not exist.
                        Directory.CreateDirectory(strLocalPath);
                    }

                    // Copy the global file into the model
                    File.Copy(strGlobalFullname, strLocalFullname);
                }

                // Reads into the fresh ParDstv, so any setting missing from the file keeps the
                // value the ParDstv constructor gave it.
                mDstvParameters.Read(strDstvFilePath);
            }
        }
    }
}
