// Stand-in for the farm model of Trimble.Ag.FarmModel (what a Trimble AgData card holds): plain
// classes that keep what they are given; lists start empty and are filled by whoever reads a card.
using System;
using System.Collections.Generic;
using Trimble.Ag.FarmModel.Guidance;
using Trimble.Ag.FarmModel.Spatial;

namespace Trimble.Ag.FarmModel
{
    public class Summary
    {
        public List<Client> Clients { get; set; } = new List<Client>();
        public List<Farm> Farms { get; set; } = new List<Farm>();
        public List<Field> Fields { get; set; } = new List<Field>();
        public List<Task> Tasks { get; set; } = new List<Task>();
    }

    public class Client
    {
        public Client(string key) { Key = key; }
        public string Key { get; }
        public string Name { get; set; }
        public DateTime? UpdatedUTC { get; set; }
    }

    public class Farm
    {
        public Farm(string key) { Key = key; }
        public string Key { get; }
        public string Name { get; set; }
        public Client Client { get; set; }
        public DateTime? UpdatedUTC { get; set; }
    }

    public class Field
    {
        public Field(string key) { Key = key; }
        public string Key { get; }
        public string Name { get; set; }
        public Farm Farm { get; set; }
        public DateTime? UpdatedUTC { get; set; }
        public MultiPolygon Boundary { get; set; }
        public DateTime? BoundaryUpdatedUTC { get; set; }
        public List<GuidanceGroup> GuidanceGroups { get; set; } = new List<GuidanceGroup>();
        public List<Landmark> Landmarks { get; set; } = new List<Landmark>();
    }

    // The importer sorts landmarks by these numbers: 0 by the kind of geometry, 38 as flags,
    // any other as obstacles; its handling of the two names matches 0 and 38.
    public enum LandmarkType
    {
        ObstacleLine = 0,
        DoNotApply = 38
    }

    // Geometry is a Spatial.Point, Line, Polygon or MultiPolygon.
    public class Landmark
    {
        public string Name { get; set; }
        public LandmarkType Type { get; set; }
        public object Geometry { get; set; }
        public DateTime? UpdatedUTC { get; set; }
    }

    public class Headland
    {
        public string Name { get; set; }
        public List<Point> Points { get; set; } = new List<Point>();
        public DateTime? UpdatedUTC { get; set; }
    }

    // The importer names tasks by these words (TRIMBLE.NomeAmigavel).
    public enum TaskType
    {
        Unknown,
        Planting,
        Seeding,
        Harvest,
        Spraying,
        Spreading,
        LandPrep,
        FarmMaint,
        Transport,
        Other
    }

    public class Task
    {
        public string Name { get; set; }
        public TaskType Type { get; set; }
        public Field Field { get; set; }
        public Crop Crop { get; set; }
        public List<Session> Sessions { get; set; } = new List<Session>();
        public DateTime? UpdatedUTC { get; set; }
    }

    public class Crop
    {
        public string Name { get; set; }
    }

    public class Product
    {
        public string Name { get; set; }
    }

    public class ProductUse
    {
        public Product Product { get; set; }
    }

    public class Session
    {
        public List<ProductUse> Products { get; set; } = new List<ProductUse>();
        public List<DataSet> DataSets { get; set; } = new List<DataSet>();
    }

    public class DataSet
    {
        public List<Sample> Samples { get; set; } = new List<Sample>();
    }

    // Geometry is the Spatial.Polygon covered by the sample.
    public class Sample
    {
        public DateTime? CreatedUTC { get; set; }
        public object Geometry { get; set; }
        public List<SampleValue> SampleValues { get; set; } = new List<SampleValue>();
    }

    public class SampleValue
    {
        public SensorUseValue SensorUseValue { get; set; }
    }

    public class SensorUseValue
    {
        public SensorUse SensorUse { get; set; }
        public double Value { get; set; }
    }

    public class SensorUse
    {
        public Sensor Sensor { get; set; }
    }

    public class Sensor
    {
        public string Key { get; set; }
        public object Units { get; set; }
    }

    // Only looked up by number (TRIMBLE.GetGPS); the callers name no quality.
    public enum GPSQuality
    {
    }
}
