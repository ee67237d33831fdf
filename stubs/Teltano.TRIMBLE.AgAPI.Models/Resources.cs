// Stand-in for the resource models of the Trimble Ag Software REST API (Teltano.TRIMBLE.AgAPI.Models):
// the records the import program reads, read by Newtonsoft.Json from the API's camelCase JSON.
// A plural class is one page of a list response; its records are in Items ("items").
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Teltano.TRIMBLE.AgAPI.Models
{
    public class Organization
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class Client
    {
        public string Name { get; set; }
        public string Status { get; set; }
        public string Link { get; set; }
    }

    public class Farm
    {
        public string Name { get; set; }
        public string Link { get; set; }
        public string ClientLink { get; set; }
    }

    public class Field
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string FarmLink { get; set; }
    }

    public class Boundary
    {
        public string Id { get; set; }
        public string FieldId { get; set; }
        public bool IsRetired { get; set; }
        public DateTime ModifiedAt { get; set; }
        public Geometry Geometry { get; set; }
    }

    public class GuidanceLine
    {
        public string Id { get; set; }
        public Geometry Geometry { get; set; }
        public string FieldId { get; set; }
        public bool IsRetired { get; set; }
        public string Name { get; set; }
        public DateTime ModifiedAt { get; set; }
    }

    public class Landmark
    {
        public string Id { get; set; }
        public string FieldId { get; set; }
        public bool IsRetired { get; set; }
        public string Name { get; set; }
        public DateTime ModifiedAt { get; set; }
        public Geometry Geometry { get; set; }
    }

    public class CropZone
    {
        public string Id { get; set; }
        public string FieldId { get; set; }
    }

    public class FieldOperation
    {
        public string Id { get; set; }
        public string CropZoneId { get; set; }
        public string Name { get; set; }
        public string OperationType { get; set; }
        public DateTime ModifiedAt { get; set; }
    }

    // One logged sample of a field operation: its geometry and its sensor values by key.
    public class Sample
    {
        public Geometry Geometry { get; set; }
        public Dictionary<string, object> Values { get; set; }
    }

    public class Organizations
    {
        [JsonProperty("items")] public List<Organization> Items { get; set; }
    }

    public class Samples
    {
        [JsonProperty("items")] public List<Sample> Items { get; set; }
    }

    public class Clients
    {
        [JsonProperty("items")] public List<Client> Items { get; set; }
    }

    public class Farms
    {
        [JsonProperty("items")] public List<Farm> Items { get; set; }
    }

    public class Fields
    {
        [JsonProperty("items")] public List<Field> Items { get; set; }
    }

    public class Boundaries
    {
        [JsonProperty("items")] public List<Boundary> Items { get; set; }
    }

    public class GuidanceLines
    {
        [JsonProperty("items")] public List<GuidanceLine> Items { get; set; }
    }

    public class Landmarks
    {
        [JsonProperty("items")] public List<Landmark> Items { get; set; }
    }

    public class CropZones
    {
        [JsonProperty("items")] public List<CropZone> Items { get; set; }
    }

    public class FieldOperations
    {
        [JsonProperty("items")] public List<FieldOperation> Items { get; set; }
    }
}
