// Stand-in for the COM interop of CNHVoyager2, the CNH Voyager2 data card library (Windows only):
// the interfaces and enums of a card's farms, fields, guidance and recorded tasks as the importer
// reads them. Collections enumerate their elements.
using System;
using System.Collections.Generic;

namespace CNHVoyager2
{
    public enum CNHV2AttributeType
    {
        CleanGrnFlw,
        CleanGrnMass,
        CropMoist,
        RawCropFlw,
        RawGrainFlw,
        RawMass
    }

    public enum CNHV2DAdditionalInterface
    {
        Dadt3
    }

    public enum CNHV2OperationType
    {
        OperationTypeApply,
        OperationTypeApplyStdOnMove,
        OperationTypeApplyStdSampling,
        OperationTypeApplyStdStationary,
        OperationTypeBale,
        OperationTypeForager,
        OperationTypeForagerOnMove,
        OperationTypeHarvest,
        OperationTypeHarvestCotton,
        OperationTypeHarvestCottonOnMove,
        OperationTypeHarvestStd,
        OperationTypeHarvestStdOnMove,
        OperationTypeHarvestStdStationary,
        OperationTypeMow,
        OperationTypePlant,
        OperationTypePlantStd,
        OperationTypeSwath,
        OperationTypeTillage
    }

    public enum CNHV2PolygonType
    {
        PolgyonTypeBoundary,
        PolgyonTypeObstacle
    }

    public enum CNHV2SwathType
    {
        SwathTypeABCurve,
        SwathTypeABLine,
        SwathTypeAdaptative,
        SwathTypeAdaptativeContourSwather,
        SwathTypeAdaptativeStackSwather
    }

    // A work status reads as its type name followed by the status (the importer strips the first
    // 19 characters, CNH.cs WorkStatus attribute), so it is a value with that text, not an enum.
    public struct CNHV2WorkStatusType
    {
        public static readonly CNHV2WorkStatusType WSHarvesting = new CNHV2WorkStatusType("WSHarvesting");
        private readonly string _name;

        public CNHV2WorkStatusType(string name) { _name = name; }
        public static bool operator ==(CNHV2WorkStatusType a, CNHV2WorkStatusType b) { return a._name == b._name; }
        public static bool operator !=(CNHV2WorkStatusType a, CNHV2WorkStatusType b) { return a._name != b._name; }
        public override bool Equals(object o) { return o is CNHV2WorkStatusType w && w._name == _name; }
        public override int GetHashCode() { return (_name ?? "").GetHashCode(); }
        public override string ToString() { return "CNHV2WorkStatusType" + _name; }
    }

    public interface ICNHV2Card
    {
        void OpenCard(string folder);
        ICNHV2FarmColl FarmCollection { get; }
        ICNHV2TaskColl TaskCollection { get; }
    }

    public interface ICNHV2Farm
    {
        string SUID { get; }
        string Name { get; }
        string GrowerSUID { get; }
        string GrowerName { get; }
        ICNHV2FieldColl FieldCollection { get; }
    }

    public interface ICNHV2Field
    {
        string SUID { get; }
        string Name { get; }
        ICNHV2Farm Farm { get; }
        ICNHV2Boundary Boundary { get; }
        ICNHV2GuidanceColl GuidanceCollection { get; }
        ICNHV2ObstacleColl GetAdditionalInterface(CNHV2DAdditionalInterface i);
    }

    public interface ICNHV2Boundary
    {
        ICNHV2BoundaryPolygonColl BoundaryPolygonCollection { get; }
    }

    public interface ICNHV2BoundaryPolygon
    {
        string Name { get; }
        ICNHV2SpatialPolygon SpatialPolygon { get; }
    }

    public interface ICNHV2Obstacle
    {
        string Name { get; }
        ICNHV2SpatialPolygon SpatialPolygon { get; }
    }

    public interface ICNHV2SpatialPolygon
    {
        CNHV2PolygonType Type { get; }
        ICNHV2SpatialPointColl SpatialPointCollection { get; }
    }

    public interface ICNHV2SpatialPoint
    {
        double Latitude { get; }
        double Longitude { get; }
    }

    public interface ICNHV2Guidance
    {
        string SUID { get; }
        string Name { get; }
        string SwathGroup { get; }
        CNHV2SwathType SwathType { get; }
        ICNHV2SpatialPointColl SpatialPointCollection { get; }
    }

    public interface ICNHV2Task
    {
        string SUID { get; }
        string Name { get; }
        string OperationName { get; }
        CNHV2OperationType OperationType { get; }
        bool HasSpatialData { get; }
        ICNHV2Field Field { get; }
        ICNHV2DatasetColl DatasetCollection { get; }
    }

    public interface ICNHV2Dataset
    {
        ICNHV2DatasetSampleColl DatasetSampleCollection { get; }
    }

    public interface ICNHV2DatasetSample
    {
        int ID { get; }
        int ID_VBSafe { get; }
        double Latitude { get; }
        double Longitude { get; }
        double Elevation { get; }
        double Heading { get; }
        double Distance { get; }
        double Width { get; }
        double SamplingInterval { get; }
        int NumSatellites { get; }
        object GPSFixStatus { get; }
        DateTime Timestamp { get; }
        CNHV2WorkStatusType WorkStatus { get; }
        ICNHV2AttributeColl AttributeCollection { get; }
    }

    public interface ICNHV2Attribute
    {
        CNHV2AttributeType Type { get; }
        double Value { get; }
    }

    public interface ICNHV2FarmColl : IEnumerable<ICNHV2Farm>
    {
        void IsFarmInColl(ref string suid, ref ICNHV2Farm farm);
    }

    public interface ICNHV2FieldColl : IEnumerable<ICNHV2Field>
    {
        void IsFieldInColl(ref string suid, ref ICNHV2Field field);
    }

    public interface ICNHV2TaskColl : IEnumerable<ICNHV2Task>
    {
        void IsTaskInColl(ref string suid, ref ICNHV2Task task);
    }

    public interface ICNHV2BoundaryPolygonColl : IEnumerable<ICNHV2BoundaryPolygon>
    {
        int Count { get; }
    }

    public interface ICNHV2ObstacleColl : IEnumerable<ICNHV2Obstacle>
    {
        int Count { get; }
    }

    public interface ICNHV2SpatialPointColl : IEnumerable<ICNHV2SpatialPoint>
    {
        ICNHV2SpatialPoint Entry(int i);
    }

    public interface ICNHV2GuidanceColl : IEnumerable<ICNHV2Guidance>
    {
        int Count { get; }
        ICNHV2Guidance get_Entry(int i);
    }

    public interface ICNHV2DatasetColl : IEnumerable<ICNHV2Dataset>
    {
        int Count { get; }
        ICNHV2Dataset get_Entry(int i);
    }

    public interface ICNHV2DatasetSampleColl : IEnumerable<ICNHV2DatasetSample>
    {
        int Count { get; }
    }

    public interface ICNHV2AttributeColl : IEnumerable<ICNHV2Attribute>
    {
    }
}
