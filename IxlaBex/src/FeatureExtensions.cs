/*
 * Converts a VectorDraw point figure into a Teltano GeoAPI point that carries its insertion
 * coordinates; any other object gives the default Feature.
 */
namespace IxlaBex
{
    public static class FeatureExtensions
    {
        public static Teltano.GeoAPI.Feature ToTeltanoFeature(this object fig)
        {
            // Compares the exact runtime type name, so subclasses of vdPoint fall through to the
            // default.
            if (fig.GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPoint")
            {
                var tempObj = fig as VectorDraw.Professional.vdFigures.vdPoint;
                var point = new Teltano.FieldData.Point(tempObj.InsertionPoint.x, tempObj.InsertionPoint.y, tempObj.InsertionPoint.z);
                var newGeoApiPoint = new Teltano.GeoAPI.Point{point = point};
                return newGeoApiPoint;
            }
            return default(Teltano.GeoAPI.Feature);
        }
    }
}
