// Stand-in for the ClipperLib polygon library, with only the members that src/ calls. Each hands
// on to Clipper2 (Clipper64), which does the booleans. One fill rule serves both sets: the
// subject's.
using System.Collections.Generic;
using Clipper2Lib;

namespace ClipperLib
{
    public struct IntPoint
    {
        public long X;
        public long Y;

        /// <summary>
        /// The coordinates are truncated toward zero.
        /// </summary>
        public IntPoint(double x, double y)
        {
            X = (long)x;
            Y = (long)y;
        }
    }

    public enum PolyType { ptSubject, ptClip }

    public enum ClipType { ctIntersection, ctUnion, ctDifference }

    public enum PolyFillType { pftEvenOdd, pftNonZero }

    public class Clipper
    {
        private readonly Clipper64 clipper = new Clipper64();

        public void AddPaths(List<List<IntPoint>> paths, PolyType type, bool closed)
        {
            Paths64 converted = new Paths64();
            foreach (List<IntPoint> path in paths)
            {
                Path64 points = new Path64();
                foreach (IntPoint point in path)
                    points.Add(new Point64(point.X, point.Y));
                converted.Add(points);
            }

            if (!closed)
                clipper.AddOpenSubject(converted);
            else if (type == PolyType.ptSubject)
                clipper.AddSubject(converted);
            else
                clipper.AddClip(converted);
        }

        public bool Execute(ClipType clipType, List<List<IntPoint>> solution)
        {
            return Execute(clipType, solution, PolyFillType.pftEvenOdd, PolyFillType.pftEvenOdd);
        }

        /// <summary>
        /// Clears the solution and fills it with closed paths: outer paths counter-clockwise
        /// (positive area with Y up), holes clockwise.
        /// </summary>
        public bool Execute(ClipType clipType, List<List<IntPoint>> solution, PolyFillType subjectFill, PolyFillType clipFill)
        {
            Clipper2Lib.ClipType type = clipType == ClipType.ctIntersection ? Clipper2Lib.ClipType.Intersection
                : clipType == ClipType.ctUnion ? Clipper2Lib.ClipType.Union : Clipper2Lib.ClipType.Difference;
            FillRule fill = subjectFill == PolyFillType.pftNonZero ? FillRule.NonZero : FillRule.EvenOdd;

            Paths64 result = new Paths64();
            bool succeeded = clipper.Execute(type, fill, result);
            solution.Clear();
            foreach (Path64 path in result)
            {
                List<IntPoint> points = new List<IntPoint>();
                foreach (Point64 point in path)
                    points.Add(new IntPoint(point.X, point.Y));
                solution.Add(points);
            }
            return succeeded;
        }
    }
}
