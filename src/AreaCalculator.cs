/*
 * Computes plan-view dimensions and the insulation area of an assembly for report properties. Each
 * calculation first switches the model's work plane to the main part's coordinate system, so every
 * solid and face is read in that part's local axes. It then gathers all parts recursively and
 * treats a part as concrete by its MATERIAL_TYPE report property or as insulation by class "104".
 * Length and height come from the bounding boxes of those solids. The area projects top faces and
 * cuts to 2D integer polygons, combines them with Clipper boolean operations and sums their signed
 * areas. The previous work plane is restored before each result is returned.
 */
using ClipperLib;
using System;
using System.Collections;
using System.Collections.Generic;
using Tekla.Structures.CustomPropertyPlugin;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Solid;
using Point = Tekla.Structures.Geometry3d.Point;

namespace BrineTia
{
    static class AreaCalculator
    {
        /// <summary>
        /// Returns the local X extent, rounded to a whole number, of the bounding boxes of every
        /// concrete or class "104" part in the assembly. Returns -1 when the object is not an
        /// assembly or its main part is not a Part.
        /// </summary>
        internal static double LengthWithInsulation(this ModelObject modelObject)
        {
            if (!(modelObject is Assembly))
                return -1;

            Assembly assembly = modelObject as Assembly;
            Part part = assembly.GetMainPart() as Part;
            if (part == null)
                return -1;

            Model model = new Model();
            WorkPlaneHandler wph = model.GetWorkPlaneHandler();
            TransformationPlane oldTp = wph.GetCurrentTransformationPlane();
            // Local axes of the main part make X and Y the part's own length and height, whatever
            // its orientation in the model.
            TransformationPlane tp = new TransformationPlane(part.GetCoordinateSystem());
            wph.SetCurrentTransformationPlane(tp);

            List<Part> parts = new List<Part>();
            assembly.GetParts(parts);

            // Start values are reversed extremes, so the first qualifying solid replaces both. If
            // no part qualifies they stay as set, and MinValue minus MaxValue overflows to
            // negative infinity, which Math.Abs turns into positive infinity.
            Point maxPoint = new Point(double.MinValue, double.MinValue);
            Point minPoint = new Point(double.MaxValue, double.MaxValue);
            foreach (Part p in parts)
            {
                string materialType = "";
                p.GetReportProperty("MATERIAL_TYPE", ref materialType);

                // A part qualifies if either test holds, so insulation counts toward the extent
                // even when it sticks out past the concrete.
                if (materialType == "CONCRETE" || p.Class == "104")
                {
                    Solid solid = p.GetSolid();
                    if (solid.MaximumPoint.X > maxPoint.X)
                        maxPoint.X = solid.MaximumPoint.X;
                    if (solid.MinimumPoint.X < minPoint.X)
                        minPoint.X = solid.MinimumPoint.X;

                    if (solid.MaximumPoint.Y > maxPoint.Y)
                        maxPoint.Y = solid.MaximumPoint.Y;
                    if (solid.MinimumPoint.Y < minPoint.Y)
                        minPoint.Y = solid.MinimumPoint.Y;
                }
            }

            // The caller's work plane is put back before returning, because the transformation
            // plane is model-wide state.
            wph.SetCurrentTransformationPlane(oldTp);
            // Example: one solid spans X from -50 to 3000 and another from 0 to 3050, so the
            // result is 3050 - (-50) = 3100.
            return Math.Round(Math.Abs(maxPoint.X - minPoint.X), 0);
        }

        /// <summary>
        /// Same as LengthWithInsulation, but returns the local Y extent. Example: solids spanning Y
        /// 0 to 400 and -60 to 380 give 460.
        /// </summary>
        internal static double HeightWithInsulation(this ModelObject modelObject)
        {
            if (!(modelObject is Assembly))
                return -1;

            Assembly assembly = modelObject as Assembly;
            Part part = assembly.GetMainPart() as Part;
            if (part == null)
                return -1;

            Model model = new Model();
            WorkPlaneHandler wph = model.GetWorkPlaneHandler();
            TransformationPlane oldTp = wph.GetCurrentTransformationPlane();
            TransformationPlane tp = new TransformationPlane(part.GetCoordinateSystem());
            wph.SetCurrentTransformationPlane(tp);

            List<Part> parts = new List<Part>();
            assembly.GetParts(parts);

            Point maxPoint = new Point(double.MinValue, double.MinValue);
            Point minPoint = new Point(double.MaxValue, double.MaxValue);
            foreach (Part p in parts)
            {
                string materialType = "";
                p.GetReportProperty("MATERIAL_TYPE", ref materialType);

                if (materialType == "CONCRETE" || p.Class == "104")
                {
                    Solid solid = p.GetSolid();
                    if (solid.MaximumPoint.X > maxPoint.X)
                        maxPoint.X = solid.MaximumPoint.X;
                    if (solid.MinimumPoint.X < minPoint.X)
                        minPoint.X = solid.MinimumPoint.X;

                    if (solid.MaximumPoint.Y > maxPoint.Y)
                        maxPoint.Y = solid.MaximumPoint.Y;
                    if (solid.MinimumPoint.Y < minPoint.Y)
                        minPoint.Y = solid.MinimumPoint.Y;
                }
            }

            wph.SetCurrentTransformationPlane(oldTp);
            return Math.Round(Math.Abs(maxPoint.Y - minPoint.Y), 0);
        }

        /// <summary>
        /// Returns the insulation area as seen from above in the main part's local XY plane, in
        /// squared model units and not rounded. Returns -1 when the object is not an assembly or
        /// its main part is not a Part.
        /// </summary>
        internal static double AreaInsulation(this ModelObject modelObject)
        {
            if (!(modelObject is Assembly))
                return -1;

            Assembly assembly = modelObject as Assembly;
            Part part = assembly.GetMainPart() as Part;
            if (part == null)
                return -1;

            Model model = new Model();
            WorkPlaneHandler wph = model.GetWorkPlaneHandler();
            TransformationPlane oldTp = wph.GetCurrentTransformationPlane();
            TransformationPlane tp = new TransformationPlane(part.GetCoordinateSystem());
            wph.SetCurrentTransformationPlane(tp);

            List<PartPolygons> partPolygonsConcrete = new List<PartPolygons>();
            List<PartPolygons> partPolygonsInsulation = new List<PartPolygons>();

            List<Part> parts = new List<Part>();
            assembly.GetParts(parts);
            foreach (Part p in parts)
            {
                // Class "104" is tested first, so such a part counts as insulation even if its
                // material is concrete. Parts matching neither test are ignored.
                if (p.Class == "104")
                {
                    CreatePartPolygons(partPolygonsInsulation, p);
                    continue;
                }
                string materialType = "";
                p.GetReportProperty("MATERIAL_TYPE", ref materialType);
                if (materialType == "CONCRETE")
                {
                    CreatePartPolygons(partPolygonsConcrete, p);
                    continue;
                }
            }

            List<List<IntPoint>> union = new List<List<IntPoint>>();
            List<List<IntPoint>> unionInsulation = new List<List<IntPoint>>();
            List<List<IntPoint>> intersectionHoles = new List<List<IntPoint>>();
            List<List<IntPoint>> intersectionExtraHoles = new List<List<IntPoint>>();

            // Each outline is merged into the running result, so overlapping concrete parts count
            // once.
            foreach (PartPolygons part_poly in partPolygonsConcrete)
            {
                union = part_poly.Outers.Union(union);
            }

            foreach (PartPolygons part_poly in partPolygonsInsulation)
            {
                unionInsulation = part_poly.Outers.Union(unionInsulation);
            }

            // For each concrete part, IntersectHoles collects the parts of the combined concrete
            // outline that this part does not cover, plus the parts lying inside its own cuts.
            foreach (PartPolygons part_poly in partPolygonsConcrete)
            {
                List<List<IntPoint>> difference = union.Difference(part_poly.Outers);
                if (difference.Count > 0)
                    part_poly.IntersectHoles.AddRange(difference);

                List<List<IntPoint>> intersection = union.Intersection(part_poly.Holes);
                if (intersection.Count > 0)
                    part_poly.IntersectHoles.AddRange(intersection);
            }

            // пересечение отверстий бетонных элементов
            if (partPolygonsConcrete.Count > 0)
                intersectionHoles = partPolygonsConcrete[0].IntersectHoles;

            // The concrete parts' IntersectHoles are intersected one after another, so what
            // remains is open in every concrete part. With no concrete parts it stays empty.
            for (int i = 1; i < partPolygonsConcrete.Count; i++)
            {
                intersectionHoles = intersectionHoles.Intersection(partPolygonsConcrete[i].IntersectHoles);
            }

            // Difference keeps source minus target: the insulation outline not lying over any
            // concrete. Example: insulation 1000 by 500 with concrete covering 1000 by 300 of it
            // leaves 1000 by 200.
            List<List<IntPoint>> differenceInsulation = unionInsulation.Difference(union);

            intersectionExtraHoles.AddRange(differenceInsulation);

            foreach (PartPolygons part_ins in partPolygonsInsulation)
            {
                // The same two sets are intersected for every insulation part. Only the part's own
                // Holes differ when AddHoles is computed.
                List<List<IntPoint>> intersection = intersectionExtraHoles.Intersection(intersectionHoles);
                if (intersection.Count > 0)
                {
                    part_ins.IntersectHoles.AddRange(intersection);
                    part_ins.AddHoles.AddRange(intersection.Difference(part_ins.Holes));
                }
            }

            // A call with no extra set only merges the paths already in the list, so overlaps are
            // not counted twice.
            intersectionExtraHoles = intersectionExtraHoles.Union();

            List<List<IntPoint>> removeHoles = new List<List<IntPoint>>();
            List<List<IntPoint>> addHoles = new List<List<IntPoint>>();
            foreach (PartPolygons part_ins in partPolygonsInsulation)
            {
                // IntersectHoles of an insulation part is the outline part inside the common
                // concrete holes, removed here; AddHoles is what of it lies outside its own cuts.
                if (part_ins.IntersectHoles.Count > 0)
                    removeHoles.AddRange(part_ins.IntersectHoles);
                if (part_ins.AddHoles.Count > 0)
                    addHoles.AddRange(part_ins.AddHoles);
            }
            // Merging keeps an area shared by several insulation parts from being subtracted or
            // added more than once.
            removeHoles = removeHoles.Union();
            addHoles = addHoles.Union();

            wph.SetCurrentTransformationPlane(oldTp);
            // Result: exposed insulation, minus the regions in removeHoles, plus the regions in
            // addHoles. Continuing the example above, 1000 x 200 = 200000 before any correction.
            return GetArea(intersectionExtraHoles) - GetArea(removeHoles) + GetArea(addHoles);
        }

        /// <summary>
        /// Shoelace sum over each path, kept signed. Clipper returns hole paths with the opposite
        /// orientation to outer paths, so holes in a result reduce the total. Example: the square
        /// (0,0),(10,0),(10,10),(0,10) gives +100.
        /// </summary>
        private static double GetArea(this List<List<IntPoint>> polygons)
        {
            double area = 0;
            foreach (List<IntPoint> polygon in polygons)
            {
                double polyArea = 0;
                for (int i = 0; i < polygon.Count; i++)
                {
                    IntPoint current = polygon[i];
                    IntPoint next = polygon[(i+1) % polygon.Count];

                    polyArea += (current.X * next.Y - current.Y * next.X) / 2.0;
                }
                area += polyArea;
            }
            return area;
        }

        /// <summary>
        /// Signed edge sum of (x2 - x1)(y2 + y1). A positive total means clockwise with the Y axis
        /// pointing up. Example: the square (0,0),(0,10),(10,10),(10,0) sums to +200, which is
        /// clockwise.
        /// </summary>
        private static bool IsClockWise(List<IntPoint> polygon)
        {
            double area = 0.0;
            for (int i = 0; i < polygon.Count; i++)
            {
                IntPoint current = polygon[i];
                IntPoint next = polygon[(i + 1) % polygon.Count];
                area += (next.X - current.X) * (next.Y + current.Y);
            }
            return area > 0;
        }

        /// <summary>
        /// Source paths are the subject and target paths the clip, so the result is source minus
        /// target. The default fill rule applies to both sets.
        /// </summary>
        private static List<List<IntPoint>> Difference(this List<List<IntPoint>> source, List<List<IntPoint>> target)
        {
            Clipper clipper = new Clipper();
            List<List<IntPoint>> result = new List<List<IntPoint>>();

            clipper.AddPaths(target, PolyType.ptClip, true);
            clipper.AddPaths(source, PolyType.ptSubject, true);

            clipper.Execute(ClipType.ctDifference, result);
            return result;
        }

        /// <summary>
        /// Intersection is symmetric, so which set is subject and which is clip does not change the
        /// region returned.
        /// </summary>
        public static List<List<IntPoint>> Intersection(this List<List<IntPoint>> source, List<List<IntPoint>> target)
        {
            Clipper clipper = new Clipper();
            List<List<IntPoint>> result = new List<List<IntPoint>>();

            clipper.AddPaths(source, PolyType.ptClip, true);
            clipper.AddPaths(target, PolyType.ptSubject, true);

            clipper.Execute(ClipType.ctIntersection, result);
            return result;
        }

        /// <summary>
        /// Without extra this merges the paths of one set. With Clipper's default even-odd fill, a
        /// path inside another path of the same set becomes a hole, and an area covered twice drops
        /// out.
        /// </summary>
        public static List<List<IntPoint>> Union(this List<List<IntPoint>> result, List<List<IntPoint>> extra = null)
        {
            Clipper clipper = new Clipper();
            List<List<IntPoint>> solution = new List<List<IntPoint>>();
            clipper.AddPaths(result, PolyType.ptSubject, true);
            if (extra != null)
                clipper.AddPaths(extra, PolyType.ptClip, true);
            clipper.Execute(ClipType.ctUnion, solution);
            return solution;
        }

        /// <summary>
        /// Difference using the non-zero fill rule, so overlapping paths within one set stay filled
        /// instead of cancelling.
        /// </summary>
        public static List<List<IntPoint>> Clip(this List<List<IntPoint>> result, List<List<IntPoint>> clippers)
        {
            Clipper clipper = new Clipper();
            List<List<IntPoint>> solution = new List<List<IntPoint>>();
            clipper.AddPaths(result, PolyType.ptSubject, true);
            clipper.AddPaths(clippers, PolyType.ptClip, true);
            clipper.Execute(ClipType.ctDifference, solution, PolyFillType.pftNonZero, PolyFillType.pftNonZero);
            return solution;
        }

        /// <summary>
        /// Appends the main part first, then the secondary objects that are Parts, then recurses
        /// into each sub-assembly, so nested parts are included at any depth.
        /// </summary>
        private static void GetParts(this Assembly assembly, List<Part> parts)
        {
            parts.Add(assembly.GetMainPart() as Part);
            foreach (ModelObject secondaryObject in assembly.GetSecondaries())
            {
                if (secondaryObject is Part)
                    parts.Add(secondaryObject as Part);
            }
            foreach (ModelObject subObject in assembly.GetSubAssemblies())
            {
                GetParts(subObject as Assembly, parts);
            }
        }

        private static void CreatePartPolygons(this List<PartPolygons> result, Part part)
        {
            result.Add(new PartPolygons(part));
        }

        /// <summary>
        /// Builds plan-view polygons for the regions cut through by the part's boolean cuts, in the
        /// current work plane. Only BooleanPart objects are used; other boolean types are skipped.
        /// </summary>
        public static List<List<IntPoint>> GetCuts(this Part part)
        {
            List<List<IntPoint>> result = new List<List<IntPoint>>();

            ModelObjectEnumerator booleans = part.GetBooleans();
            Solid solidPart = part.GetSolid(Solid.SolidCreationTypeEnum.NORMAL);

            // The two section planes sit one unit inside the part's bottom and top faces, so they
            // pass through material rather than lying on a face. Example: a solid from Z 0 to 200
            // is sectioned at Z 1 and Z 199.
            Point minPoint = solidPart.MinimumPoint + new Point(0, 0, 1);
            Point maxPoint = solidPart.MaximumPoint + new Point(0, 0, -1);

            while (booleans.MoveNext())
            {
                if (booleans.Current is BooleanPart)
                {
                    // The raw solid of the cutting body is used, so sections show the whole cutter
                    // shape and not a shape changed by other operations.
                    Solid solidCut = (booleans.Current as BooleanPart).OperativePart.GetSolid(Solid.SolidCreationTypeEnum.RAW);

                    IEnumerator faceEnumeratorMax;
                    IEnumerator faceEnumeratorMin;

                    // Each plane is defined by a point and two points offset 100 units along X and
                    // Y, which makes it horizontal at that height.
                    faceEnumeratorMax = solidCut.IntersectAllFaces(maxPoint, (maxPoint + new Vector(100, 0, 0)), (maxPoint + new Vector(0, 100, 0)));
                    faceEnumeratorMin = solidCut.IntersectAllFaces(minPoint, (minPoint + new Vector(100, 0, 0)), (minPoint + new Vector(0, 100, 0)));

                    List<List<IntPoint>> pathsMax = new List<List<IntPoint>>();
                    List<List<IntPoint>> pathsMin = new List<List<IntPoint>>();
                    while (faceEnumeratorMax.MoveNext())
                    {

                        // Each item is a list of contours, and only the first contour's points
                        // become a path.
                        ArrayList contour = (faceEnumeratorMax.Current as ArrayList)[0] as ArrayList;
                        List<IntPoint> path = new List<IntPoint>();
                        foreach (Point point in contour)
                        {
                            // Z is dropped to project onto the plan. Converting to IntPoint turns
                            // coordinates into integers.
                            path.Add(new IntPoint(point.X, point.Y));
                        }
                        pathsMax.Add(path);
                    }

                    while (faceEnumeratorMin.MoveNext())
                    {

                        ArrayList contour = (faceEnumeratorMin.Current as ArrayList)[0] as ArrayList;
                        List<IntPoint> path = new List<IntPoint>();
                        foreach (Point point in contour)
                        {
                            path.Add(new IntPoint(point.X, point.Y));
                        }
                        pathsMin.Add(path);
                    }

                    // Only regions the cutter crosses at both levels are kept, which leaves out a
                    // cutter that reaches only partway through the depth.
                    foreach (List<IntPoint> path in pathsMin.Intersection(pathsMax))
                    {
                        result.Add(path);
                    }
                }
            }
            return result;
        }
    }
}
