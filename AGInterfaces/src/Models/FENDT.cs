/*
 * Reads the shapefiles packed in a zip into featuresets and tags features with a composite key.
 * ReadFendtZip checks the license, unzips the archive, reads each .shp found with reprojection
 * from epsgIn to epsgOut, and keeps those with features. AddCFTAtts gets three values from the
 * shapefile path, picks a designation and object type from the file name, and adds an "AGKID"
 * attribute to each feature, with GetAgcoObjNameAtt supplying the name part.
 */
namespace AGInterfaces.Models
{
    using System.Collections.Generic;
    using System.IO;
    using Teltano.FieldData;
    using Teltano.GeoAPI;
    using Teltano.IO;
    using Teltano.Licensing;
    using Teltano.Shapefile;

    internal class FENDT
    {
        internal static List<Featureset> ReadFendtZip(string zipFile, int epsgIn, int epsgOut)
        {
            // The license is checked before anything is unpacked, so an unlicensed call throws
            // instead of returning an empty list.
            if (!Licensing.authorized)
            {
                throw LicenseProvider.exception;
            }

            var outFeatureset = new List<Featureset>();

            // Any error while unpacking or reading gives an empty list, which the caller marks as a
            // failed file, rather than the shapefiles read so far.
            try
            {
                var filesFileset = IO.BrowseFiles(ZIP.Unzip(zipFile, true, "Fendt"), false, "*.shp");
                foreach (var file in filesFileset)
                {
                    var featuresetShp = Reader.ReadSHP(file, epsgIn, epsgOut);

                    // Shapefiles without features are dropped, so the list can be shorter than the
                    // number of .shp files.
                    if (featuresetShp.Features.Count > 0)
                    {
                        outFeatureset.Add(featuresetShp);
                    }
                }
            }
            catch { outFeatureset.Clear(); }

            return outFeatureset;
        }

        /// <summary>
        /// Gives the "designator" attribute as text, or an empty string when the feature lacks it,
        /// so the key still gets a name part.
        /// </summary>
        internal static string GetAgcoObjNameAtt(Teltano.GeoAPI.Feature ft)
        {
            var designator = ft.GetAttribute("designator");
            if (designator is object)
            {
                return designator.Value.ToString();
            }

            return "";
        }

        internal static Featureset AddCFTAtts(Featureset fs, string shpPath)
        {
            // AgcoKey
            string agcoKeyObjType = null;

            // CodigoSeq
            string codigoSeq = "00";

            // Descricao
            string designacao = string.Empty;

            // Attributes
            var abc = Teltano.IO.IO.GetAgcoCFTAtts(shpPath);
            string cfid = abc.Item1;
            string projId = abc.Item2;
            string safra = abc.Item3;

            // The file name must match exactly; any other name leaves the designation empty, the
            // sequence "00" and the object type null.
            switch (System.IO.Path.GetFileNameWithoutExtension(shpPath))
            {
                case "BOUNDARY": // Limite
                    designacao = "BEX"; // Boudary EXternal
                    break;
                case "FIXED_WAYLINES": // Linha de Tentativa Fixa
                    designacao = "ADA";
                    break;
                case "BOUNDARY_HOLES":
                    designacao = "BIN"; // Boudary INternal
                    agcoKeyObjType = "P"; // Principal
                    break;
                case "AREA_OBSTACLES":
                    agcoKeyObjType = "NP";
                    designacao = "BIN"; // Boudary INternal
                    break;
                default:
                    break;
            }

            foreach (var item in fs.Features)
            {
                var ft = (Teltano.GeoAPI.Feature)item;
                var fundoNome = GetAgcoObjNameAtt(ft);
                var cabList = new List<Field>();

                // The designation can change inside the loop. With one feature the loop runs once:
                // two points give "LAB", any other count gives "CAB". With several features it
                // stays "ADA" and each feature takes its sequence code from Item2 of the extracted
                // group result.
                if (designacao == "ADA")
                {
                    if (fs.Features.Count > 1)
                    {
                        codigoSeq = AdaptiveCurveExtension.ExtractAdaptiveGroupNumber(cabList, cfid, projId, safra, fundoNome).Item2;
                    }
                    else
                    {
                        if (fs.GetFeature(0).Points.Count == 2)
                        {
                            designacao = "LAB";
                        }
                        else
                        {
                            designacao = "CAB"; // Nó-a-Nó
                        }
                    }
                }

                var keyVal = Teltano.Utils.Database.CreateAGKID(cfid, projId, safra, codigoSeq, designacao, fundoNome, agcoKeyObjType);
                ft.Attributes.Add(new Teltano.GeoAPI.Attribute("AGKID", keyVal));
            }

            // The featureset passed in is returned, not a new one.
            return fs;
        }
    }
}
