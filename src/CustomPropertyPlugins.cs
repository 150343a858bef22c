/*
 * Registers three report properties with Tekla Structures through MEF exports. Each plugin takes
 * the object id it is given, looks up the model object and calls one AreaCalculator extension
 * method. The double and string variants round to a whole number. The string variant formats with
 * the invariant culture. The integer variant casts the value directly.
 */
using ClipperLib;
using System.ComponentModel.Composition;
using Tekla.Structures;
using Tekla.Structures.CustomPropertyPlugin;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using System;
using System.Globalization;

namespace BrineTia
{
    /// <summary>
    /// Report property CUSTOM.SELDERIO_INSULATION_AREA. The integer variant truncates instead of
    /// rounding, and -1 is passed through for non-assemblies.
    /// </summary>
    [Export(typeof(ICustomPropertyPlugin))]
    [ExportMetadata("CustomProperty", "CUSTOM.SELDERIO_INSULATION_AREA")]
    public class BrineTia : ICustomPropertyPlugin
    {

        public double GetDoubleProperty(int objectId)
        {
            // A fresh Model connection is created on every call, and no state is kept between
            // calls.
            return Math.Round(new Model().SelectModelObject(new Identifier(objectId)).AreaInsulation(), 0);
        }

        public int GetIntegerProperty(int objectId)
        {
            // Example: an area of 1234.7 gives 1234 here, but 1235 from the double and string
            // variants.
            return (int)new Model().SelectModelObject(new Identifier(objectId)).AreaInsulation();
        }

        public string GetStringProperty(int objectId)
        {
            return Math.Round(new Model().SelectModelObject(new Identifier(objectId)).AreaInsulation(), 0).ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Report property CUSTOM.SELDERIO_LENGTH, the local X extent including insulation.
    /// </summary>
    [Export(typeof(ICustomPropertyPlugin))]
    [ExportMetadata("CustomProperty", "CUSTOM.SELDERIO_LENGTH")]
    public class SeldeRioLength : ICustomPropertyPlugin
    {

        public double GetDoubleProperty(int objectId)
        {
            return Math.Round(new Model().SelectModelObject(new Identifier(objectId)).LengthWithInsulation(), 0);
        }

        public int GetIntegerProperty(int objectId)
        {
            // LengthWithInsulation already rounds, so for a finite result this cast gives the same
            // whole number as the double variant.
            return (int)new Model().SelectModelObject(new Identifier(objectId)).LengthWithInsulation();
        }

        public string GetStringProperty(int objectId)
        {
            return Math.Round(new Model().SelectModelObject(new Identifier(objectId)).LengthWithInsulation(), 0).ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Report property CUSTOM.SELDERIO_HEIGHT, the local Y extent including insulation.
    /// </summary>
    [Export(typeof(ICustomPropertyPlugin))]
    [ExportMetadata("CustomProperty", "CUSTOM.SELDERIO_HEIGHT")]
    public class SeldeRioHeight : ICustomPropertyPlugin
    {

        public double GetDoubleProperty(int objectId)
        {
            return Math.Round(new Model().SelectModelObject(new Identifier(objectId)).HeightWithInsulation(), 0);
        }

        public int GetIntegerProperty(int objectId)
        {
            // HeightWithInsulation already rounds, so for a finite result this cast gives the same
            // whole number as the double variant.
            return (int)new Model().SelectModelObject(new Identifier(objectId)).HeightWithInsulation();
        }

        public string GetStringProperty(int objectId)
        {
            return Math.Round(new Model().SelectModelObject(new Identifier(objectId)).HeightWithInsulation(), 0).ToString(CultureInfo.InvariantCulture);
        }
    }
}
