// Stand-in for the maker's TALLENEX.DSTV library: writes the blocks of a DstvData as an NC1 file.
//
// Layout, in this order (lines end with "\n"; figures right-aligned in columns 10 wide):
//   ** CamDstv {version}, then the header comments        only where comments is on
//   ST  then 25 lines, each "  " + value: order, drawing, phase, piece, steel quality, quantity,
//       profile name, profile code, length (piece or saw length), saw length, profile height,
//       flange width, flange thickness, web thickness, root radius, weight per metre,
//       painting surface, web start/end mitre, flange start/end mitre, 4 lines of text information
//   AK  one block per outer contour, IK one per inner contour; a line per point:
//       face, x+reference, y+notch, radius [, weld prep angle1, height1, angle2, height2]
//   BO  face, x+reference, y, diameter+hole type, depth [, l, slot width, height, angle] [, countersink angle]
//   SI  face, x+reference, y, text angle, text height+r, text
//   KO  one block per scribed mark: a line EtP or Gen, then a line per point: face, x, y
//   KA  start x, start y, end x, end y, bend angle, bend radius
//   SL  one block per slot line; a line per point: face, x+reference, y, radius, f (full) or l (low power)
//   **  one line per comment block: its type [, its guids], then "** " + the line of each of its items
//       (a hole its BO line, a stamp its SI line, a scribed mark "KO", its mark type and point count)
//   EN
// Letters: faces v front, h back, o top, u bottom, ? unassigned.
//   Reference after x: m center, e left edge, w left web face, f left flange face, o x/y origin, r end x/y origin.
//   Notch after y: w weld notch, t tangent notch, blank for a point.
//   Hole type after the diameter: s countersunk, g right-hand thread, h left-hand thread, m pop mark,
//   blank for a drill (a blind drill has a depth).
// Lengths in mm with 2 decimals, or in inches with 3 decimals where not metric;
// angles with the asked decimals (0 to 3); weight and painting surface with 3 decimals, never converted.
using System;
using System.Globalization;
using System.IO;
using TALLENEX.StruCam;

namespace TALLENEX.DSTV
{
    public partial class DstvData
    {
        private const int Width = 10;

        private bool mMetric;
        private int mAngleDecimals;

        /// <summary>Writes the blocks as an NC1 file, replacing any file of that name.</summary>
        public void Write(string fileName, bool metric, bool comments, LengthSettings.LengthOutput lengthOutput, int angleDecimals, string version)
        {
            mMetric = metric;
            mAngleDecimals = Math.Max(0, Math.Min(3, angleDecimals));

            using (StreamWriter writer = new StreamWriter(fileName, false))
            {
                writer.NewLine = "\n";
                if (comments)
                {
                    writer.WriteLine("** CamDstv " + version);
                    foreach (string comment in HeaderComments)
                    {
                        writer.WriteLine(comment);
                    }
                }

                WriteHeader(writer, lengthOutput);

                foreach (DstvContour contour in ExternalContours)
                {
                    WriteBlock(writer, "AK", contour);
                }

                foreach (DstvContour contour in InternalContours)
                {
                    WriteBlock(writer, "IK", contour);
                }

                if (Holes.Count > 0)
                {
                    writer.WriteLine("BO");
                    foreach (DstvHole hole in Holes)
                    {
                        writer.WriteLine("  " + HoleLine(hole));
                    }
                }

                if (StampLists.Count > 0)
                {
                    writer.WriteLine("SI");
                    foreach (DstvStamp stamp in StampLists)
                    {
                        writer.WriteLine("  " + StampLine(stamp));
                    }
                }

                foreach (DstvScribeContour contour in MarkContours)
                {
                    writer.WriteLine("KO");
                    writer.WriteLine("  " + contour.TypeOfMark);
                    foreach (DstvScribePoint point in contour.MarkPoint)
                    {
                        writer.WriteLine("  " + FaceLetter(contour.Face) + Length(point.X) + Length(point.Y));
                    }
                }

                if (BendLines.Count > 0)
                {
                    writer.WriteLine("KA");
                    foreach (DstvBend bend in BendLines)
                    {
                        writer.WriteLine("  " + Length(bend.XBendAxisStart) + Length(bend.YBendAxisStart) + Length(bend.XBendAxisEnd)
                            + Length(bend.YBendAxisEnd) + Angle(bend.BendAngle) + Length(bend.BendRadius));
                    }
                }

                foreach (DstvSLPolyLine slotLine in SlotLines)
                {
                    writer.WriteLine("SL");
                    foreach (DstvSLPoint point in slotLine.CutPoint)
                    {
                        writer.WriteLine("  " + FaceLetter(point.Face) + Length(point.X) + ReferenceLetter(point.DimensionReference) + Length(point.Y)
                            + Length(point.Radius) + (point.Power == DstvUtility.SLPowerCode.Full ? " f" : " l"));
                    }
                }

                foreach (DstvCommentBlock block in CommentBlocks)
                {
                    WriteCommentBlock(writer, block);
                }

                writer.WriteLine("EN");
            }
        }

        private void WriteHeader(StreamWriter writer, LengthSettings.LengthOutput lengthOutput)
        {
            DstvHeader header = Header;
            double length = lengthOutput == LengthSettings.LengthOutput.PieceLength ? header.Length : header.SawLength;
            string[] lines =
            {
                header.OrderIdentification, header.DrawingIdentification, header.PhaseIdentification, header.PieceIdentification,
                header.SteelQuality, header.Quantity.ToString(CultureInfo.InvariantCulture), header.ProfileName,
                DstvUtility.ProfileCode(header.Shape), Figure(length), Figure(header.SawLength), Figure(header.ProfileHeight),
                Figure(header.FlangeWidth), Figure(header.FlangeThickness), Figure(header.WebThickness), Figure(header.RootRadius),
                Round(header.WeightPerMetre, 3), Round(header.PaintingSurface, 3), AngleFigure(header.WebStartMitre),
                AngleFigure(header.WebEndMitre), AngleFigure(header.FlangeStartMitre), AngleFigure(header.FlangeEndMitre),
                header.TextInformation[0], header.TextInformation[1], header.TextInformation[2], header.TextInformation[3],
            };

            writer.WriteLine("ST");
            foreach (string line in lines)
            {
                writer.WriteLine("  " + line);
            }
        }

        private void WriteBlock(StreamWriter writer, string letters, DstvContour contour)
        {
            writer.WriteLine(letters);
            foreach (DstvContourPoint point in contour.ContourPoints)
            {
                string line = FaceLetter(point.Face) + Length(point.X) + ReferenceLetter(point.DimensionReference) + Length(point.Y)
                    + NotchLetter(point.Notch) + Length(point.Radius);
                if (point.WeldPrepAngle1 != 0 || point.WeldPrepHeight1 != 0 || point.WeldPrepAngle2 != 0 || point.WeldPrepHeight2 != 0)
                {
                    line += Angle(point.WeldPrepAngle1) + Length(point.WeldPrepHeight1) + Angle(point.WeldPrepAngle2) + Length(point.WeldPrepHeight2);
                }

                writer.WriteLine("  " + line);
            }
        }

        private void WriteCommentBlock(StreamWriter writer, DstvCommentBlock block)
        {
            string guids = string.Empty;
            if (block.BlockData is DstvCommentWeldMarkingData weld)
            {
                guids = " " + weld.WeldGuid + " " + weld.PrimaryGuid + " " + weld.SecondaryGuid;
            }
            else if (block.BlockData is DstvCommentLayoutMarkingData layout)
            {
                guids = " " + layout.PrimaryGuid + " " + layout.SecondaryGuid;
            }

            writer.WriteLine("** " + block.TypeOfBlock + guids);
            foreach (object item in block.ItemsInBlock)
            {
                string line = item switch
                {
                    DstvHole hole => HoleLine(hole),
                    DstvStamp stamp => StampLine(stamp),
                    DstvScribeContour contour => "KO " + contour.TypeOfMark + " " + contour.MarkPoint.Count,
                    _ => null,
                };
                if (line != null)
                {
                    writer.WriteLine("** " + line);
                }
            }
        }

        /// <summary>A BO line, without its indent.</summary>
        private string HoleLine(DstvHole hole)
        {
            string line = FaceLetter(hole.Face) + Length(hole.X) + ReferenceLetter(hole.DimensionReference) + Length(hole.Y)
                + Length(hole.Diameter) + HoleTypeLetter(hole.TypeOfHole) + Length(hole.Depth);
            if (hole.IsASlot)
            {
                line += " l" + Length(hole.SlotWidth) + Length(hole.SlotHeight) + Angle(hole.Angle);
            }

            if (hole.TypeOfHole == DstvHole.HoleType.Countersunk)
            {
                line += Angle(hole.CounterSunkAngle != 0 ? hole.CounterSunkAngle : hole.Angle);
            }

            return line;
        }

        /// <summary>An SI line, without its indent.</summary>
        private string StampLine(DstvStamp stamp)
        {
            return FaceLetter(stamp.Face) + Length(stamp.X) + ReferenceLetter(stamp.DimensionReference) + Length(stamp.Y)
                + Angle(stamp.TextAngle) + Length(stamp.TextHeight) + "r " + stamp.Text;
        }

        private static string FaceLetter(Face face)
        {
            return face switch
            {
                Face.Fron => "v",
                Face.Back => "h",
                Face.Top => "o",
                Face.Bott => "u",
                _ => "?",
            };
        }

        private static string ReferenceLetter(DimensionReference reference)
        {
            return reference switch
            {
                DimensionReference.Center => "m",
                DimensionReference.LEFTEDGE => "e",
                DimensionReference.LEFTWEBFACE => "w",
                DimensionReference.LEFTFLANGEFACE => "f",
                DimensionReference.XOriginYOrigin => "o",
                DimensionReference.EndXOriginYOrigin => "r",
                _ => "?",
            };
        }

        /// <summary>The notch letter, or a blank that keeps the columns in line.</summary>
        private static string NotchLetter(DstvUtility.NotchType notch)
        {
            return notch switch
            {
                DstvUtility.NotchType.LWeldNotch => "w",
                DstvUtility.NotchType.TangentNotch => "t",
                _ => " ",
            };
        }

        /// <summary>The hole type letter, or a blank (drill, blind drill) that keeps the columns in line.</summary>
        private static string HoleTypeLetter(DstvHole.HoleType type)
        {
            return type switch
            {
                DstvHole.HoleType.Countersunk => "s",
                DstvHole.HoleType.RightHandThread => "g",
                DstvHole.HoleType.LeftHandThread => "h",
                DstvHole.HoleType.PopMark => "m",
                _ => " ",
            };
        }

        /// <summary>A length in mm (2 decimals) or inches (3 decimals), not aligned.</summary>
        private string Figure(double millimetres)
        {
            return mMetric ? Round(millimetres, 2) : Round(millimetres / 25.4, 3);
        }

        private string AngleFigure(double degrees)
        {
            return Round(degrees, mAngleDecimals);
        }

        /// <summary>A length, right-aligned in its column.</summary>
        private string Length(double millimetres)
        {
            return Figure(millimetres).PadLeft(Width);
        }

        /// <summary>An angle, right-aligned in its column.</summary>
        private string Angle(double degrees)
        {
            return AngleFigure(degrees).PadLeft(Width);
        }

        /// <summary>The value with that many decimals; rounding away from zero, and never "-0.00".</summary>
        private static string Round(double value, int decimals)
        {
            return (Math.Round(value, decimals, MidpointRounding.AwayFromZero) + 0.0).ToString("F" + decimals, CultureInfo.InvariantCulture);
        }
    }
}
