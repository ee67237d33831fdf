// Stand-in for the CNHVoyager2 COM objects. No Voyager2 card can be read here: this is a plain
// stand-in whose card opens nothing (OpenCard leaves it empty). The objects are plain fillable
// classes, so a card's contents can be set up by hand and read through the interfaces.
using System;
using System.Collections.Generic;

namespace CNHVoyager2
{
    public static class CNHV2ClassFactory
    {
        // No key, no card; the card given holds nothing a key would unlock.
        public static void CreateInstanceLic(string lic, out ICNHV2Card card)
        {
            card = string.IsNullOrEmpty(lic) ? null : new CNHV2Card();
        }
    }

    public class CNHV2Card : ICNHV2Card
    {
        public ICNHV2FarmColl FarmCollection { get; set; } = new CNHV2FarmColl();
        public ICNHV2TaskColl TaskCollection { get; set; } = new CNHV2TaskColl();

        public void OpenCard(string folder)
        {
        }
    }

    public class CNHV2Farm : ICNHV2Farm
    {
        public string SUID { get; set; }
        public string Name { get; set; }
        public string GrowerSUID { get; set; }
        public string GrowerName { get; set; }
        public ICNHV2FieldColl FieldCollection { get; set; } = new CNHV2FieldColl();
    }

    public class CNHV2Field : ICNHV2Field
    {
        public string SUID { get; set; }
        public string Name { get; set; }
        public ICNHV2Farm Farm { get; set; }
        public ICNHV2Boundary Boundary { get; set; }
        public ICNHV2GuidanceColl GuidanceCollection { get; set; } = new CNHV2GuidanceColl();
        public ICNHV2ObstacleColl Obstacles { get; set; } = new CNHV2ObstacleColl();

        // Dadt3 is the field's obstacle collection.
        public ICNHV2ObstacleColl GetAdditionalInterface(CNHV2DAdditionalInterface i)
        {
            return i == CNHV2DAdditionalInterface.Dadt3 ? Obstacles : null;
        }
    }

    public class CNHV2Boundary : ICNHV2Boundary
    {
        public ICNHV2BoundaryPolygonColl BoundaryPolygonCollection { get; set; } = new CNHV2BoundaryPolygonColl();
    }

    public class CNHV2BoundaryPolygon : ICNHV2BoundaryPolygon
    {
        public string Name { get; set; }
        public ICNHV2SpatialPolygon SpatialPolygon { get; set; }
    }

    public class CNHV2Obstacle : ICNHV2Obstacle
    {
        public string Name { get; set; }
        public ICNHV2SpatialPolygon SpatialPolygon { get; set; }
    }

    public class CNHV2SpatialPolygon : ICNHV2SpatialPolygon
    {
        public CNHV2PolygonType Type { get; set; }
        public ICNHV2SpatialPointColl SpatialPointCollection { get; set; } = new CNHV2SpatialPointColl();
    }

    public class CNHV2SpatialPoint : ICNHV2SpatialPoint
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class CNHV2Guidance : ICNHV2Guidance
    {
        public string SUID { get; set; }
        public string Name { get; set; }
        public string SwathGroup { get; set; }
        public CNHV2SwathType SwathType { get; set; }
        public ICNHV2SpatialPointColl SpatialPointCollection { get; set; } = new CNHV2SpatialPointColl();
    }

    public class CNHV2Task : ICNHV2Task
    {
        public string SUID { get; set; }
        public string Name { get; set; }
        public string OperationName { get; set; }
        public CNHV2OperationType OperationType { get; set; }
        public bool HasSpatialData { get; set; }
        public ICNHV2Field Field { get; set; }
        public ICNHV2DatasetColl DatasetCollection { get; set; } = new CNHV2DatasetColl();
    }

    public class CNHV2Dataset : ICNHV2Dataset
    {
        public ICNHV2DatasetSampleColl DatasetSampleCollection { get; set; } = new CNHV2DatasetSampleColl();
    }

    public class CNHV2DatasetSample : ICNHV2DatasetSample
    {
        public int ID { get; set; }
        public int ID_VBSafe { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Elevation { get; set; }
        public double Heading { get; set; }
        public double Distance { get; set; }
        public double Width { get; set; }
        public double SamplingInterval { get; set; }
        public int NumSatellites { get; set; }
        public object GPSFixStatus { get; set; }
        public DateTime Timestamp { get; set; }
        public CNHV2WorkStatusType WorkStatus { get; set; }
        public ICNHV2AttributeColl AttributeCollection { get; set; } = new CNHV2AttributeColl();
    }

    public class CNHV2Attribute : ICNHV2Attribute
    {
        public CNHV2AttributeType Type { get; set; }
        public double Value { get; set; }
    }

    // Collections are lists: Entry/get_Entry index them, Is*InColl find by SUID (null if absent).
    public class CNHV2Coll<T> : List<T>
    {
        public T Entry(int i) { return this[i]; }
        public T get_Entry(int i) { return this[i]; }
    }

    public class CNHV2FarmColl : CNHV2Coll<ICNHV2Farm>, ICNHV2FarmColl
    {
        public void IsFarmInColl(ref string suid, ref ICNHV2Farm farm) { string s = suid; farm = Find(x => x.SUID == s); }
    }

    public class CNHV2FieldColl : CNHV2Coll<ICNHV2Field>, ICNHV2FieldColl
    {
        public void IsFieldInColl(ref string suid, ref ICNHV2Field field) { string s = suid; field = Find(x => x.SUID == s); }
    }

    public class CNHV2TaskColl : CNHV2Coll<ICNHV2Task>, ICNHV2TaskColl
    {
        public void IsTaskInColl(ref string suid, ref ICNHV2Task task) { string s = suid; task = Find(x => x.SUID == s); }
    }

    public class CNHV2BoundaryPolygonColl : CNHV2Coll<ICNHV2BoundaryPolygon>, ICNHV2BoundaryPolygonColl { }
    public class CNHV2ObstacleColl : CNHV2Coll<ICNHV2Obstacle>, ICNHV2ObstacleColl { }
    public class CNHV2SpatialPointColl : CNHV2Coll<ICNHV2SpatialPoint>, ICNHV2SpatialPointColl { }
    public class CNHV2GuidanceColl : CNHV2Coll<ICNHV2Guidance>, ICNHV2GuidanceColl { }
    public class CNHV2DatasetColl : CNHV2Coll<ICNHV2Dataset>, ICNHV2DatasetColl { }
    public class CNHV2DatasetSampleColl : CNHV2Coll<ICNHV2DatasetSample>, ICNHV2DatasetSampleColl { }
    public class CNHV2AttributeColl : CNHV2Coll<ICNHV2Attribute>, ICNHV2AttributeColl { }
}
