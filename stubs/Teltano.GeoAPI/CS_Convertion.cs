// Stand-in for Teltano.GeoAPI.CS_Convertion (coordinate system conversion), done through ProjNET.
// Knows EPSG 4326, WGS 84 / UTM (32601-32660, 32701-32760) and SIRGAS 2000 / UTM (31965-31985;
// SIRGAS 1995: 31986-32000), SIRGAS being taken as the WGS 84 datum.
using System;
using System.Collections.Generic;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using TPoint = Teltano.FieldData.Point;

namespace Teltano.GeoAPI
{
    public static class CS_Convertion
    {
        private static readonly Dictionary<long, ICoordinateTransformation> _cache = new Dictionary<long, ICoordinateTransformation>();

        internal static int UtmEpsg(double lat, double lon)
        {
            int zone = Math.Max(1, Math.Min(60, (int)Math.Floor((lon + 180) / 6) + 1));
            return (lat >= 0 ? 32600 : 32700) + zone;
        }

        // UTM zone, hemisphere and datum of a supported projected EPSG code; zone 0 for 4326.
        internal static (int zone, bool north, bool sirgas) Utm(int epsg)
        {
            if (epsg == 4326) return (0, true, false);
            if (epsg > 32600 && epsg <= 32660) return (epsg - 32600, true, false);
            if (epsg > 32700 && epsg <= 32760) return (epsg - 32700, false, false);
            if (epsg >= 31965 && epsg <= 31976) return (epsg - 31954, true, true);
            if (epsg >= 31977 && epsg <= 31985) return (epsg - 31960, false, true);
            if (epsg >= 31986 && epsg <= 31991) return (epsg - 31969, true, true);
            if (epsg >= 31992 && epsg <= 32000) return (epsg - 31975, false, true);
            throw new NotSupportedException("EPSG " + epsg + " is not supported");
        }

        private static CoordinateSystem Cs(int epsg)
        {
            var u = Utm(epsg);
            return u.zone == 0 ? (CoordinateSystem)GeographicCoordinateSystem.WGS84 : ProjectedCoordinateSystem.WGS84_UTM(u.zone, u.north);
        }

        // ESRI-style WKT for a .prj file.
        internal static string EsriWkt(int epsg)
        {
            var u = Utm(epsg);
            string geo = u.sirgas
                ? "GEOGCS[\"GCS_SIRGAS_2000\",DATUM[\"D_SIRGAS_2000\",SPHEROID[\"GRS_1980\",6378137.0,298.257222101]],PRIMEM[\"Greenwich\",0.0],UNIT[\"Degree\",0.0174532925199433]]"
                : "GEOGCS[\"GCS_WGS_1984\",DATUM[\"D_WGS_1984\",SPHEROID[\"WGS_1984\",6378137.0,298.257223563]],PRIMEM[\"Greenwich\",0.0],UNIT[\"Degree\",0.0174532925199433]]";
            if (u.zone == 0) return geo;
            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "PROJCS[\"{0}_UTM_Zone_{1}{2}\",{3},PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"False_Easting\",500000.0],PARAMETER[\"False_Northing\",{4}.0],PARAMETER[\"Central_Meridian\",{5}.0],PARAMETER[\"Scale_Factor\",0.9996],PARAMETER[\"Latitude_Of_Origin\",0.0],UNIT[\"Meter\",1.0]]",
                u.sirgas ? "SIRGAS_2000" : "WGS_1984", u.zone, u.north ? "N" : "S", geo, u.north ? 0 : 10000000, u.zone * 6 - 183);
        }

        private static ICoordinateTransformation Transformation(int epsgIn, int epsgOut)
        {
            long key = (long)epsgIn * 100000 + epsgOut;
            lock (_cache)
            {
                if (!_cache.TryGetValue(key, out var t))
                {
                    t = new CoordinateTransformationFactory().CreateFromCoordinateSystems(Cs(epsgIn), Cs(epsgOut));
                    _cache[key] = t;
                }
                return t;
            }
        }

        internal static (double, double) Transform(double x, double y, int epsgIn, int epsgOut)
        {
            if (epsgIn == epsgOut) return (x, y);
            var t = Transformation(epsgIn, epsgOut);
            lock (t) return t.MathTransform.Transform(x, y);
        }

        public static TPoint Reproject(TPoint p, int epsgIn, int epsgOut)
        {
            if (p == null || epsgIn == epsgOut) return p;
            var (x, y) = Transform(p.X, p.Y, epsgIn, epsgOut);
            return new TPoint(x, y, p.Z);
        }

        public static Featureset Reproject(Featureset fs, int epsgIn, int epsgOut)
        {
            var res = fs.Reproject(epsgIn, epsgOut);
            res.EPSG = epsgOut;
            res.GeometryType = fs.GeometryType;
            res.CoordinateType = fs.CoordinateType;
            return res;
        }
    }
}
