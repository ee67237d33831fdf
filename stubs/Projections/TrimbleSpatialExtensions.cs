// Stand-in for Projections.TrimbleSpatialExtensions: turns Trimble spatial points (WGS84 latitude/
// longitude) into Teltano points, X = longitude and Y = latitude, reprojected from epsgIn to
// epsgOut by Teltano.GeoAPI.CS_Convertion.
using System.Collections.Generic;
using System.Linq;
using TcgPoint = Teltano.FieldData.Point;
using TrimblePoint = Trimble.Ag.FarmModel.Spatial.Point;

namespace Projections
{
    public static class TrimbleSpatialExtensions
    {
        public static TcgPoint ToTcgPoint(this TrimblePoint p, int epsgIn, int epsgOut)
        {
            return Teltano.GeoAPI.CS_Convertion.Reproject(new TcgPoint(p.Longitude, p.Latitude), epsgIn, epsgOut);
        }

        public static List<TcgPoint> ToTcgPoint(this IEnumerable<TrimblePoint> points, int epsgIn, int epsgOut)
        {
            return points.Select(p => p.ToTcgPoint(epsgIn, epsgOut)).ToList();
        }
    }
}
