// Stand-in for the CAD host's API (Tekla.Structures, its Geometry3d and CustomPropertyPlugin),
// with only the members that src/ calls.
using System;
using System.Collections.Generic;

namespace Tekla.Structures
{
    public class Identifier
    {
        public int ID;

        public Identifier(int id)
        {
            ID = id;
        }
    }

    /// <summary>
    /// What the stand-in's enumerators share: MoveNext() and Current over a list.
    /// </summary>
    public abstract class ItemEnumerator<T>
    {
        /// <summary>
        /// These enumerators offer only MoveNext and Current, unlike Tekla's, which implement
        /// IEnumerator with Reset.
        /// </summary>
        private readonly IEnumerator<T> items;

        internal ItemEnumerator(IEnumerable<T> items)
        {
            this.items = items.GetEnumerator();
        }

        public bool MoveNext()
        {
            return items.MoveNext();
        }

        public T Current
        {
            get { return items.Current; }
        }
    }
}

namespace Tekla.Structures.CustomPropertyPlugin
{
    public interface ICustomPropertyPlugin
    {
        double GetDoubleProperty(int objectId);
        int GetIntegerProperty(int objectId);
        string GetStringProperty(int objectId);
    }
}

namespace Tekla.Structures.Geometry3d
{
    public class Point
    {
        public double X;
        public double Y;
        public double Z;

        public Point(double x, double y) : this(x, y, 0)
        {
        }

        public Point(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Point operator +(Point p1, Point p2)
        {
            return new Point(p1.X + p2.X, p1.Y + p2.Y, p1.Z + p2.Z);
        }

        internal static Vector Difference(Point p1, Point p2)
        {
            return new Vector(p1.X - p2.X, p1.Y - p2.Y, p1.Z - p2.Z);
        }

        internal static double Dot(Point p1, Point p2)
        {
            return p1.X * p2.X + p1.Y * p2.Y + p1.Z * p2.Z;
        }

        internal static Vector Cross(Point p1, Point p2)
        {
            return new Vector(p1.Y * p2.Z - p1.Z * p2.Y, p1.Z * p2.X - p1.X * p2.Z, p1.X * p2.Y - p1.Y * p2.X);
        }
    }

    public class Vector : Point
    {
        public Vector(double x, double y, double z) : base(x, y, z)
        {
        }

        internal Vector Unit()
        {
            double length = Math.Sqrt(Dot(this, this));
            return new Vector(X / length, Y / length, Z / length);
        }
    }

    public class CoordinateSystem
    {
        public Point Origin { get; set; }
        public Vector AxisX { get; set; }
        public Vector AxisY { get; set; }

        internal CoordinateSystem(Point origin, Vector axisX, Vector axisY)
        {
            Origin = origin;
            AxisX = axisX;
            AxisY = axisY;
        }

        /// <summary>
        /// A local point (x, y, z) is at Origin + x·X + y·Y + z·(X × Y), with X and Y made unit.
        /// </summary>
        internal Point ToGlobal(Point local)
        {
            Vector x = AxisX.Unit();
            Vector y = AxisY.Unit();
            Vector z = Point.Cross(x, y);
            return new Point(Origin.X + local.X * x.X + local.Y * y.X + local.Z * z.X,
                Origin.Y + local.X * x.Y + local.Y * y.Y + local.Z * z.Y,
                Origin.Z + local.X * x.Z + local.Y * y.Z + local.Z * z.Z);
        }

        internal Point ToLocal(Point global)
        {
            Vector x = AxisX.Unit();
            Vector y = AxisY.Unit();
            Vector offset = Point.Difference(global, Origin);
            return new Point(Point.Dot(offset, x), Point.Dot(offset, y), Point.Dot(offset, Point.Cross(x, y)));
        }
    }
}
