// Stand-in for the host's TALLENEX.StruCam library: fittings (scribed marks with their contours and mark names) and their groups.
using System.Collections.Generic;
using System.Linq;
using TALLENEX.DSTV;

namespace TALLENEX.StruCam
{
    /// <summary>A polyline on one face of a piece.</summary>
    public class Contour
    {
        public Face Face { get; set; }
        public Face WorldFace => Face;
        public DimensionReference DstvDimensionalReference { get; set; }
        public List<Pair> Points { get; } = new List<Pair>();
        public Piece ParentPiece { get; set; }

        /// <summary>Mirrors the points across the face: y → face width − y (the section's Depth on Fron and Back, Width on Top and Bott); reverses their order where reverseOrder.</summary>
        public void FlipInFaceYAxis(bool reverseOrder)
        {
            if (ParentPiece is null)
            {
                throw new System.InvalidOperationException("The contour has no parent piece to take the face width from.");
            }

            double width = ParentPiece.FaceWidth(Face);
            List<Pair> flipped = Points.Select(point => new Pair(point.X, width - point.Y)).ToList();
            if (reverseOrder)
            {
                flipped.Reverse();
            }

            Points.Clear();
            Points.AddRange(flipped);
        }

        public List<DstvScribePoint> ToListOfDstvScribePoints()
        {
            return Points.Select(point => new DstvScribePoint { X = point.X, Y = point.Y }).ToList();
        }
    }

    public class ScribeContour : Contour
    {
    }

    /// <summary>A scribed mark: its contours, and a mark name stamped at X, Y with a text height and angle.</summary>
    public class Fitting
    {
        public enum ProfileMarkType { Extract, General }

        public ProfileMarkType TypeOfProfileMark { get; set; }
        public List<ScribeContour> Contours { get; } = new List<ScribeContour>();
        public string MarkName { get; set; } = string.Empty;
        public DimensionReference? DstvDimensionalReference { get; set; }
        public Face Face { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Height { get; set; }
        public double Angle { get; set; }
    }

    /// <summary>Fittings that belong together: a weld's marking or a layout marking; Data holds the guids.</summary>
    public class FittingGroup
    {
        public enum GroupType { WeldMarking, LayoutMarking }

        public GroupType TypeOfGroup { get; set; }
        public object Data { get; set; }
        public List<Fitting> Fittings { get; } = new List<Fitting>();
    }

    public class FittingGroupWeldMarkingData
    {
        public string WeldGuid { get; set; } = string.Empty;
        public string PrimaryGuid { get; set; } = string.Empty;
        public string SecondaryGuid { get; set; } = string.Empty;
    }

    public class FittingGroupLayoutMarkingData
    {
        public string PrimaryGuid { get; set; } = string.Empty;
        public string SecondaryGuid { get; set; } = string.Empty;
    }
}
