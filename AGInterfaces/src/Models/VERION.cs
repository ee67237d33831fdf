/*
 * Reads a comma-separated point log into a point featureset. The first row names the columns, and
 * the first data row's latitude and longitude decide the output coordinate system through
 * IMPORT.CS_CHECK. Each data row becomes one point whose attributes come from ParseAtts according
 * to the row's type code in column 0. The static _percent, _fator and ckbAtts are shared settings
 * that ImportVerion reads on every call to thin rows and to choose whether attributes are kept.
 * Points are built in EPSG 4326 and reprojected at the end.
 */
using AGInterfaces.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using Teltano.FieldData;
using Teltano.GeoAPI;
using Teltano.Utils;
using Point = Teltano.GeoAPI.Point;
using Line = Teltano.GeoAPI.Line;
using MultiPolygon = Teltano.GeoAPI.MultiPolygon;
using Polygon = Teltano.GeoAPI.Polygon;
using System.Windows;
using System.Windows.Forms;

namespace AGInterfaces.Models
{
    class VERION
    {
        /// <summary>
        /// Stays 0 unless the constructor receives a positive system.
        /// </summary>
        internal int EPSG_OUT;
        /// <summary>
        /// Any value other than 100 turns on row thinning, with _fator as the step.
        /// </summary>
        static internal Int32 _percent = 100;
        static internal double _fator = 0;
        /// <summary>
        /// When false, points are created with empty attribute lists.
        /// </summary>
        static internal bool ckbAtts = true;
        private static CultureInfo _invariantCulture = CultureInfo.InvariantCulture;

        private String CLIENTE;
        private String FAZENDA;
        private String TALHAO;
        private string _folder = string.Empty;

        public VERION(string folder, int EPSG_PROJ)
        {
            _folder = folder;
            if (EPSG_PROJ > 0)
            {
                EPSG_OUT = EPSG_PROJ;
            }
        }

        /// <summary>
        /// Returns the featureset, a success flag and the EPSG actually used, which CS_CHECK may
        /// change from the one passed in. Any exception, such as a missing column, a short row or a
        /// non-numeric coordinate, is caught and gives a false flag.
        /// </summary>
        public static (bool flag, Featureset f, int EPSG_OUT) ImportVerion(string file, int EPSG_OUT)
        {
            bool flag = false;
            Featureset feats = new Featureset(GeometryType.Point);
            feats.EPSG = EPSG_OUT;
            try
            {
                if (!File.Exists(file))
                {
                    return (flag,feats,EPSG_OUT);
                }
                // Read with the system's default code page.
                string[] lines = File.ReadAllLines(file, Encoding.Default);

                // Needs the header plus at least one data row, since row 1 is also used for the
                // coordinate check.
                if (lines.Length < 2)
                {
                    return (flag, feats, EPSG_OUT);
                }

                List<String> LHeader = lines[0].Split(',').ToList();
                // Column 0 holds the row type code that ParseAtts switches on, so it is renamed
                // regardless of its header text.
                LHeader[0] = "Type";

                for (Int32 i = 1; i < LHeader.Count; i++)
                {
                    String att = LHeader[i];
                    LHeader[i] = att.ValidateString();
                }
                // X holds the latitude column and Y the longitude column. If either is missing,
                // the index is -1 and the first lookup throws inside the try.
                Int32 X = LHeader.FindIndex(x => x.StartsWith("lat", StringComparison.OrdinalIgnoreCase));
                Int32 Y = LHeader.FindIndex(x => x.StartsWith("lon", StringComparison.OrdinalIgnoreCase));
                Int32 Z = LHeader.FindIndex(x => x.StartsWith("alt", StringComparison.OrdinalIgnoreCase));
                // Elevation is the fallback when no altitude column exists. Either one makes the
                // set three-dimensional.
                if (Z == -1) { Z = LHeader.FindIndex(x => x.StartsWith("elev", StringComparison.OrdinalIgnoreCase)); }

                if (Z != -1)
                {
                    feats.CoordinateType = Featureset.Coordinate_Type.XYZ;
                }

                List<String> check = lines[1].Split(',').ToList();

                bool check_ok = false;
                (check_ok, EPSG_OUT) = IMPORT.CS_CHECK(Convert.ToDouble(check[X],_invariantCulture), Convert.ToDouble(check[Y], _invariantCulture),EPSG_OUT);

                if (!check_ok)
                {
                    return (flag, feats, EPSG_OUT);
                }

                feats.EPSG = EPSG_OUT;
                Int32 count = 0;
                for (Int32 line = 1; line < lines.Length; line++)
                {
                    count++;
                    if (_percent != 100)
                    {
                        // Keeps rows where 0 < count % _fator <= 1. With _fator 3, rows 1, 4, 7
                        // and so on are kept, so one in three. With _fator 0 the remainder is NaN,
                        // neither test holds, and every row is kept.
                        double rest = count % _fator;
                        if (rest == 0 || rest > 1) continue;
                    }
                    String[] split = lines[line].Split(',');

                    double x = Convert.ToDouble(split[X], _invariantCulture);
                    double y = Convert.ToDouble(split[Y], _invariantCulture);
                    double z = 0.0;
                    String TYPE = split[0];

                    // Height is read only for these row types; every other row gets z = 0 even
                    // when an altitude column exists.
                    if (TYPE == "ST" || TYPE == "WK" || TYPE == "SP")
                    {
                        if (Z != -1)
                        {
                            z = Convert.ToDouble(split[Z], _invariantCulture);
                        }
                    }

                    List<Teltano.GeoAPI.Attribute> atts = new List<Teltano.GeoAPI.Attribute>();
                    if (ckbAtts)
                        atts = ParseAtts(LHeader, split);

                    // Built as (longitude, latitude, height), because X holds the latitude index.
                    Point feature = new Point
                    {
                        point = new Teltano.FieldData.Point(y, x, z),
                        Attributes = atts
                    };
                    feats.AddFeature(feature);
                }

                AttributeExtensions.AddMissingFields(feats.Features);
                // Rows are assumed to be geographic, so the set goes from EPSG 4326 to the system
                // CS_CHECK returned.
                feats = Teltano.GeoAPI.CS_Convertion.Reproject(feats, 4326, EPSG_OUT);
                flag = true;
            }
            catch (Exception)
            {
                flag = false;
            }

            return (flag, feats, EPSG_OUT);
        }

        /// <summary>
        /// Names each value by the header at the same index, stores numbers as doubles and other
        /// values as UTF-8 strings, and tags the row with STATUS. Unknown type codes give no
        /// attributes.
        /// </summary>
        private static List<Teltano.GeoAPI.Attribute> ParseAtts(List<string> LHeader, string[] split)
        {
            List<Teltano.GeoAPI.Attribute> atts = new List<Teltano.GeoAPI.Attribute>();

            String TYPE = split[0];

            if (TYPE == "ST" || TYPE == "WK" || TYPE == "SP")
            {
                // Walks the header, so a row with fewer fields than the header throws. A row with
                // more fields has its extras ignored.
                for (int i = 0; i < LHeader.Count; i++)
                {
                    string header = LHeader[i];
                    Teltano.GeoAPI.Attribute att = null;
                    if (double.TryParse(split[i], NumberStyles.Number, _invariantCulture, out double _double))
                    {
                        att = new Teltano.GeoAPI.Attribute(header, _double);
                    }
                    else
                    {
                        att = new Teltano.GeoAPI.Attribute(header, split[i].ToUTF8());
                    }
                    atts.Add(att);
                }
                atts.Add(new Teltano.GeoAPI.Attribute("STATUS", ""));
            }
            else if (TYPE == "TR")
            {
                // Walks the row instead, so a row longer than the header throws.
                for (int i = 0; i < split.Length; i++)
                {
                    string header = LHeader[i];
                    Teltano.GeoAPI.Attribute att = null;
                    if (double.TryParse(split[i], NumberStyles.Number, _invariantCulture, out double _double))
                    {
                        att = new Teltano.GeoAPI.Attribute(header, _double);
                    }
                    else
                    {
                        att = new Teltano.GeoAPI.Attribute(header, split[i].ToUTF8());
                    }
                    atts.Add(att);
                }
                atts.Add(new Teltano.GeoAPI.Attribute("STATUS", ""));
            }
            else if (TYPE == "OP" || TYPE == "AL" || TYPE == "AO") //nome do campo que pode conter virgula
            {
                // Any fields from index 4 on are joined back with commas into one fifth value.
                // "OP,a,b,c,x,y" becomes OP, a, b, c and "x,y".
                if (split.Length > 5)
                {
                    List<string> temp = new List<string>()
                    {
                        split[0],
                        split[1],
                        split[2],
                        split[3]
                    };

                    string cropName = "";

                    for (int i = 4; i < split.Length; i++)
                    {
                        cropName += split[i] + ",";
                    }

                    cropName = cropName.Remove(cropName.Length - 1);

                    temp.Add(cropName);

                    split = temp.ToArray();
                }

                for (int i = 0; i < split.Length; i++)
                {
                    string header;

                    // The last value, including a rejoined one, is stored as STATUS rather than
                    // under its header.
                    if (i != split.Length - 1)
                    {
                        header = LHeader[i];
                    }
                    else
                    {
                        header = "STATUS";
                    }

                    Teltano.GeoAPI.Attribute att = null;

                    if (double.TryParse(split[i], NumberStyles.Number, _invariantCulture, out double _double))
                    {
                        att = new Teltano.GeoAPI.Attribute(header, _double);
                    }
                    else
                    {
                        att = new Teltano.GeoAPI.Attribute(header, split[i].ToUTF8());
                    }
                    atts.Add(att);
                }
            }

            return atts;
        }

        public static void VerionExport(string shpFile)
        {

        }
    }
}
