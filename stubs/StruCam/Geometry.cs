// Stand-in for the host's TALLENEX.StruCam library: points, tolerance checks, plane geometry and composite curves (lines and arcs).
using System;
using System.Collections.Generic;

namespace TALLENEX.StruCam
{
    /// <summary>A point or a vector in the plane of a face.</summary>
    public struct Pair
    {
        public Pair(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        public static Pair operator +(Pair a, Pair b) => new Pair(a.X + b.X, a.Y + b.Y);

        public static Pair operator -(Pair a, Pair b) => new Pair(a.X - b.X, a.Y - b.Y);
    }

    public static class Checks
    {
        public static bool TolEQ(double a, double b, double tol) => Math.Abs(a - b) <= tol;

        public static bool TolGT(double a, double b, double tol) => a > b + tol;
    }

    public static class Geometry
    {
        public enum Side { Left, Right }

        /// <summary>The unsigned angle at vertex between the directions to a and to b, in radians (0..π); 0 where a or b is the vertex.</summary>
        public static double AngleBetweenPoints(Pair vertex, Pair a, Pair b)
        {
            Pair u = a - vertex;
            Pair v = b - vertex;
            if ((u.X == 0 && u.Y == 0) || (v.X == 0 && v.Y == 0))
            {
                return 0;
            }

            return Math.Atan2(Math.Abs(Cross(u, v)), (u.X * v.X) + (u.Y * v.Y));
        }

        /// <summary>Left where point lies left of the line directed from start to end, else Right (on the line too).</summary>
        public static Side SideOfLine(Pair start, Pair end, Pair point)
        {
            return Cross(end - start, point - start) > 0 ? Side.Left : Side.Right;
        }

        internal static double Cross(Pair u, Pair v) => (u.X * v.Y) - (u.Y * v.X);

        internal static double Distance(Pair a, Pair b) => Math.Sqrt(((b.X - a.X) * (b.X - a.X)) + ((b.Y - a.Y) * (b.Y - a.Y)));
    }

    /// <summary>One segment of a composite curve; its bevels are the weld preparations (angle, height) along it.</summary>
    public abstract class Curve
    {
        public Pair StartPoint { get; set; }
        public Pair EndPoint { get; set; }
        public Pair GetStartPoint => StartPoint;
        public Pair GetEndPoint => EndPoint;
        public Pair FirstBevel { get; set; }
        public Pair SecondBevel { get; set; }

        /// <summary>Runs the curve the other way; the bevels stay with it.</summary>
        internal virtual void Reverse()
        {
            (StartPoint, EndPoint) = (EndPoint, StartPoint);
        }
    }

    public class Line : Curve
    {
    }

    public class Arc : Curve
    {
        public Pair Centre { get; set; }

        /// <summary>Always positive; IsAnticlockwise tells the way round.</summary>
        public double Radius { get; set; }
        public bool IsAnticlockwise { get; set; }

        /// <summary>Radius where the arc turns the same way as its contour, else −Radius.</summary>
        public double SignedRadius(bool contourIsAntiClockwise) => IsAnticlockwise == contourIsAntiClockwise ? Radius : -Radius;

        internal override void Reverse()
        {
            base.Reverse();
            IsAnticlockwise = !IsAnticlockwise;
        }
    }

    /// <summary>A closed chain of curves: each ends where the next starts, the last where the first starts.</summary>
    public class CompositeCurve
    {
        public List<Curve> CurveList { get; } = new List<Curve>();

        /// <summary>Reverses the order of the curves and runs each the other way (arcs change their turn); bevels stay with their curve.</summary>
        public void Reverse()
        {
            CurveList.Reverse();
            foreach (Curve curve in CurveList)
            {
                curve.Reverse();
            }
        }

        public int GetPreviousIndex(int index) => CurveList.Count == 0 ? -1 : (((index - 1) % CurveList.Count) + CurveList.Count) % CurveList.Count;

        public int GetNextIndex(int index) => CurveList.Count == 0 ? -1 : (((index + 1) % CurveList.Count) + CurveList.Count) % CurveList.Count;
    }
}
