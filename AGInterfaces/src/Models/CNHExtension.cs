namespace AGInterfaces.Models
{
    using CNHVoyager2;
    using Teltano.FieldData;
    using Teltano.GeoAPI;

    /// <summary>
    /// CNH Extension Methods
    /// </summary>
    public static class CNHExtension
    {
        /// <summary>
        /// Converts a CNH Point to a field data point
        /// </summary>
        /// <param name="POINT">CNH Point</param>
        /// <param name="EPSG_IN">Input EPSG (Default 4326)</param>
        /// <param name="EPSG_OUT">Output EPSG (Default 4326)</param>
        /// <returns>A <see cref="Teltano.FieldData.Point"/> object</returns>
        internal static Teltano.FieldData.Point ToTcgPoint(this ICNHV2SpatialPoint POINT, int EPSG_IN = 4326, int EPSG_OUT = 4326)
        {
            // Vendor points are read as longitude then latitude, so X is longitude and Y is
            // latitude.
            var ponto = new Teltano.FieldData.Point(POINT.Longitude, POINT.Latitude);

            // Reprojection is skipped when both codes match, so with the defaults the point keeps
            // the vendor coordinates unchanged.
            if (EPSG_IN != EPSG_OUT)
            {
                ponto = Teltano.GeoAPI.CS_Convertion.Reproject(ponto, EPSG_IN, EPSG_OUT);
            }

            return ponto;
        }

        /// <summary>
        /// Converts a CNH Point list to a field data point list
        /// </summary>
        /// <param name="PONTOS">CNH Point List</param>
        /// <param name="EPSG_IN">Input EPSG (Default 4326)</param>
        /// <param name="EPSG_OUT">Output EPSG (Default 4326)</param>
        /// <returns>A list of <see cref="Teltano.FieldData.Point"/> objects</returns>
        internal static System.Collections.Generic.List<Teltano.FieldData.Point> ToTcgPoint(this ICNHV2SpatialPointColl PONTOS, int EPSG_IN = 4326, int EPSG_OUT = 4326)
        {
            var tecPoints = new System.Collections.Generic.List<Teltano.FieldData.Point>();
            // The collection is enumerated through the non-generic interface, so each item is cast
            // to a spatial point and an item of another type throws here.
            foreach (ICNHV2SpatialPoint point in (System.Collections.IEnumerable)PONTOS)
            {
                // Output order matches input order, and an empty collection gives an empty list.
                tecPoints.Add(point.ToTcgPoint(EPSG_IN, EPSG_OUT));
            }
            return tecPoints;
        }
    }
}
