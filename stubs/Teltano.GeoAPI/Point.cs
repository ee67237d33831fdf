// Stand-in for Teltano.FieldData.Point, SpatialValue and MeterValue (Teltano field model): a plain
// coordinate with optional height, and the logged-point records the ADAPT readers fill.
using System;
using System.Collections.Generic;
using Teltano.GeoAPI;

namespace Teltano.FieldData
{
    public class Point
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double? Z { get; set; }

        public Point() { }
        public Point(double x, double y) { X = x; Y = y; }
        public Point(double x, double y, double? z) { X = x; Y = y; Z = z; }

        public double Distance(Point other)
        {
            double dx = X - other.X, dy = Y - other.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        // X = longitude, Y = latitude (EPSG 4326) -> metres in the point's own WGS 84 UTM zone.
        public Point ToUtm()
        {
            return CS_Convertion.Reproject(this, 4326, CS_Convertion.UtmEpsg(Y, X));
        }
    }

    public class MeterValue
    {
        public string key;
        public string value;
        public string unit;
    }

    public class SpatialValue
    {
        public string productId;
        public double latitude;
        public double longitude;
        public double? elevation;
        public List<MeterValue> atts;
        public DateTime timeStamp;
    }
}
