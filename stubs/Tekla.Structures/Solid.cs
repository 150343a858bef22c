// Stand-in for the CAD host's API (a part's Solid, and Tekla.Structures.Solid), with only the
// members that src/ calls. A solid is the part's prism, given in the work plane that was current
// when it was made.
using System;
using System.Collections;
using System.Collections.Generic;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Solid;

namespace Tekla.Structures.Model
{
    public class Solid
    {
        public enum SolidCreationTypeEnum { RAW, NORMAL }

        private readonly Part part;
        private readonly CoordinateSystem system;
        private readonly CoordinateSystem plane;

        internal Solid(Part part)
        {
            this.part = part;
            system = part.GetCoordinateSystem();
            plane = new Model().GetWorkPlaneHandler().GetCurrentTransformationPlane().System;

            List<Point> corners = Section(part.Bottom);
            corners.AddRange(Section(part.Top));
            MinimumPoint = new Point(double.MaxValue, double.MaxValue, double.MaxValue);
            MaximumPoint = new Point(double.MinValue, double.MinValue, double.MinValue);
            foreach (Point corner in corners)
            {
                MinimumPoint = new Point(Math.Min(MinimumPoint.X, corner.X), Math.Min(MinimumPoint.Y, corner.Y), Math.Min(MinimumPoint.Z, corner.Z));
                MaximumPoint = new Point(Math.Max(MaximumPoint.X, corner.X), Math.Max(MaximumPoint.Y, corner.Y), Math.Max(MaximumPoint.Z, corner.Z));
            }
        }

        public Point MinimumPoint { get; }
        public Point MaximumPoint { get; }

        /// <summary>
        /// The top face, the bottom face and one side face per contour edge, each with its outward
        /// unit normal whatever the contour's winding.
        /// </summary>
        public FaceEnumerator GetFaceEnumerator()
        {
            List<Face> faces = new List<Face>();
            faces.Add(new Face(Section(part.Top), Direction(0, 0, 1)));
            faces.Add(new Face(Section(part.Bottom), Direction(0, 0, -1)));

            int count = part.Contour.Count;
            double winding = 0;
            for (int i = 0; i < count; i++)
            {
                double[] current = part.Contour[i];
                double[] next = part.Contour[(i + 1) % count];
                winding += current[0] * next[1] - current[1] * next[0];
            }
            // Right of the edge is outside for a counter-clockwise contour.
            double sign = Math.Sign(winding);
            for (int i = 0; i < count; i++)
            {
                double[] current = part.Contour[i];
                double[] next = part.Contour[(i + 1) % count];
                List<Point> loop = new List<Point>
                {
                    Map(current[0], current[1], part.Bottom), Map(next[0], next[1], part.Bottom),
                    Map(next[0], next[1], part.Top), Map(current[0], current[1], part.Top)
                };
                Vector normal = new Vector(sign * (next[1] - current[1]), sign * (current[0] - next[0]), 0).Unit();
                faces.Add(new Face(loop, Direction(normal.X, normal.Y, normal.Z)));
            }
            return new FaceEnumerator(faces);
        }

        /// <summary>
        /// For a plane parallel to the base between bottom and top, one item: an ArrayList whose
        /// [0] is an ArrayList of the contour's points at that height. Nothing for such a plane
        /// outside; any other plane is not supported.
        /// </summary>
        public IEnumerator IntersectAllFaces(Point point1, Point point2, Point point3)
        {
            Vector normal = Point.Cross(Point.Difference(point2, point1), Point.Difference(point3, point1)).Unit();
            Vector axisZ = Direction(0, 0, 1);
            Vector skew = Point.Cross(normal, axisZ);
            if (Point.Dot(skew, skew) > 1e-12)
                throw new NotSupportedException("The stand-in intersects a solid only with planes parallel to its base.");

            double height = Point.Dot(Point.Difference(point1, Map(0, 0, 0)), axisZ);
            ArrayList sections = new ArrayList();
            if (height >= part.Bottom && height <= part.Top)
                sections.Add(new ArrayList { new ArrayList(Section(height)) });
            return sections.GetEnumerator();
        }

        /// <summary>
        /// The contour at local height z, in the work plane.
        /// </summary>
        private List<Point> Section(double z)
        {
            return part.Contour.ConvertAll(point => Map(point[0], point[1], z));
        }

        private Point Map(double x, double y, double z)
        {
            return plane.ToLocal(system.ToGlobal(new Point(x, y, z)));
        }

        private Vector Direction(double x, double y, double z)
        {
            return Point.Difference(Map(x, y, z), Map(0, 0, 0));
        }
    }
}

namespace Tekla.Structures.Solid
{
    public class FaceEnumerator : ItemEnumerator<Face>
    {
        internal FaceEnumerator(IEnumerable<Face> items) : base(items)
        {
        }
    }

    /// <summary>
    /// A plane face with one loop.
    /// </summary>
    public class Face
    {
        private readonly Loop loop;

        internal Face(List<Point> corners, Vector normal)
        {
            loop = new Loop(corners);
            Normal = normal;
        }

        public Vector Normal { get; }

        public LoopEnumerator GetLoopEnumerator()
        {
            return new LoopEnumerator(new List<Loop> { loop });
        }
    }

    public class LoopEnumerator : ItemEnumerator<Loop>
    {
        internal LoopEnumerator(IEnumerable<Loop> items) : base(items)
        {
        }
    }

    public class Loop
    {
        private readonly List<Point> vertices;

        internal Loop(List<Point> vertices)
        {
            this.vertices = vertices;
        }

        public VertexEnumerator GetVertexEnumerator()
        {
            return new VertexEnumerator(vertices);
        }
    }

    public class VertexEnumerator : ItemEnumerator<Point>
    {
        internal VertexEnumerator(IEnumerable<Point> items) : base(items)
        {
        }
    }
}
