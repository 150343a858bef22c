// Stand-in for the CAD host's API (Tekla.Structures.Model), with only the members that src/ calls.
// Model.Open reads a model file (JSON, described in the README); every new Model() then works on
// that open model and its one current work plane, the global one until set.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    public class Model
    {
        private static ModelFile file = new ModelFile();
        private static WorkPlaneHandler workPlaneHandler = new WorkPlaneHandler();

        /// <summary>
        /// Opens the model file, with the global work plane current.
        /// </summary>
        public static void Open(string path)
        {
            JsonSerializerOptions options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            file = JsonSerializer.Deserialize<ModelFile>(File.ReadAllText(path), options);
            workPlaneHandler = new WorkPlaneHandler();
        }

        /// <summary>
        /// An assembly or a part by its id, or null when the id names neither.
        /// </summary>
        public ModelObject SelectModelObject(Identifier id)
        {
            Assembly assembly = FindAssembly(id.ID);
            if (assembly != null)
                return assembly;
            return FindPart(id.ID);
        }

        public WorkPlaneHandler GetWorkPlaneHandler()
        {
            return workPlaneHandler;
        }

        internal static Assembly FindAssembly(int id)
        {
            return file.Assemblies.Find(assembly => assembly.Id == id);
        }

        internal static Part FindPart(int id)
        {
            return file.Parts.Find(part => part.Id == id);
        }

        private class ModelFile
        {
            public List<Assembly> Assemblies { get; set; } = new List<Assembly>();
            public List<Part> Parts { get; set; } = new List<Part>();
        }
    }

    public abstract class ModelObject
    {
    }

    public class Assembly : ModelObject
    {
        [JsonInclude] internal int Id { get; set; }
        [JsonInclude] internal int MainPart { get; set; }
        [JsonInclude] internal List<int> Secondaries { get; set; } = new List<int>();
        [JsonInclude] internal List<int> SubAssemblies { get; set; } = new List<int>();

        public ModelObject GetMainPart()
        {
            return Model.FindPart(MainPart);
        }

        public ArrayList GetSecondaries()
        {
            return new ArrayList(Secondaries.ConvertAll(Model.FindPart));
        }

        public ArrayList GetSubAssemblies()
        {
            return new ArrayList(SubAssemblies.ConvertAll(Model.FindAssembly));
        }
    }

    /// <summary>
    /// A straight prism: Contour, in the part's own system, extruded along its Z from Bottom to Top.
    /// </summary>
    public class Part : ModelObject
    {
        public string Class { get; set; }
        [JsonInclude] internal int Id { get; set; }
        [JsonInclude] internal string Material { get; set; }
        [JsonInclude] internal double[] Origin { get; set; } = { 0, 0, 0 };
        [JsonInclude] internal double[] AxisX { get; set; } = { 1, 0, 0 };
        [JsonInclude] internal double[] AxisY { get; set; } = { 0, 1, 0 };
        [JsonInclude] internal List<double[]> Contour { get; set; } = new List<double[]>();
        [JsonInclude] internal double Bottom { get; set; }
        [JsonInclude] internal double Top { get; set; }
        [JsonInclude] internal List<int> Cuts { get; set; } = new List<int>();

        /// <summary>
        /// Gives MATERIAL_TYPE, the part's material; no other property.
        /// </summary>
        public bool GetReportProperty(string name, ref string value)
        {
            if (name != "MATERIAL_TYPE" || Material == null)
                return false;
            value = Material;
            return true;
        }

        public CoordinateSystem GetCoordinateSystem()
        {
            return new CoordinateSystem(new Point(Origin[0], Origin[1], Origin[2]),
                new Vector(AxisX[0], AxisX[1], AxisX[2]), new Vector(AxisY[0], AxisY[1], AxisY[2]));
        }

        public Solid GetSolid()
        {
            return new Solid(this);
        }

        /// <summary>
        /// RAW and NORMAL give the same solid: the stand-in applies no cuts.
        /// </summary>
        public Solid GetSolid(Solid.SolidCreationTypeEnum type)
        {
            return new Solid(this);
        }

        /// <summary>
        /// One BooleanPart for each part that Cuts names.
        /// </summary>
        public ModelObjectEnumerator GetBooleans()
        {
            List<ModelObject> booleans = new List<ModelObject>();
            foreach (int id in Cuts)
                booleans.Add(new BooleanPart { OperativePart = Model.FindPart(id) });
            return new ModelObjectEnumerator(booleans);
        }
    }

    public class BooleanPart : ModelObject
    {
        public Part OperativePart { get; set; }
    }

    public class ModelObjectEnumerator : ItemEnumerator<ModelObject>
    {
        internal ModelObjectEnumerator(IEnumerable<ModelObject> items) : base(items)
        {
        }
    }

    public class WorkPlaneHandler
    {
        private TransformationPlane current = new TransformationPlane(
            new CoordinateSystem(new Point(0, 0, 0), new Vector(1, 0, 0), new Vector(0, 1, 0)));

        public TransformationPlane GetCurrentTransformationPlane()
        {
            return current;
        }

        public bool SetCurrentTransformationPlane(TransformationPlane plane)
        {
            current = plane;
            return true;
        }
    }

    /// <summary>
    /// A work plane: while current, coordinates are given in its coordinate system.
    /// </summary>
    public class TransformationPlane
    {
        internal readonly CoordinateSystem System;

        public TransformationPlane(CoordinateSystem system)
        {
            System = system;
        }
    }
}
