// Stand-in for the ADAPT representation and unit systems (AgGateway.ADAPT.Representation.*) and the ISO
// plugin's DDI mapper. The real ones load RepresentationSystem.xml and UnitSystem.xml, which are not here:
// the data locations are only kept. Units convert by scale and offset to their dimension's reference unit,
// taken from a built-in table of length units (metre = 1) or else from the unit's own Scale/Offset; other
// conversions throw. Without the enumeration tables ToInternalRepresentation has nothing to give (null),
// and the DDI mapper knows only the ISO 11783-11 DDIs whose codes the import program tests.
using System;
using System.Collections.Generic;
using Rep = AgGateway.ADAPT.ApplicationDataModel.Representations;

namespace AgGateway.ADAPT.Representation.RepresentationSystem
{
    public static class RepresentationManager
    {
        public static string RepresentationSystemDataLocation { get; set; }
    }

    public class EnumerationMemberInternal
    {
        public string DomainId { get; set; }
        public string Name { get; set; }
    }

    public class EnumeratedRepresentationInternal
    {
        public List<EnumerationMemberInternal> EnumerationMembers { get; set; } = new List<EnumerationMemberInternal>();
    }
}

namespace AgGateway.ADAPT.Representation.RepresentationSystem.ExtensionMethods
{
    public static class RepresentationExtensions
    {
        public static EnumeratedRepresentationInternal ToInternalRepresentation(this Rep.EnumeratedRepresentation representation)
        {
            return null;
        }
    }
}

namespace AgGateway.ADAPT.Representation.UnitSystem
{
    using AgGateway.ADAPT.ApplicationDataModel.Common;

    public static class UnitSystemManager
    {
        public static string UnitSystemDataLocation { get; set; }
    }

    public class UnitOfMeasure
    {
        internal string Code;
        internal UnitOfMeasureDimensionEnum Dimension;
        internal double Scale;
        internal double Offset;
    }
}

namespace AgGateway.ADAPT.Representation.UnitSystem.ExtensionMethods
{
    using AgGateway.ADAPT.ApplicationDataModel.Common;
    using Uom = AgGateway.ADAPT.Representation.UnitSystem.UnitOfMeasure;

    public static class UnitOfMeasureExtensions
    {
        private static readonly Dictionary<string, double> Metres = new Dictionary<string, double>
        {
            { "m", 1 }, { "cm", 0.01 }, { "mm", 0.001 }, { "km", 1000 }, { "in", 0.0254 }, { "ft", 0.3048 }, { "yd", 0.9144 }, { "mi", 1609.344 }
        };

        public static Uom ToInternalUom(this UnitOfMeasure unit)
        {
            Uom uom = new Uom { Code = unit.Code, Dimension = unit.Dimension, Scale = unit.Scale, Offset = unit.Offset };
            if (unit.Code != null && Metres.TryGetValue(unit.Code.Trim(), out double scale))
            {
                uom.Dimension = UnitOfMeasureDimensionEnum.Length;
                uom.Scale = scale;
                uom.Offset = 0;
            }
            return uom;
        }

        public static double ConvertToUnit(this NumericValue value, Uom target)
        {
            Uom source = value.UnitOfMeasure?.ToInternalUom();
            if (source != null && source.Code == target.Code)
            {
                return value.Value;
            }
            if (source == null || source.Scale == 0 || target.Scale == 0 || source.Dimension != target.Dimension)
            {
                throw new InvalidOperationException("Cannot convert from " + source?.Code + " to " + target.Code);
            }
            return (value.Value * source.Scale + source.Offset - target.Offset) / target.Scale;
        }
    }
}

namespace AgGateway.ADAPT.ISOv4Plugin.Representation
{
    public class RepresentationMapper
    {
        private static readonly Dictionary<int, string[]> Ddis = new Dictionary<int, string[]>
        {
            { 0x0001, new[] { "vrAppRateVolumeTarget", "Setpoint Volume Per Area Application Rate" } },
            { 0x0002, new[] { "vrAppRateVolumeActual", "Actual Volume Per Area Application Rate" } },
            { 0x0006, new[] { "vrAppRateMassTarget", "Setpoint Mass Per Area Application Rate" } },
            { 0x0007, new[] { "vrAppRateMassActual", "Actual Mass Per Area Application Rate" } },
            { 0x0043, new[] { "vrWorkingWidthActual", "Actual Working Width" } }
        };

        public Rep.Representation Map(int ddi)
        {
            return Ddis.TryGetValue(ddi, out string[] rep) ? new Rep.NumericRepresentation { Code = rep[0], Description = rep[1] } : null;
        }
    }
}
