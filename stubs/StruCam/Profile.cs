// Stand-in for the host's TALLENEX.StruCam library: profiles (outer, inner and stamp contours on a face) and their points.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TALLENEX.StruCam
{
    /// <summary>
    /// A corner of a profile. Radius, FirstBevel and SecondBevel belong to the segment from this point to the next:
    /// Radius 0 is a straight line, else the minor arc of |Radius| with its centre left of the chord where positive
    /// (anticlockwise), right where negative (clockwise). A bevel is a weld preparation (angle, height).
    /// </summary>
    public class ProfilePoint
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Radius { get; set; }
        public Pair FirstBevel { get; set; }
        public Pair SecondBevel { get; set; }
        public DimensionReference? DstvDimensionalReference { get; set; }
    }

    /// <summary>A closed contour on one face: the last point joins the first.</summary>
    public class Profile
    {
        public enum ProfileType { OuterProfile, Hole, StampProfile }

        public enum WindingOrder { Clockwise, AntiClockwise }

        private const double MITRETOLERANCE = 0.1;
        private const double TOL = 1e-6;

        public ProfileType ProfileTypeSetting { get; set; }
        public Face Face { get; set; }
        public Face WorldFace => Face;
        public List<ProfilePoint> ProfilePoints { get; } = new List<ProfilePoint>();

        /// <summary>The way round of the points, from the signed area (arcs' segments counted).</summary>
        public WindingOrder ContourDirection => SignedArea() > 0 ? WindingOrder.AntiClockwise : WindingOrder.Clockwise;

        public void SetRotation(WindingOrder order)
        {
            if (ContourDirection != order)
            {
                ReverseProfilePoints();
            }
        }

        /// <summary>Rotates the list so that the point of least X (then least Y) comes first.</summary>
        public void SetStartMinXMinY()
        {
            if (ProfilePoints.Count < 2)
            {
                return;
            }

            int first = 0;
            for (int ii = 1; ii < ProfilePoints.Count; ++ii)
            {
                ProfilePoint point = ProfilePoints[ii];
                ProfilePoint best = ProfilePoints[first];
                if (point.X < best.X - TOL || (Math.Abs(point.X - best.X) <= TOL && point.Y < best.Y))
                {
                    first = ii;
                }
            }

            List<ProfilePoint> rotated = ProfilePoints.Skip(first).Concat(ProfilePoints.Take(first)).ToList();
            ProfilePoints.Clear();
            ProfilePoints.AddRange(rotated);
        }

        /// <summary>Reverses the order; each segment keeps its radius (sign flipped) and bevels, now on the point that starts it.</summary>
        public void ReverseProfilePoints()
        {
            Reverse(false);
        }

        /// <summary>As ReverseProfilePoints, and FirstBevel swaps with SecondBevel.</summary>
        public void ReverseProfilePointsAndFlipBevelsToOtherSide()
        {
            Reverse(true);
        }

        /// <summary>One Line or Arc per point, from it to the next (the last to the first), with that point's bevels.</summary>
        public CompositeCurve ProfileToCompositeCurve()
        {
            CompositeCurve composite = new CompositeCurve();
            int count = ProfilePoints.Count;
            for (int ii = 0; ii < count; ++ii)
            {
                ProfilePoint point = ProfilePoints[ii];
                ProfilePoint next = ProfilePoints[(ii + 1) % count];
                Pair start = new Pair(point.X, point.Y);
                Pair end = new Pair(next.X, next.Y);
                Curve curve;
                if (point.Radius == 0)
                {
                    curve = new Line();
                }
                else
                {
                    double radius = Math.Max(Math.Abs(point.Radius), 0.5 * Geometry.Distance(start, end));
                    curve = new Arc { Centre = ArcCentre(start, end, point.Radius), Radius = radius, IsAnticlockwise = point.Radius > 0 };
                }

                curve.StartPoint = start;
                curve.EndPoint = end;
                curve.FirstBevel = point.FirstBevel;
                curve.SecondBevel = point.SecondBevel;
                composite.CurveList.Add(curve);
            }

            return composite;
        }

        /// <summary>
        /// False only for a plain bar: 4 points, no radius, no bevel, the longer pair of opposite edges along X and the
        /// other two (the ends) leaning from the perpendicular by the start and end mitres of the face (web mitres on
        /// Fron and Back, flange mitres on Top and Bott; absolute values within 0.1°). True otherwise.
        /// </summary>
        public bool HasProfileFeaturesCheckBevels(double webStartMitre, double webEndMitre, double flangeStartMitre, double flangeEndMitre)
        {
            if (ProfilePoints.Count != 4 || ProfilePoints.Any(point => point.Radius != 0 || !IsZero(point.FirstBevel) || !IsZero(point.SecondBevel)))
            {
                return true;
            }

            Pair[] corners = ProfilePoints.Select(point => new Pair(point.X, point.Y)).ToArray();
            Pair[] edges = Enumerable.Range(0, 4).Select(ii => corners[(ii + 1) % 4] - corners[ii]).ToArray();
            Func<Pair, double> length = edge => Math.Sqrt((edge.X * edge.X) + (edge.Y * edge.Y));
            int firstEnd = length(edges[0]) + length(edges[2]) > length(edges[1]) + length(edges[3]) ? 1 : 0;
            int firstSide = 1 - firstEnd;
            foreach (int side in new[] { firstSide, firstSide + 2 })
            {
                if (LeanFromPerpendicular(edges[side]) < 90 - MITRETOLERANCE)
                {
                    return true;
                }
            }

            int startEdge = firstEnd;
            int endEdge = firstEnd + 2;
            if (corners[startEdge].X + corners[(startEdge + 1) % 4].X > corners[endEdge].X + corners[(endEdge + 1) % 4].X)
            {
                (startEdge, endEdge) = (endEdge, startEdge);
            }

            bool flange = Face == Face.Top || Face == Face.Bott;
            double startMitre = Math.Abs(flange ? flangeStartMitre : webStartMitre);
            double endMitre = Math.Abs(flange ? flangeEndMitre : webEndMitre);
            return !Checks.TolEQ(LeanFromPerpendicular(edges[startEdge]), startMitre, MITRETOLERANCE)
                || !Checks.TolEQ(LeanFromPerpendicular(edges[endEdge]), endMitre, MITRETOLERANCE);
        }

        /// <summary>The centre of the minor arc of |signedRadius| from start to end: left of the chord where positive, right where negative.</summary>
        private static Pair ArcCentre(Pair start, Pair end, double signedRadius)
        {
            Pair chord = end - start;
            double length = Math.Sqrt((chord.X * chord.X) + (chord.Y * chord.Y));
            Pair middle = new Pair(0.5 * (start.X + end.X), 0.5 * (start.Y + end.Y));
            if (length == 0)
            {
                return middle;
            }

            double half = 0.5 * length;
            double offset = Math.Sqrt(Math.Max(0, (signedRadius * signedRadius) - (half * half))) * Math.Sign(signedRadius);
            return middle + new Pair(-chord.Y / length * offset, chord.X / length * offset);
        }

        /// <summary>The area enclosed, positive where the points run anticlockwise; each arc adds or takes its circular segment.</summary>
        private double SignedArea()
        {
            double area = 0;
            int count = ProfilePoints.Count;
            for (int ii = 0; ii < count; ++ii)
            {
                ProfilePoint point = ProfilePoints[ii];
                ProfilePoint next = ProfilePoints[(ii + 1) % count];
                area += 0.5 * ((point.X * next.Y) - (next.X * point.Y));
                if (point.Radius != 0)
                {
                    double radius = Math.Abs(point.Radius);
                    double chord = Geometry.Distance(new Pair(point.X, point.Y), new Pair(next.X, next.Y));
                    double angle = 2 * Math.Asin(Math.Min(1, chord / (2 * radius)));
                    area += Math.Sign(point.Radius) * 0.5 * radius * radius * (angle - Math.Sin(angle));
                }
            }

            return area;
        }

        private void Reverse(bool swapBevels)
        {
            int count = ProfilePoints.Count;
            List<ProfilePoint> reversed = new List<ProfilePoint>(count);
            for (int kk = 0; kk < count; ++kk)
            {
                ProfilePoint corner = ProfilePoints[count - 1 - kk];
                ProfilePoint segment = ProfilePoints[(((count - 2 - kk) % count) + count) % count];
                reversed.Add(new ProfilePoint
                {
                    X = corner.X,
                    Y = corner.Y,
                    DstvDimensionalReference = corner.DstvDimensionalReference,
                    Radius = segment.Radius == 0 ? 0 : -segment.Radius,
                    FirstBevel = swapBevels ? segment.SecondBevel : segment.FirstBevel,
                    SecondBevel = swapBevels ? segment.FirstBevel : segment.SecondBevel,
                });
            }

            ProfilePoints.Clear();
            ProfilePoints.AddRange(reversed);
        }

        private static bool IsZero(Pair bevel) => bevel.X == 0 && bevel.Y == 0;

        /// <summary>The angle in degrees (0..90) between an edge and the perpendicular to the length (Y axis).</summary>
        private static double LeanFromPerpendicular(Pair edge) => (180.0 / Math.PI) * Math.Atan2(Math.Abs(edge.X), Math.Abs(edge.Y));
    }
}
