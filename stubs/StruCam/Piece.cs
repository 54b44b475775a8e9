// Stand-in for the host's TALLENEX.StruCam library: a piece (mark) with its section, holes, bends and slot lines, and the moves that turn it over.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TALLENEX.StruCam
{
    /// <summary>A section: its shape code (UB, RSA, PLT, …), stock size and dimensions in mm.</summary>
    public class Section
    {
        public string Shape { get; set; } = string.Empty;
        public string StockSize { get; set; } = string.Empty;
        public double Depth { get; set; }
        public double Width { get; set; }
        public double FlangeThickness { get; set; }
        public double WebThickness { get; set; }
        public double RootRadius { get; set; }
        public List<double> Parameters { get; } = new List<double>();
    }

    /// <summary>
    /// A hole, slot, countersink, thread, pop mark or stamp position on a face. A slot (IsSlot) starts at X, Y and runs
    /// SlotLength at SlotAngle (degrees from the X axis). The World values are the ones the NC file takes.
    /// </summary>
    public class Hole
    {
        public double X { get; set; }
        public double Y { get; set; }
        public Face Face { get; set; }
        public double Diameter { get; set; }
        public double SlotLength { get; set; }
        public double SlotHeight { get; set; }
        public double SlotAngle { get; set; }
        public bool IsSlot { get; set; }
        public bool IsVirtual { get; set; }
        public ToolType ToolType { get; set; }
        public char HoleCode { get; set; } = ' ';
        public DimensionReference? DimReference { get; set; }
        public double? Depth { get; set; }
        public double? HeadDiameter { get; set; }
        public double CounterSunkAngle { get; set; }
        public Piece ParentPiece { get; set; }

        private bool XReversed => ParentPiece != null && ParentPiece.HolesXReversed;

        public double WorldX => XReversed ? ParentPiece.Length - X : X;
        public double WorldY => Y;
        public Face WorldFace => Face;
        public double WorldSlotAngle => XReversed ? 180 - SlotAngle : SlotAngle;
    }

    public class HoleGroup
    {
        public enum GroupType { Group, ConnectCombing }

        public GroupType TypeOfGroup { get; set; }
        public List<Hole> Holes { get; } = new List<Hole>();
    }

    /// <summary>A bend of a plate: its axis on face Fron, angle (degrees) and inner radius.</summary>
    public class Bend
    {
        public Pair BendAxisStart { get; set; }
        public Pair BendAxisEnd { get; set; }
        public double BendAngle { get; set; }
        public double BendRadius { get; set; }
    }

    /// <summary>A slot line: a cut along points, each at full or low power.</summary>
    public class SLPolyLine
    {
        public Face Face { get; set; }
        public List<SLPoint> SLPoints { get; } = new List<SLPoint>();
    }

    public class SLPoint
    {
        public Face Face { get; set; }
        public Pair Point { get; set; }
        public DimensionReference DimRef { get; set; }
        public bool FullPower { get; set; }
        public double Radius { get; set; }
    }

    /// <summary>
    /// A piece: X runs along the length from the start end, Y across the face from 0 to the face's width
    /// (the section's Depth on Fron and Back, its Width on Top and Bott). Mitres are in degrees, [0] start, [1] end.
    /// </summary>
    public class Piece
    {
        public string Mark { get; set; } = string.Empty;
        public string Grade { get; set; } = string.Empty;
        public int Quantity { get; set; } = 1;
        public double Length { get; set; }
        public double Weight { get; set; }
        public double Area { get; set; }
        public bool Member { get; set; }
        public string OrderIdentification { get; set; } = string.Empty;
        public string DrawingIdentification { get; set; } = string.Empty;
        public string PhaseIdentification { get; set; } = string.Empty;
        public string PieceIdentification { get; set; } = string.Empty;
        public List<string> UserAttributes { get; } = new List<string>();
        public double[] WebMitres { get; } = new double[2];
        public double[] FlangeMitres { get; } = new double[2];
        public Section Section { get; } = new Section();
        public Section PieceSection => Section;
        public List<Hole> HoleList { get; } = new List<Hole>();
        public List<HoleGroup> HoleGroups { get; } = new List<HoleGroup>();
        public List<Profile> Profiles { get; } = new List<Profile>();
        public List<Bend> Bends { get; } = new List<Bend>();
        public List<Fitting> Fittings { get; } = new List<Fitting>();
        public List<FittingGroup> FittingGroups { get; } = new List<FittingGroup>();
        public List<SLPolyLine> SLPolyLines { get; } = new List<SLPolyLine>();
        public bool HolesXReversed { get; set; }
        public string CurrentTopViewFace { get; set; } = string.Empty;

        public bool IsAPlate() => IsShape("PLT", "FLT", "FLAT");

        public bool IsAChannel() => IsShape("PFC", "RSC");

        public bool IsATee() => IsShape("TEE");

        public bool IsAAngle() => IsShape("RSA");

        /// <summary>The saw length: Length plus, at each end, the larger of Depth·|tan(web mitre)| and Width·|tan(flange mitre)|.</summary>
        public double ExtendedLength()
        {
            return Length + MitreAllowance(0) + MitreAllowance(1);
        }

        /// <summary>The template with %MODEL replaced by the model's name (the last folder of modelName) and %MARK by Mark; empty for no template.</summary>
        public string GetTextFromTextTemplate(string template, string modelName, bool metric)
        {
            if (template is null)
            {
                return string.Empty;
            }

            string folder = (modelName ?? string.Empty).TrimEnd('/', '\\');
            string model = folder.Substring(folder.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            return Regex.Replace(template, "%MODEL|%MARK", match => match.Value == "%MODEL" ? model : Mark ?? string.Empty);
        }

        /// <summary>
        /// Turns the piece end for end about the vertical axis: x → Length − x, Fron ↔ Back, y → Width − y on Top and Bott
        /// (Fron and Back keep y); the start and end mitres swap.
        /// </summary>
        public void FlipH()
        {
            double length = Length;
            double width = Section.Width;
            MapAll((face, point) => (SwapFrontBack(face), new Pair(length - point.X, IsFlange(face) ? width - point.Y : point.Y)));
            SwapMitreEnds();
        }

        /// <summary>Turns the piece upside down about its length axis: Fron ↔ Back, Top ↔ Bott, y → face width − y on every face; x stays.</summary>
        public void FlipV()
        {
            MapAll((face, point) => (SwapTopBottom(SwapFrontBack(face)), new Pair(point.X, FaceWidth(face) - point.Y)));
        }

        /// <summary>Turns the piece about its transverse axis: x → Length − x, Top ↔ Bott, y → Depth − y on Fron and Back; the start and end mitres swap.</summary>
        public void RotateV()
        {
            double length = Length;
            double depth = Section.Depth;
            MapAll((face, point) => (SwapTopBottom(face), new Pair(length - point.X, IsFlange(face) ? point.Y : depth - point.Y)));
            SwapMitreEnds();
        }

        /// <summary>
        /// Turns a plate 90° in its own plane: anticlockwise (x, y) → (Depth − y, x), clockwise (x, y) → (y, Length − x);
        /// then Length and the section's Depth swap. Faces stay.
        /// </summary>
        public void Rotate(bool clockwise)
        {
            double length = Length;
            double depth = Section.Depth;
            MapAll((face, point) => (face, clockwise ? new Pair(point.Y, length - point.X) : new Pair(depth - point.Y, point.X)));
            Length = depth;
            Section.Depth = length;
        }

        /// <summary>The width of a face: the section's Width on Top and Bott, its Depth on the others.</summary>
        internal double FaceWidth(Face face) => IsFlange(face) ? Section.Width : Section.Depth;

        private bool IsShape(params string[] shapes) => Array.Exists(shapes, shape => string.Equals(shape, Section.Shape, StringComparison.OrdinalIgnoreCase));

        private double MitreAllowance(int end)
        {
            double web = Section.Depth * Math.Abs(Math.Tan(WebMitres[end] * Math.PI / 180));
            double flange = Section.Width * Math.Abs(Math.Tan(FlangeMitres[end] * Math.PI / 180));
            return Math.Max(web, flange);
        }

        private void SwapMitreEnds()
        {
            (WebMitres[0], WebMitres[1]) = (WebMitres[1], WebMitres[0]);
            (FlangeMitres[0], FlangeMitres[1]) = (FlangeMitres[1], FlangeMitres[0]);
        }

        private static bool IsFlange(Face face) => face == Face.Top || face == Face.Bott;

        private static Face SwapFrontBack(Face face) => face == Face.Fron ? Face.Back : face == Face.Back ? Face.Fron : face;

        private static Face SwapTopBottom(Face face) => face == Face.Top ? Face.Bott : face == Face.Bott ? Face.Top : face;

        /// <summary>
        /// Applies one mapping of (face, point) to everything on the piece: holes, profiles, fittings and their contours,
        /// slot lines and bend axes (on Fron). Angles follow the mapped direction; where the mapping mirrors a face,
        /// arc radii change sign so that each arc keeps its shape.
        /// </summary>
        private void MapAll(Func<Face, Pair, (Face Face, Pair Point)> map)
        {
            foreach (Hole hole in HoleList)
            {
                Pair at = new Pair(hole.X, hole.Y);
                hole.SlotAngle = MapAngle(map, hole.Face, at, hole.SlotAngle);
                (Face face, Pair point) = map(hole.Face, at);
                (hole.Face, hole.X, hole.Y) = (face, point.X, point.Y);
            }

            foreach (Profile profile in Profiles)
            {
                bool mirror = IsMirror(map, profile.Face);
                foreach (ProfilePoint profilePoint in profile.ProfilePoints)
                {
                    Pair point = map(profile.Face, new Pair(profilePoint.X, profilePoint.Y)).Point;
                    (profilePoint.X, profilePoint.Y) = (point.X, point.Y);
                    profilePoint.Radius = mirror && profilePoint.Radius != 0 ? -profilePoint.Radius : profilePoint.Radius;
                }

                profile.Face = map(profile.Face, default).Face;
            }

            foreach (Fitting fitting in Fittings)
            {
                Pair at = new Pair(fitting.X, fitting.Y);
                fitting.Angle = MapAngle(map, fitting.Face, at, fitting.Angle);
                (Face face, Pair point) = map(fitting.Face, at);
                (fitting.Face, fitting.X, fitting.Y) = (face, point.X, point.Y);
                foreach (ScribeContour contour in fitting.Contours)
                {
                    Face contourFace = contour.Face;
                    for (int ii = 0; ii < contour.Points.Count; ++ii)
                    {
                        contour.Points[ii] = map(contourFace, contour.Points[ii]).Point;
                    }

                    contour.Face = map(contourFace, default).Face;
                }
            }

            foreach (SLPolyLine polyLine in SLPolyLines)
            {
                polyLine.Face = map(polyLine.Face, default).Face;
                foreach (SLPoint slPoint in polyLine.SLPoints)
                {
                    bool mirror = IsMirror(map, slPoint.Face);
                    (slPoint.Face, slPoint.Point) = map(slPoint.Face, slPoint.Point);
                    slPoint.Radius = mirror && slPoint.Radius != 0 ? -slPoint.Radius : slPoint.Radius;
                }
            }

            foreach (Bend bend in Bends)
            {
                bend.BendAxisStart = map(Face.Fron, bend.BendAxisStart).Point;
                bend.BendAxisEnd = map(Face.Fron, bend.BendAxisEnd).Point;
            }
        }

        /// <summary>The angle (degrees, −180..180) of the direction at point after the mapping.</summary>
        private static double MapAngle(Func<Face, Pair, (Face Face, Pair Point)> map, Face face, Pair point, double degrees)
        {
            double radians = degrees * Math.PI / 180;
            Pair direction = map(face, point + new Pair(Math.Cos(radians), Math.Sin(radians))).Point - map(face, point).Point;
            double angle = Math.Round(Math.Atan2(direction.Y, direction.X) * 180 / Math.PI, 9);
            return angle == 0 ? 0 : angle;
        }

        /// <summary>Whether the mapping turns the face's plane over (a mirror image), so that clockwise becomes anticlockwise.</summary>
        private static bool IsMirror(Func<Face, Pair, (Face Face, Pair Point)> map, Face face)
        {
            Pair origin = map(face, new Pair(0, 0)).Point;
            return Geometry.Cross(map(face, new Pair(1, 0)).Point - origin, map(face, new Pair(0, 1)).Point - origin) < 0;
        }
    }
}
