// Stand-in for the ADAPT application data model (AgGateway.ADAPT.ApplicationDataModel.*): plain classes
// with the members the import program uses. Lists start empty so callers can Add; every new object gets
// its own CompoundIdentifier.ReferenceId, by which the model's objects refer to each other.
using System;
using System.Collections.Generic;
using System.Threading;

namespace AgGateway.ADAPT.ApplicationDataModel.Common
{
    public class CompoundIdentifier
    {
        private static int _lastId;
        public int ReferenceId { get; } = Interlocked.Increment(ref _lastId);
        public List<UniqueId> UniqueIds { get; set; } = new List<UniqueId>();
    }

    public enum IdTypeEnum { UUID }

    public class UniqueId
    {
        public string Id { get; set; }
        public IdTypeEnum IdType { get; set; }
    }

    public class ContextItem
    {
        public string Value { get; set; }
    }

    public class TimeScope
    {
        public DateTime? TimeStamp1 { get; set; }
    }

    public enum UnitOfMeasureDimensionEnum { Length }

    public class UnitOfMeasure
    {
        public string Code { get; set; }
        public UnitOfMeasureDimensionEnum Dimension { get; set; }
        public bool IsReferenceForDimension { get; set; }
        public double Offset { get; set; }
        public double Scale { get; set; }
    }

    public class NumericValue
    {
        public UnitOfMeasure UnitOfMeasure { get; set; }
        public double Value { get; set; }
    }

    public enum OperationTypeEnum
    {
        Unknown, Baling, CropProtection, DataCollection, Fertilizing, ForageHarvesting, Harvesting, Irrigation,
        Mowing, SowingAndPlanting, Swathing, Tillage, Transport, Wrapping
    }
}

namespace AgGateway.ADAPT.ApplicationDataModel.Shapes
{
    public enum ShapeTypeEnum { Point, MultiPoint, LineString, LinearRing, Polygon, MultiPolygon }

    public abstract class Shape
    {
        public abstract ShapeTypeEnum Type { get; }
    }

    public class Point : Shape
    {
        public override ShapeTypeEnum Type => ShapeTypeEnum.Point;
        public double X { get; set; }
        public double Y { get; set; }
        public double? Z { get; set; }
    }

    public class MultiPoint : Shape
    {
        public override ShapeTypeEnum Type => ShapeTypeEnum.MultiPoint;
        public List<Point> Points { get; set; } = new List<Point>();
    }

    public class LineString : Shape
    {
        public override ShapeTypeEnum Type => ShapeTypeEnum.LineString;
        public List<Point> Points { get; set; } = new List<Point>();
    }

    public class LinearRing : Shape
    {
        public override ShapeTypeEnum Type => ShapeTypeEnum.LinearRing;
        public List<Point> Points { get; set; } = new List<Point>();
    }

    public class Polygon : Shape
    {
        public override ShapeTypeEnum Type => ShapeTypeEnum.Polygon;
        public List<Common.ContextItem> ContextItems { get; set; } = new List<Common.ContextItem>();
        public LinearRing ExteriorRing { get; set; }
        public List<LinearRing> InteriorRings { get; set; } = new List<LinearRing>();
    }

    public class MultiPolygon : Shape
    {
        public override ShapeTypeEnum Type => ShapeTypeEnum.MultiPolygon;
        public List<Polygon> Polygons { get; set; } = new List<Polygon>();
    }
}

namespace AgGateway.ADAPT.ApplicationDataModel.Logistics
{
    using AgGateway.ADAPT.ApplicationDataModel.Common;

    public class Grower
    {
        public CompoundIdentifier Id { get; } = new CompoundIdentifier();
        public string Name { get; set; }
    }

    public class Farm
    {
        public CompoundIdentifier Id { get; } = new CompoundIdentifier();
        public string Description { get; set; }
        public int? GrowerId { get; set; }
    }

    public class Field
    {
        public CompoundIdentifier Id { get; } = new CompoundIdentifier();
        public string Description { get; set; }
        public int? GrowerId { get; set; }
        public int? FarmId { get; set; }
        public int? ActiveBoundaryId { get; set; }
        public List<int> GuidanceGroupIds { get; set; } = new List<int>();
    }
}

namespace AgGateway.ADAPT.ApplicationDataModel.FieldBoundaries
{
    using AgGateway.ADAPT.ApplicationDataModel.Common;
    using AgGateway.ADAPT.ApplicationDataModel.Shapes;

    public class FieldBoundary
    {
        public CompoundIdentifier Id { get; } = new CompoundIdentifier();
        public int FieldId { get; set; }
        public string Description { get; set; }
        public MultiPolygon SpatialData { get; set; } = new MultiPolygon();
        public List<Headland> Headlands { get; set; } = new List<Headland>();
        public List<InteriorBoundaryAttribute> InteriorBoundaryAttributes { get; set; } = new List<InteriorBoundaryAttribute>();
    }

    public abstract class Headland { }

    public class DrivenHeadland : Headland
    {
        public MultiPolygon SpatialData { get; set; }
    }

    public class InteriorBoundaryAttribute
    {
        public string Description { get; set; }
        public bool IsPassable { get; set; }
    }
}

namespace AgGateway.ADAPT.ApplicationDataModel.Guidance
{
    using AgGateway.ADAPT.ApplicationDataModel.Common;
    using AgGateway.ADAPT.ApplicationDataModel.Shapes;

    /// <summary>
    /// This stub has only three pattern types, unlike ADAPT, whose GuidancePatternTypeEnum also
    /// names A+ patterns, so nothing built on this model can carry an A+ type.
    /// </summary>
    public enum GuidancePatternTypeEnum { AbLine, AbCurve, CenterPivot }

    public class GuidanceGroup
    {
        public CompoundIdentifier Id { get; } = new CompoundIdentifier();
        public List<int> GuidancePatternIds { get; set; } = new List<int>();
    }

    public abstract class GuidancePattern
    {
        public CompoundIdentifier Id { get; } = new CompoundIdentifier();
        public string Description { get; set; }
        public abstract GuidancePatternTypeEnum GuidancePatternType { get; }
        public int? NumbersOfSwathsLeft { get; set; }
    }

    public class AbLine : GuidancePattern
    {
        public override GuidancePatternTypeEnum GuidancePatternType => GuidancePatternTypeEnum.AbLine;
        public Point A { get; set; }
        public Point B { get; set; }
    }

    public class AbCurve : GuidancePattern
    {
        public override GuidancePatternTypeEnum GuidancePatternType => GuidancePatternTypeEnum.AbCurve;
        public List<LineString> Shape { get; set; } = new List<LineString>();
    }

    public class PivotGuidancePattern : GuidancePattern
    {
        public override GuidancePatternTypeEnum GuidancePatternType => GuidancePatternTypeEnum.CenterPivot;
        public Point Center { get; set; }
    }
}

namespace AgGateway.ADAPT.ApplicationDataModel.Products
{
    using AgGateway.ADAPT.ApplicationDataModel.Common;

    public enum ProductTypeEnum { Mix, Variety, CropVariety = Variety }

    public class Crop
    {
        public CompoundIdentifier Id { get; } = new CompoundIdentifier();
        public string Name { get; set; }
    }

    public class Product
    {
        public CompoundIdentifier Id { get; } = new CompoundIdentifier();
        public string Description { get; set; }
        public ProductTypeEnum ProductType { get; set; }
    }

    public class CropVarietyProduct : Product
    {
        public int CropId { get; set; }
    }

    public class MixProduct : Product
    {
        public List<ProductComponent> ProductComponents { get; set; } = new List<ProductComponent>();
    }

    public class ProductComponent
    {
        public int IngredientId { get; set; }
    }
}

namespace AgGateway.ADAPT.ApplicationDataModel.Representations
{
    using AgGateway.ADAPT.ApplicationDataModel.Common;

    public class Representation
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }

    public class NumericRepresentation : Representation { }

    public class EnumeratedRepresentation : Representation { }

    public class RepresentationValue { }

    public class NumericRepresentationValue : RepresentationValue
    {
        public NumericRepresentation Representation { get; set; }
        public NumericValue Value { get; set; }
        public UnitOfMeasure UserProvidedUnitOfMeasure { get; set; }
    }

    public class EnumerationMember
    {
        public int Code { get; set; }
        public string Value { get; set; }
    }

    public class EnumeratedValue : RepresentationValue
    {
        public EnumeratedRepresentation Representation { get; set; }
        public EnumerationMember Value { get; set; }
    }
}

namespace AgGateway.ADAPT.ApplicationDataModel.Equipment
{
    using AgGateway.ADAPT.ApplicationDataModel.Common;
    using AgGateway.ADAPT.ApplicationDataModel.Representations;

    public enum DeviceElementTypeEnum { Machine, Implement }

    public class DeviceModel
    {
        public CompoundIdentifier Id { get; } = new CompoundIdentifier();
        public string Description { get; set; }
    }

    public class DeviceElement
    {
        public CompoundIdentifier Id { get; } = new CompoundIdentifier();
        public string Description { get; set; }
        public DeviceElementTypeEnum DeviceElementType { get; set; }
        public int DeviceModelId { get; set; }
        public string SerialNumber { get; set; }
    }

    public class DeviceElementConfiguration
    {
        public CompoundIdentifier Id { get; } = new CompoundIdentifier();
        public string Description { get; set; }
        public int DeviceElementId { get; set; }
    }

    public class ImplementConfiguration : DeviceElementConfiguration
    {
        public NumericRepresentationValue Width { get; set; }
        public NumericRepresentationValue PhysicalWidth { get; set; }
    }

    public class SectionConfiguration : DeviceElementConfiguration
    {
        public NumericRepresentationValue SectionWidth { get; set; }
    }

    public class Connector
    {
        public CompoundIdentifier Id { get; } = new CompoundIdentifier();
        public int DeviceElementConfigurationId { get; set; }
    }

    public class EquipmentConfiguration
    {
        public int Connector1Id { get; set; }
        public int? Connector2Id { get; set; }
    }

    public class EquipmentConfigurationGroup
    {
        public List<EquipmentConfiguration> EquipmentConfigurations { get; set; } = new List<EquipmentConfiguration>();
    }
}

namespace AgGateway.ADAPT.ApplicationDataModel.LoggedData
{
    using AgGateway.ADAPT.ApplicationDataModel.Common;
    using AgGateway.ADAPT.ApplicationDataModel.Equipment;
    using AgGateway.ADAPT.ApplicationDataModel.Representations;
    using AgGateway.ADAPT.ApplicationDataModel.Shapes;

    public class WorkingData
    {
        public Representation Representation { get; set; }
    }

    public class EnumeratedWorkingData : WorkingData { }

    public class SpatialRecord
    {
        internal readonly Dictionary<WorkingData, RepresentationValue> MeterValues = new Dictionary<WorkingData, RepresentationValue>();
        public Shape Geometry { get; set; }
        public EnumeratedValue SignalType { get; set; }
        public DateTime Timestamp { get; set; }

        public RepresentationValue GetMeterValue(WorkingData w)
        {
            return MeterValues.TryGetValue(w, out RepresentationValue v) ? v : null;
        }
    }

    public class DeviceElementUse
    {
        public int DeviceConfigurationId { get; set; }
        public Func<IEnumerable<WorkingData>> GetWorkingDatas { get; set; } = () => new List<WorkingData>();
    }

    public class OperationData
    {
        public CompoundIdentifier Id { get; } = new CompoundIdentifier();
        public OperationTypeEnum OperationType { get; set; }
        public List<int> ProductIds { get; set; } = new List<int>();
        public List<int> CoincidentOperationDataIds { get; set; } = new List<int>();
        public int SpatialRecordCount { get; set; }
        public int MaxDepth { get; set; }
        public Func<IEnumerable<SpatialRecord>> GetSpatialRecords { get; set; } = () => new List<SpatialRecord>();
        public Func<int, IEnumerable<DeviceElementUse>> GetDeviceElementUses { get; set; } = depth => new List<DeviceElementUse>();
    }

    public class LoggedData
    {
        public CompoundIdentifier Id { get; } = new CompoundIdentifier();
        public string Description { get; set; }
        public int? GrowerId { get; set; }
        public int? FarmId { get; set; }
        public int? FieldId { get; set; }
        public int? SummaryId { get; set; }
        public int? WorkRecordId { get; set; }
        public List<int> WorkItemIds { get; set; } = new List<int>();
        public List<TimeScope> TimeScopes { get; set; } = new List<TimeScope>();
        public EquipmentConfigurationGroup EquipmentConfigurationGroup { get; set; }
        public IEnumerable<OperationData> OperationData { get; set; } = new List<OperationData>();
        public Action ReleaseSpatialData { get; set; } = () => { };
    }
}

namespace AgGateway.ADAPT.ApplicationDataModel.Documents
{
    using AgGateway.ADAPT.ApplicationDataModel.Common;

    public class MeteredValue
    {
        public int? DeviceConfigurationId { get; set; }
    }

    public class StampedMeteredValues
    {
        public IEnumerable<MeteredValue> Values { get; set; } = new List<MeteredValue>();
    }

    public class Summary
    {
        public CompoundIdentifier Id { get; } = new CompoundIdentifier();
        public List<TimeScope> TimeScopes { get; set; } = new List<TimeScope>();
        public IEnumerable<StampedMeteredValues> SummaryData { get; set; } = new List<StampedMeteredValues>();
    }

    public class WorkItem
    {
        public CompoundIdentifier Id { get; } = new CompoundIdentifier();
        public List<int> WorkOrderIds { get; set; } = new List<int>();
    }

    public class WorkItemOperation
    {
        public string Description { get; set; }
    }

    public class WorkOrder
    {
        public CompoundIdentifier Id { get; } = new CompoundIdentifier();
        public string Description { get; set; }
    }

    public class WorkRecord
    {
        public CompoundIdentifier Id { get; } = new CompoundIdentifier();
        public string Description { get; set; }
    }
}

namespace AgGateway.ADAPT.ApplicationDataModel.ReferenceLayers
{
    using AgGateway.ADAPT.ApplicationDataModel.Common;
    using AgGateway.ADAPT.ApplicationDataModel.Shapes;

    public class ReferenceLayer
    {
        public List<int> FieldIds { get; set; } = new List<int>();
        public List<ContextItem> ContextItems { get; set; } = new List<ContextItem>();
        public List<TimeScope> TimeScopes { get; set; } = new List<TimeScope>();
    }

    public class ShapeReferenceLayer : ReferenceLayer
    {
        public IEnumerable<ShapeLookup> ShapeLookups { get; set; } = new List<ShapeLookup>();
    }

    public class ShapeLookup
    {
        public Shape Shape { get; set; }
    }
}

namespace AgGateway.ADAPT.ApplicationDataModel.ADM
{
    using AgGateway.ADAPT.ApplicationDataModel.Documents;
    using AgGateway.ADAPT.ApplicationDataModel.Equipment;
    using AgGateway.ADAPT.ApplicationDataModel.FieldBoundaries;
    using AgGateway.ADAPT.ApplicationDataModel.Guidance;
    using AgGateway.ADAPT.ApplicationDataModel.Logistics;
    using AgGateway.ADAPT.ApplicationDataModel.Products;
    using AgGateway.ADAPT.ApplicationDataModel.ReferenceLayers;
    using LD = AgGateway.ADAPT.ApplicationDataModel.LoggedData;

    public class ApplicationDataModel
    {
        public Catalog Catalog { get; set; } = new Catalog();
        public Documents Documents { get; set; } = new Documents();
        public IEnumerable<ReferenceLayer> ReferenceLayers { get; set; } = new List<ReferenceLayer>();
    }

    public class Catalog
    {
        public string Description { get; set; }
        public List<Grower> Growers { get; set; } = new List<Grower>();
        public List<Farm> Farms { get; set; } = new List<Farm>();
        public List<Field> Fields { get; set; } = new List<Field>();
        public List<FieldBoundary> FieldBoundaries { get; set; } = new List<FieldBoundary>();
        public List<GuidanceGroup> GuidanceGroups { get; set; } = new List<GuidanceGroup>();
        public List<GuidancePattern> GuidancePatterns { get; set; } = new List<GuidancePattern>();
        public List<Crop> Crops { get; set; } = new List<Crop>();
        public List<Product> Products { get; set; } = new List<Product>();
        public List<Connector> Connectors { get; set; } = new List<Connector>();
        public List<DeviceModel> DeviceModels { get; set; } = new List<DeviceModel>();
        public List<DeviceElement> DeviceElements { get; set; } = new List<DeviceElement>();
        public List<DeviceElementConfiguration> DeviceElementConfigurations { get; set; } = new List<DeviceElementConfiguration>();
    }

    public class Documents
    {
        public IEnumerable<LD.LoggedData> LoggedData { get; set; } = new List<LD.LoggedData>();
        public IEnumerable<Summary> Summaries { get; set; } = new List<Summary>();
        public IEnumerable<WorkItem> WorkItems { get; set; } = new List<WorkItem>();
        public IEnumerable<WorkItemOperation> WorkItemOperations { get; set; } = new List<WorkItemOperation>();
        public IEnumerable<WorkOrder> WorkOrders { get; set; } = new List<WorkOrder>();
        public IEnumerable<WorkRecord> WorkRecords { get; set; } = new List<WorkRecord>();
    }

    public interface IPlugin
    {
        void Initialize(string args = null);
        bool IsDataCardSupported(string path, object props = null);
        IList<ApplicationDataModel> Import(string path, object props = null);
    }
}
