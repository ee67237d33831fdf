// Stand-in for AGE (AgEngine), the engines that no available library provides and that cannot be
// rebuilt here: turning and its rounding, furrows, trampling, covered-area classes, best crossing
// angle, headland transition, map/elevation downloads and the QR code. Each one is a plain
// stand-in: it hands back its input geometry, or an empty result in the shape the callers read,
// as said at each method. Nothing is downloaded.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NetTopologySuite.Geometries;
using Teltano.GeoAPI;
using LC = System.Collections.Generic.List<NetTopologySuite.Geometries.Coordinate>;
using LLC = System.Collections.Generic.List<System.Collections.Generic.List<NetTopologySuite.Geometries.Coordinate>>;

namespace AGE
{
    public static partial class AGENGINE
    {
        // Turn between two rows: a straight link from the end of the first to the start of the
        // second, not trimmed, no arcs.
        public static (LC, bool, LLC) AGE_TURN(LC row1, LC row2, LC cut1, LC cut2, LC sector, double radius)
        {
            return (cut1.Count > 0 && cut2.Count > 0 ? new LC { cut1[cut1.Count - 1], cut2[0] } : new LC(), false, new LLC());
        }

        // The turns as given (not joined to the rows).
        public static LLC AGE_CONNECT_TURNS(LLC turns, LLC rows, Coordinate start, bool join) => turns.Select(t => t.ToList()).ToList();

        // The curve as given (no fillet).
        public static LLC AGE_FILLET2(LC curve, LC sector, double radius) => new LLC { curve.ToList() };

        // No arcs; the link as the trimmed turn; trim points at the origin (= none).
        public static (LLC, LLC, Coordinate, Coordinate) AGE_ROUND_GEOMETRY(LC loop, double radius, LC link, LC boundary, LC row1, LC row2)
        {
            return (new LLC(), new LLC { link.ToList() }, new Coordinate(0, 0), new Coordinate(0, 0));
        }

        // The guide line through the picked point as the only furrow (not reverted, not changed),
        // no crop lines, one line per metre.
        public static (LLC, LLC, List<bool>, int, List<bool>) AGE_FURROWS(LLC fields, LLC occupied, LC reference, Coordinate point, double spc, bool withCrop, double cropLines,
            double cropSpc, int stable, bool round, double carrierSpc, int align, LLC adjacent, LC guide)
        {
            return (new LLC { guide.ToList() }, new LLC(), new List<bool> { false }, 1, new List<bool> { false });
        }

        // Trampling analysis: empty lists and zero lengths.
        public static (LLC ListPolilanNaoPrevistas, LLC ListPolilColunasDistantes, LLC ListPolilLPTRespostas, LLC ListPreevaLinesColunas, double SomathLinhasColuneas,
            double SomathLinhasColNaoColuneas, double SomathLinhasColNaoUsadas, double SomathLinhasNaoUsadas) AGE_TRAMPLING(LLC lines, LLC columns, double rowSpc, double tyreSpc, double axle)
        {
            return (new LLC(), new LLC(), new LLC(), new LLC(), 0, 0, 0, 0);
        }

        // Covered-area classes: four empty polygon sets of zero hectares.
        public static (Featureset FERSEkm, double SFERSEkmHa, Featureset FERKkm, double SFERKkmHa, Featureset FERAKpkm, double SFERAKpkmHa, Featureset FERTkm, double SFERTkmHa) AGE_COVEREDAREA(
            LLC protectedAreas, LLC cultivated, List<string> names, bool multi)
        {
            Featureset E() => new Featureset(GeometryType.Polygon) { EPSG = int.TryParse(COORDINATES.AE_EPSG_CODE, out int e) ? e : 0 };
            return (E(), 0, E(), 0, E(), 0, E(), 0);
        }

        // Best crossing angle: none found (best = -1).
        public static (double best, double totLineth, double totOTLineth, LLC intersectPoints, LLC intersectPointsLt, LC centerPline) AGK_BEST_ANGLE(LLC rows, double ideal, double tol, double tolHigh, double tolLow)
        {
            return (-1, 0, 0, new LLC(), new LLC(), new LC());
        }

        // Headland transition: the rings as given, as [x, y, z] lists (z = 0).
        public static List<List<List<double>>> AGE_HEADLAND_TRANSITION(LLC rings, LC line)
        {
            return rings.Select(r => r.Select(c => new List<double> { c.X, c.Y, 0 }).ToList()).ToList();
        }

        // Elevation download: no points.
        public static List<CoordinateZ> AE_READ_MAPS(Coordinate min, Coordinate max, int epsg) => new List<CoordinateZ>();

        // Background map download: no images (null stream list).
        public static (List<Stream>, List<double>, List<string>, LC) AGE_STREAM_READER_BND(double xMin, double yMin, double xMax, double yMax, bool all)
        {
            return (null, new List<double>(), new List<string>(), new LC());
        }

        // QR code: no image is made (the clipboard is left as it is).
        public static void AGE_QRCODE(string text, string file) { }
    }
}
