// Stand-in for the host's TALLENEX.StruCam library: the reader of a piece's CAM file (the stand-in's own text format, below).
//
// One record a line: a keyword (any case), then fields separated by blanks. Blank lines and lines starting with # are skipped.
// Numbers use a dot; faces, tools, references and types are the enum names (any case). Lengths in mm, angles in degrees.
// Faces: Fron (web front, DSTV v), Back (web back, h), Top (top flange, o), Bott (bottom flange, u); Y runs from 0 to the
// face's width: the section's depth on Fron and Back, its width on Top and Bott. X runs along the length from the start.
//   MARK <mark>
//   SECTION <shape> <stock size> <depth> <width> <flange thickness> <web thickness> <root radius> [<parameter> ...]
//   LENGTH <mm>   GRADE <grade>   QUANTITY <count>   WEIGHT <kg/m>   AREA <m2/m>
//   MITRES <web start> <web end> <flange start> <flange end>      (degrees)
//   MEMBER <0|1>   XREVERSED <0|1>
//   ORDER <text>   DRAWING <text>   PHASE <text>   PIECE <text>   (the rest of the line)
//   ATTRIBUTE <text>                          one user attribute a line, in order (the rest of the line)
//   HOLE <face> <x> <y> <diameter> [tool=<ToolType>] [slot=<length>] [height=<slot height>] [angle=<slot angle>]
//        [depth=<depth>] [head=<head diameter>] [csangle=<countersink angle>] [code=<char>] [ref=<DimensionReference>] [virtual=1]
//        (a slot is a hole with slot= above 0: it starts at x, y and runs <length> at <slot angle>; tool defaults to Round)
//   HOLEGROUP <Group|ConnectCombing> <hole number> ...          (HOLE lines counted from 1)
//   PROFILE <OuterProfile|Hole|StampProfile> <face>
//   POINT <x> <y> [r=<radius>] [b1=<angle>,<height>] [b2=<angle>,<height>] [ref=<DimensionReference>]   a point of the last PROFILE or SCRIBE
//        (r, b1 and b2 are for the segment from this point to the next, the last point joining the first: r > 0 an arc
//        turning anticlockwise, r < 0 clockwise, the shorter way round; a SCRIBE's points take none of the options)
//   BEND <x start> <y start> <x end> <y end> <angle> <radius>
//   FITTING <Extract|General> <face> <x> <y> <height> <angle> [ref=<DimensionReference>] [name=<mark name>]
//   SCRIBE <face> <DimensionReference>                           a scribe contour of the last FITTING; POINT lines follow
//   FITTINGGROUP WeldMarking <weld guid> <primary guid> <secondary guid> <fitting number> ...
//   FITTINGGROUP LayoutMarking <primary guid> <secondary guid> <fitting number> ...      (FITTING lines counted from 1)
//   SLINE <face>
//   SLPOINT <face> <x> <y> <DimensionReference> <Full|Low> <radius>     a point of the last SLINE
// ToolType: Round, AngleProbe, CounterSinking, Square, SquareSlot, Marking, RightHandThread, LeftHandThread, TapDrill, Stamp.
// DimensionReference: Center, LEFTEDGE, LEFTWEBFACE, LEFTFLANGEFACE, XOriginYOrigin, EndXOriginYOrigin.
// A file with no MARK line does not load; a line that does not read (unknown keyword, option or name, a number that does
// not parse, a field missing or too many, POINT with no PROFILE or SCRIBE before it, a group of a missing number) stops Process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using static TALLENEX.StruCam.Utility.Utility;

namespace TALLENEX.StruCam.IO
{
    public class CamFileStruCad
    {
        private static readonly char[] Blanks = { ' ', '\t' };

        private List<string> mLines = new List<string>();

        /// <summary>Reads the file's lines; false where it is missing, can't be read or holds no MARK line.</summary>
        public bool Load(string path)
        {
            mLines = new List<string>();
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return false;
            }

            try
            {
                mLines = File.ReadAllLines(path).ToList();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is NotSupportedException || ex is ArgumentException)
            {
                return false;
            }

            return mLines.Any(line => Keyword(line.Trim()) == "MARK");
        }

        /// <summary>Fills the piece from the loaded lines; false on a line that does not read or where no MARK was loaded.</summary>
        public bool Process(Piece piece)
        {
            if (piece is null)
            {
                throw new ArgumentNullException(nameof(piece));
            }

            Reader reader = new Reader(piece);
            foreach (string text in mLines)
            {
                string line = text.Trim();
                if (line.Length > 0 && !line.StartsWith("#", StringComparison.Ordinal) && !reader.Read(line))
                {
                    return false;
                }
            }

            return reader.Finish();
        }

        private static string Keyword(string line)
        {
            int end = line.IndexOfAny(Blanks);
            return (end < 0 ? line : line.Substring(0, end)).ToUpperInvariant();
        }

        /// <summary>Reads the lines one by one into a piece, keeping what the next lines refer to.</summary>
        private sealed class Reader
        {
            private readonly Piece mPiece;
            private readonly List<(HoleGroup Group, List<int> Numbers)> mHoleGroups = new List<(HoleGroup, List<int>)>();
            private readonly List<(FittingGroup Group, List<int> Numbers)> mFittingGroups = new List<(FittingGroup, List<int>)>();
            private bool mMarkRead;
            private Profile mProfile;
            private ScribeContour mScribe;
            private SLPolyLine mSLine;

            public Reader(Piece piece)
            {
                mPiece = piece;
            }

            public bool Read(string line)
            {
                string keyword = Keyword(line);
                string rest = line.Substring(keyword.Length).Trim();
                string[] fields = rest.Split(Blanks, StringSplitOptions.RemoveEmptyEntries);
                switch (keyword)
                {
                    case "MARK":
                        mPiece.Mark = fields.Length == 1 && !mMarkRead ? fields[0] : null;
                        mMarkRead = true;
                        return mPiece.Mark != null;
                    case "SECTION":
                        return ReadSection(fields);
                    case "LENGTH":
                        return fields.Length == 1 && Number(fields[0], out double length) && Set(() => mPiece.Length = length);
                    case "GRADE":
                        return fields.Length == 1 && Set(() => mPiece.Grade = fields[0]);
                    case "QUANTITY":
                        return fields.Length == 1 && int.TryParse(fields[0], NumberStyles.None, CultureInfo.InvariantCulture, out int quantity) && Set(() => mPiece.Quantity = quantity);
                    case "WEIGHT":
                        return fields.Length == 1 && Number(fields[0], out double weight) && Set(() => mPiece.Weight = weight);
                    case "AREA":
                        return fields.Length == 1 && Number(fields[0], out double area) && Set(() => mPiece.Area = area);
                    case "MITRES":
                        return ReadMitres(fields);
                    case "MEMBER":
                        return fields.Length == 1 && Flag(fields[0], out bool member) && Set(() => mPiece.Member = member);
                    case "XREVERSED":
                        return fields.Length == 1 && Flag(fields[0], out bool reversed) && Set(() => mPiece.HolesXReversed = reversed);
                    case "ORDER":
                        return Set(() => mPiece.OrderIdentification = rest);
                    case "DRAWING":
                        return Set(() => mPiece.DrawingIdentification = rest);
                    case "PHASE":
                        return Set(() => mPiece.PhaseIdentification = rest);
                    case "PIECE":
                        return Set(() => mPiece.PieceIdentification = rest);
                    case "ATTRIBUTE":
                        return Set(() => mPiece.UserAttributes.Add(rest));
                    case "HOLE":
                        return ReadHole(fields);
                    case "HOLEGROUP":
                        return ReadHoleGroup(fields);
                    case "PROFILE":
                        return ReadProfile(fields);
                    case "POINT":
                        return ReadPoint(fields);
                    case "BEND":
                        return ReadBend(fields);
                    case "FITTING":
                        return ReadFitting(fields);
                    case "SCRIBE":
                        return ReadScribe(fields);
                    case "FITTINGGROUP":
                        return ReadFittingGroup(fields);
                    case "SLINE":
                        return ReadSLine(fields);
                    case "SLPOINT":
                        return ReadSLPoint(fields);
                    default:
                        return false;
                }
            }

            /// <summary>Puts the groups' members in, now that all holes and fittings are read.</summary>
            public bool Finish()
            {
                foreach ((HoleGroup group, List<int> numbers) in mHoleGroups)
                {
                    if (numbers.Any(number => number < 1 || number > mPiece.HoleList.Count))
                    {
                        return false;
                    }

                    group.Holes.AddRange(numbers.Select(number => mPiece.HoleList[number - 1]));
                    mPiece.HoleGroups.Add(group);
                }

                foreach ((FittingGroup group, List<int> numbers) in mFittingGroups)
                {
                    if (numbers.Any(number => number < 1 || number > mPiece.Fittings.Count))
                    {
                        return false;
                    }

                    group.Fittings.AddRange(numbers.Select(number => mPiece.Fittings[number - 1]));
                    mPiece.FittingGroups.Add(group);
                }

                return mMarkRead;
            }

            private bool ReadSection(string[] fields)
            {
                double[] values = new double[fields.Length - 2 > 0 ? fields.Length - 2 : 0];
                if (fields.Length < 7 || !Numbers(fields.Skip(2), values))
                {
                    return false;
                }

                Section section = mPiece.Section;
                section.Shape = fields[0].ToUpperInvariant();
                section.StockSize = fields[1];
                (section.Depth, section.Width, section.FlangeThickness, section.WebThickness, section.RootRadius) = (values[0], values[1], values[2], values[3], values[4]);
                section.Parameters.Clear();
                section.Parameters.AddRange(values.Skip(5));
                return true;
            }

            private bool ReadMitres(string[] fields)
            {
                double[] values = new double[4];
                if (fields.Length != 4 || !Numbers(fields, values))
                {
                    return false;
                }

                (mPiece.WebMitres[0], mPiece.WebMitres[1], mPiece.FlangeMitres[0], mPiece.FlangeMitres[1]) = (values[0], values[1], values[2], values[3]);
                return true;
            }

            private bool ReadHole(string[] fields)
            {
                double[] values = new double[3];
                if (fields.Length < 4 || !EnumTryParse(fields[0], out Face face) || !Numbers(fields.Skip(1).Take(3), values))
                {
                    return false;
                }

                Hole hole = new Hole { Face = face, X = values[0], Y = values[1], Diameter = values[2], ToolType = ToolType.Round, ParentPiece = mPiece };
                foreach (string option in fields.Skip(4))
                {
                    if (!Option(option, out string key, out string value) || !ReadHoleOption(hole, key, value))
                    {
                        return false;
                    }
                }

                hole.IsSlot = hole.SlotLength > 0;
                mPiece.HoleList.Add(hole);
                return true;
            }

            private static bool ReadHoleOption(Hole hole, string key, string value)
            {
                double number;
                switch (key)
                {
                    case "tool":
                        return EnumTryParse(value, out ToolType tool) && Set(() => hole.ToolType = tool);
                    case "slot":
                        return Number(value, out number) && Set(() => hole.SlotLength = number);
                    case "height":
                        return Number(value, out number) && Set(() => hole.SlotHeight = number);
                    case "angle":
                        return Number(value, out number) && Set(() => hole.SlotAngle = number);
                    case "depth":
                        return Number(value, out number) && Set(() => hole.Depth = number);
                    case "head":
                        return Number(value, out number) && Set(() => hole.HeadDiameter = number);
                    case "csangle":
                        return Number(value, out number) && Set(() => hole.CounterSunkAngle = number);
                    case "code":
                        return value.Length == 1 && Set(() => hole.HoleCode = value[0]);
                    case "ref":
                        return EnumTryParse(value, out DimensionReference reference) && Set(() => hole.DimReference = reference);
                    case "virtual":
                        return Flag(value, out bool isVirtual) && Set(() => hole.IsVirtual = isVirtual);
                    default:
                        return false;
                }
            }

            private bool ReadHoleGroup(string[] fields)
            {
                List<int> numbers = new List<int>();
                if (fields.Length < 2 || !EnumTryParse(fields[0], out HoleGroup.GroupType type) || !Counts(fields.Skip(1), numbers))
                {
                    return false;
                }

                mHoleGroups.Add((new HoleGroup { TypeOfGroup = type }, numbers));
                return true;
            }

            private bool ReadProfile(string[] fields)
            {
                if (fields.Length != 2 || !EnumTryParse(fields[0], out Profile.ProfileType type) || !EnumTryParse(fields[1], out Face face))
                {
                    return false;
                }

                mProfile = new Profile { ProfileTypeSetting = type, Face = face };
                mScribe = null;
                mPiece.Profiles.Add(mProfile);
                return true;
            }

            private bool ReadPoint(string[] fields)
            {
                double[] values = new double[2];
                if (fields.Length < 2 || !Numbers(fields.Take(2), values))
                {
                    return false;
                }

                if (mScribe != null)
                {
                    mScribe.Points.Add(new Pair(values[0], values[1]));
                    return fields.Length == 2;
                }

                if (mProfile is null)
                {
                    return false;
                }

                ProfilePoint point = new ProfilePoint { X = values[0], Y = values[1] };
                foreach (string option in fields.Skip(2))
                {
                    if (!Option(option, out string key, out string value) || !ReadPointOption(point, key, value))
                    {
                        return false;
                    }
                }

                mProfile.ProfilePoints.Add(point);
                return true;
            }

            private static bool ReadPointOption(ProfilePoint point, string key, string value)
            {
                switch (key)
                {
                    case "r":
                        return Number(value, out double radius) && Set(() => point.Radius = radius);
                    case "b1":
                        return Bevel(value, out Pair first) && Set(() => point.FirstBevel = first);
                    case "b2":
                        return Bevel(value, out Pair second) && Set(() => point.SecondBevel = second);
                    case "ref":
                        return EnumTryParse(value, out DimensionReference reference) && Set(() => point.DstvDimensionalReference = reference);
                    default:
                        return false;
                }
            }

            private bool ReadBend(string[] fields)
            {
                double[] values = new double[6];
                if (fields.Length != 6 || !Numbers(fields, values))
                {
                    return false;
                }

                mPiece.Bends.Add(new Bend
                {
                    BendAxisStart = new Pair(values[0], values[1]),
                    BendAxisEnd = new Pair(values[2], values[3]),
                    BendAngle = values[4],
                    BendRadius = values[5],
                });
                return true;
            }

            private bool ReadFitting(string[] fields)
            {
                double[] values = new double[4];
                if (fields.Length < 6 || !EnumTryParse(fields[0], out Fitting.ProfileMarkType type) || !EnumTryParse(fields[1], out Face face) || !Numbers(fields.Skip(2).Take(4), values))
                {
                    return false;
                }

                Fitting fitting = new Fitting { TypeOfProfileMark = type, Face = face, X = values[0], Y = values[1], Height = values[2], Angle = values[3] };
                foreach (string option in fields.Skip(6))
                {
                    if (!Option(option, out string key, out string value))
                    {
                        return false;
                    }

                    if (key == "ref" && EnumTryParse(value, out DimensionReference reference))
                    {
                        fitting.DstvDimensionalReference = reference;
                    }
                    else if (key == "name" && value.Length > 0)
                    {
                        fitting.MarkName = value;
                    }
                    else
                    {
                        return false;
                    }
                }

                mPiece.Fittings.Add(fitting);
                return true;
            }

            private bool ReadScribe(string[] fields)
            {
                if (mPiece.Fittings.Count == 0 || fields.Length != 2 || !EnumTryParse(fields[0], out Face face) || !EnumTryParse(fields[1], out DimensionReference reference))
                {
                    return false;
                }

                mScribe = new ScribeContour { Face = face, DstvDimensionalReference = reference, ParentPiece = mPiece };
                mProfile = null;
                mPiece.Fittings[mPiece.Fittings.Count - 1].Contours.Add(mScribe);
                return true;
            }

            private bool ReadFittingGroup(string[] fields)
            {
                if (fields.Length < 1 || !EnumTryParse(fields[0], out FittingGroup.GroupType type))
                {
                    return false;
                }

                int guids = type == FittingGroup.GroupType.WeldMarking ? 3 : 2;
                List<int> numbers = new List<int>();
                if (fields.Length < 2 + guids || !Counts(fields.Skip(1 + guids), numbers))
                {
                    return false;
                }

                object data = type == FittingGroup.GroupType.WeldMarking
                    ? new FittingGroupWeldMarkingData { WeldGuid = fields[1], PrimaryGuid = fields[2], SecondaryGuid = fields[3] }
                    : (object)new FittingGroupLayoutMarkingData { PrimaryGuid = fields[1], SecondaryGuid = fields[2] };
                mFittingGroups.Add((new FittingGroup { TypeOfGroup = type, Data = data }, numbers));
                return true;
            }

            private bool ReadSLine(string[] fields)
            {
                if (fields.Length != 1 || !EnumTryParse(fields[0], out Face face))
                {
                    return false;
                }

                mSLine = new SLPolyLine { Face = face };
                mPiece.SLPolyLines.Add(mSLine);
                return true;
            }

            private bool ReadSLPoint(string[] fields)
            {
                double[] values = new double[3];
                if (mSLine is null || fields.Length != 6 || !EnumTryParse(fields[0], out Face face) || !Numbers(new[] { fields[1], fields[2], fields[5] }, values)
                    || !EnumTryParse(fields[3], out DimensionReference reference))
                {
                    return false;
                }

                bool full = string.Equals(fields[4], "Full", StringComparison.OrdinalIgnoreCase);
                if (!full && !string.Equals(fields[4], "Low", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                mSLine.SLPoints.Add(new SLPoint { Face = face, Point = new Pair(values[0], values[1]), DimRef = reference, FullPower = full, Radius = values[2] });
                return true;
            }

            /// <summary>Runs a setter inside a condition chain.</summary>
            private static bool Set(Action set)
            {
                set();
                return true;
            }

            private static bool Number(string text, out double value)
            {
                return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && !double.IsNaN(value) && !double.IsInfinity(value);
            }

            private static bool Numbers(IEnumerable<string> texts, double[] values)
            {
                int ii = 0;
                foreach (string text in texts)
                {
                    if (ii >= values.Length || !Number(text, out values[ii]))
                    {
                        return false;
                    }

                    ++ii;
                }

                return ii == values.Length;
            }

            /// <summary>Item numbers counted from 1.</summary>
            private static bool Counts(IEnumerable<string> texts, List<int> numbers)
            {
                foreach (string text in texts)
                {
                    if (!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out int number) || number < 1)
                    {
                        return false;
                    }

                    numbers.Add(number);
                }

                return numbers.Count > 0;
            }

            private static bool Flag(string text, out bool value)
            {
                value = text == "1";
                return text == "0" || text == "1";
            }

            /// <summary>key=value, the key in lower case.</summary>
            private static bool Option(string text, out string key, out string value)
            {
                int equals = text.IndexOf('=');
                key = equals > 0 ? text.Substring(0, equals).ToLowerInvariant() : string.Empty;
                value = equals > 0 ? text.Substring(equals + 1) : string.Empty;
                return equals > 0;
            }

            /// <summary>angle,height.</summary>
            private static bool Bevel(string text, out Pair bevel)
            {
                double[] values = new double[2];
                bool ok = Numbers(text.Split(','), values);
                bevel = new Pair(values[0], values[1]);
                return ok;
            }
        }
    }
}
