/*
 * Writes small JSON models to a temporary file and opens each one as the current model. It then
 * finds the plug-ins through MEF in BrineTia.dll by their CustomProperty metadata, asks them for
 * properties of assembly ids, and checks the double, integer and string forms. Model.Open replaces
 * the shared static model and resets the work plane, so every test opens its own model before its
 * first query. The plug-in instances are created once and reused by every test.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.IO;
using System.Linq;
using Tekla.Structures.CustomPropertyPlugin;
using Tekla.Structures.Model;
using Xunit;

namespace BrineTia.Tests
{
    /// <summary>
    /// The plug-ins as the host reaches them: through MEF, by their CustomProperty name, on a model
    /// file written by each test. One class, since the open model and its work plane are shared.
    /// </summary>
    public class PluginTests
    {
        private const string Length = "CUSTOM.SELDERIO_LENGTH";
        private const string Height = "CUSTOM.SELDERIO_HEIGHT";
        private const string Area = "CUSTOM.SELDERIO_INSULATION_AREA";

        /// <summary>
        /// Built once for the class; each Lazy creates its plug-in on the first Value and keeps it,
        /// so later tests get the same instance.
        /// </summary>
        private static readonly List<Lazy<ICustomPropertyPlugin, IDictionary<string, object>>> Exports =
            new CompositionContainer(new AssemblyCatalog(Path.Combine(AppContext.BaseDirectory, "BrineTia.dll")))
                .GetExports<ICustomPropertyPlugin, IDictionary<string, object>>().ToList();

        /// <summary>
        /// Single throws unless exactly one export carries that CustomProperty name.
        /// </summary>
        private static ICustomPropertyPlugin Plugin(string name)
        {
            return Exports.Single(export => (string)export.Metadata["CustomProperty"] == name).Value;
        }

        private static string Part(int id, string partClass, string material, int x0, int y0, int x1, int y1, int bottom, int top, string axes = "")
        {
            return $$"""
                { "id": {{id}}, "class": "{{partClass}}", "material": "{{material}}", {{axes}}
                  "contour": [[{{x0}}, {{y0}}], [{{x1}}, {{y0}}], [{{x1}}, {{y1}}], [{{x0}}, {{y1}}]], "bottom": {{bottom}}, "top": {{top}} }
                """;
        }

        private static void Open(string assemblies, params string[] parts)
        {
            string path = Path.GetTempFileName();
            // Model.Open reads the whole text before returning, so the file can be deleted right
            // after.
            File.WriteAllText(path, $$"""{ "assemblies": [{{assemblies}}], "parts": [{{string.Join(", ", parts)}}] }""");
            Model.Open(path);
            File.Delete(path);
        }

        /// <summary>
        /// Assembly 1: a concrete slab 6000 x 3000 and a class "104" part 6200 x 3200 centred on it.
        /// </summary>
        private static void OpenSlab(string insulationMaterial = "EPS", string axes = "")
        {
            Open("""{ "id": 1, "mainPart": 10, "secondaries": [11] }""",
                Part(10, "1", "CONCRETE", 0, 0, 6000, 3000, 0, 200, axes),
                Part(11, "104", insulationMaterial, -100, -100, 6100, 3100, 200, 350, axes));
        }

        /// <summary>
        /// 6200 x 3200 is the insulation's outline, 100 beyond the concrete on each side; 1840000
        /// is 6200·3200 − 6000·3000, the insulation footprint outside the concrete.
        /// </summary>
        [Theory]
        [InlineData(Length, 6200)]
        [InlineData(Height, 3200)]
        [InlineData(Area, 1840000)]
        public void EachPropertyMeasuresTheConcreteWithItsInsulation(string name, int expected)
        {
            OpenSlab();
            Assert.Equal(expected, Plugin(name).GetDoubleProperty(1));
            Assert.Equal(expected, Plugin(name).GetIntegerProperty(1));
            Assert.Equal(expected.ToString(CultureInfo.InvariantCulture), Plugin(name).GetStringProperty(1));
        }

        [Fact]
        public void APartOrAnIdThatNamesNothingGivesMinusOne()
        {
            OpenSlab();
            foreach (string name in new[] { Length, Height, Area })
            {
                // 10 is a part, not an assembly, and 99 names nothing; both give -1 in every form.
                foreach (int id in new[] { 10, 99 })
                {
                    Assert.Equal(-1, Plugin(name).GetDoubleProperty(id));
                    Assert.Equal(-1, Plugin(name).GetIntegerProperty(id));
                    Assert.Equal("-1", Plugin(name).GetStringProperty(id));
                }
            }
        }

        [Fact]
        public void APartNeitherConcreteNorClass104CountsInNoExtent()
        {
            Open("""{ "id": 1, "mainPart": 10, "secondaries": [11] }""",
                Part(10, "1", "CONCRETE", 0, 0, 6000, 3000, 0, 200),
                Part(11, "1", "STEEL", -500, -500, 7000, 4000, 200, 210));
            // The steel part reaches from -500 to 7000, yet the expected extents stay the
            // concrete's 6000 x 3000.
            Assert.Equal(6000, Plugin(Length).GetDoubleProperty(1));
            Assert.Equal(3000, Plugin(Height).GetDoubleProperty(1));
        }

        [Fact]
        public void AClass104PartOfConcreteIsInsulationForTheArea()
        {
            OpenSlab("CONCRETE");
            Assert.Equal(1840000, Plugin(Area).GetDoubleProperty(1));
        }

        [Fact]
        public void PartsOfASubAssemblyCount()
        {
            Open("""{ "id": 1, "mainPart": 10, "subAssemblies": [2] }, { "id": 2, "mainPart": 11 }""",
                Part(10, "1", "CONCRETE", 0, 0, 6000, 3000, 0, 200),
                Part(11, "104", "EPS", -100, -100, 6100, 3100, 200, 350));
            // Part 11 belongs only to sub-assembly 2, yet assembly 1 gives the same values as the
            // flat slab.
            Assert.Equal(6200, Plugin(Length).GetDoubleProperty(1));
            Assert.Equal(1840000, Plugin(Area).GetDoubleProperty(1));
        }

        [Fact]
        public void AnUprightAssemblyMeasuresAsLyingFlatAndTheWorkPlaneIsPutBack()
        {
            // Local X along global Y and local Y along global Z stand the slab upright.
            // Assert.Same checks that the very same work-plane object is current afterwards.
            OpenSlab(axes: "\"axisX\": [0, 1, 0], \"axisY\": [0, 0, 1],");
            WorkPlaneHandler handler = new Model().GetWorkPlaneHandler();
            TransformationPlane before = handler.GetCurrentTransformationPlane();
            Assert.Equal(6200, Plugin(Length).GetDoubleProperty(1));
            Assert.Equal(3200, Plugin(Height).GetDoubleProperty(1));
            Assert.Equal(1840000, Plugin(Area).GetDoubleProperty(1));
            Assert.Same(before, handler.GetCurrentTransformationPlane());
        }

        [Fact]
        public void TheIntegerAreaTruncatesWhereTheDoubleRoundsUp()
        {
            // The main part is itself insulation: a triangle of area 1501.5.
            Open("""{ "id": 1, "mainPart": 10 }""",
                """{ "id": 10, "class": "104", "contour": [[0, 0], [1001, 0], [0, 3]], "top": 10 }""");
            // Bottom and material are left out, so bottom is 0 and Material is null; with no
            // concrete part, the expected area is the whole triangle.
            Assert.Equal(1502, Plugin(Area).GetDoubleProperty(1));
            Assert.Equal(1501, Plugin(Area).GetIntegerProperty(1));
            Assert.Equal("1502", Plugin(Area).GetStringProperty(1));
        }
    }
}
