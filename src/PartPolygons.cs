/*
 * Holds a part's plan-view polygons in integer coordinates. The outline comes from the part's
 * upward-facing faces, and the cut regions come from GetCuts. Because coordinates are read in the
 * current work plane, the object must be built after AreaInsulation switches to the main part's
 * coordinate system. IntersectHoles and AddHoles start empty and are filled by AreaInsulation.
 */
using ClipperLib;
using System.Collections.Generic;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Solid;

namespace BrineTia
{
    class PartPolygons
    {
        internal List<List<IntPoint>> Outers
        {
            get;
            set;
        }
        internal List<List<IntPoint>> Holes
        {
            get;
            set;
        }
        /// <summary>
        /// Filled by AreaInsulation with regions to subtract: for concrete parts, uncovered or cut
        /// areas; for insulation parts, the computed overlap.
        /// </summary>
        internal List<List<IntPoint>> IntersectHoles
        {
            get;
            set;
        }
        /// <summary>
        /// Used only for insulation parts, where it holds the part of the overlap that lies outside
        /// this part's own cuts.
        /// </summary>
        internal List<List<IntPoint>> AddHoles
        {
            get;
            set;
        }

        internal PartPolygons(Part part)
        {
            Outers = new List<List<IntPoint>>();
            Holes = new List<List<IntPoint>>();
            IntersectHoles = new List<List<IntPoint>>();
            AddHoles = new List<List<IntPoint>>();

            Process(part);
        }

        /// <summary>
        /// Faces whose normal has a positive Z point upward in the current work plane. Their loops
        /// are projected onto XY and merged into one outline.
        /// </summary>
        void Process(Part part)
        {
            FaceEnumerator faceEnumerator = part.GetSolid(Solid.SolidCreationTypeEnum.RAW).GetFaceEnumerator();
            List<List<IntPoint>> topFaces = new List<List<IntPoint>>();
            while (faceEnumerator.MoveNext())
            {
                if (faceEnumerator.Current.Normal.Z > 0)
                {
                    LoopEnumerator loopEnumerator = faceEnumerator.Current.GetLoopEnumerator();
                    // Each loop of a face is its own path, so the union leaves an inner loop, such
                    // as an opening, out of the outline.
                    while (loopEnumerator.MoveNext())
                    {
                        List<IntPoint> polygon = new List<IntPoint>();
                        VertexEnumerator vertexEnumerator = loopEnumerator.Current.GetVertexEnumerator();
                        while (vertexEnumerator.MoveNext())
                        {
                            polygon.Add(new IntPoint(vertexEnumerator.Current.X, vertexEnumerator.Current.Y));
                        }
                        topFaces.Add(polygon);
                    }
                }
            }

            Outers = topFaces.Union();
            Holes = part.GetCuts();
        }
    }

}
