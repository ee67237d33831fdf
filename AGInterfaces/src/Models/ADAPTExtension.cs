/*
 * Provides extension helpers that turn ADAPT shape points into Teltano points, reprojecting
 * between EPSG codes when they differ. They also look up farms and growers in an ADAPT catalog by
 * reference id. The list overload relies on the single-point conversion.
 */
using AgGateway.ADAPT.ApplicationDataModel.ADM;
using AgGateway.ADAPT.ApplicationDataModel.Logistics;
using System.Collections.Generic;
using Teltano.FieldData;
using Teltano.GeoAPI;
using Point = Teltano.FieldData.Point;

namespace AGInterfaces.Models
{
    public static class ADAPTExtension
    {
        internal static Point ToTcgPoint(this AgGateway.ADAPT.ApplicationDataModel.Shapes.Point POINT,
            int EPSG_IN = 4326,
            int EPSG_OUT = 4326)
        {
            Point p = new Point(POINT.X, POINT.Y, POINT.Z);
            // Both codes default to 4326, so a call without arguments copies the coordinates
            // unchanged.
            if (EPSG_IN != EPSG_OUT)
                p = CS_Convertion.Reproject(p, EPSG_IN, EPSG_OUT);
            return p;
        }

        /// <summary>
        /// Output keeps the input order, and each point is converted with the same EPSG codes.
        /// </summary>
        internal static List<Point> ToTcgPoint(this List<AgGateway.ADAPT.ApplicationDataModel.Shapes.Point> PONTOS,
            int EPSG_IN = 4326,
            int EPSG_OUT = 4326)
        {
            List<Point> POINTS = new List<Point>();
            foreach (var item in PONTOS)
                POINTS.Add(item.ToTcgPoint(EPSG_IN, EPSG_OUT));
            return POINTS;
        }

        internal static Farm GetFarm(this int id, Catalog _catalog)
        {
            // Find returns the first farm whose reference id matches, or null when none does.
            return _catalog.Farms.Find(
                delegate (Farm x)
                {
                    return x.Id.ReferenceId == id;
                }
            );
        }

        internal static Grower GetGrower(this int id, Catalog _catalog)
        {
            // Like GetFarm, this yields null when no grower has that reference id.
            return _catalog.Growers.Find(
                delegate (Grower x)
                {
                    return x.Id.ReferenceId == id;
                }
            );
        }

    }
}
