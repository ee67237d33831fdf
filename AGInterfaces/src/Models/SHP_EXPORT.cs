/*
 * Writes a field's geometry, or a list of feature sets, as shapefiles under the folder given to
 * the constructor. The constructor only stores settings. ExportSHP(Field) converts the field into
 * up to eight feature sets, then picks a brand-specific subfolder and file-name prefix and hands
 * each non-null set to Writer. ExportSHP(List) names files by geometry type. When
 * subtractInternals is set, it turns polygon sets into a multipolygon field and sends them back
 * through ExportSHP(Field). Each overload returns only the result of its last write.
 */
using Teltano.FieldData;
using Teltano.GeoAPI;
using Teltano.IO;
using Teltano.Shapefile;
using static Teltano.GeoAPI.FeaturesetExtensions;
using Teltano.Utils;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AGInterfaces.Models
{
    internal class SHP_EXPORT
    {
        /// <summary>
        /// With folderSplit set, brands that fall to the default case write into Client/Farm/Field
        /// subfolders instead of using a name prefix; groupSplit writes each line group to its own
        /// file instead of one merged file.
        /// </summary>
        bool folderSplit = false;
        bool groupSplit = false;
        string selectedFolder = string.Empty;
        Brands.Name selectedBrand;
        /// <summary>
        /// Both EPSG defaults are overwritten by the constructor. EPSG_OUT is passed to every
        /// SaveAsSHP call; EPSG_IN is used only when converting a Field.
        /// </summary>
        int EPSG_IN = 4326;
        int EPSG_OUT = 4326;
        bool includeAttributes = true;
        /// <summary>
        /// subtractInternals picks both the ToFeatureset overload and the multipolygon write path.
        /// ExportSHP(List) reads it to decide whether polygons become a multipolygon field.
        /// </summary>
        internal bool subtractInternals = false;
        internal bool addInternals = false;
        /// <summary>
        /// Nullable rate, passed unchanged into ToFeatureset only when subtractInternals is set.
        /// </summary>
        internal double? rate = 0;

        /// <summary>
        /// Copies every argument into fields without validation; folder becomes the root of every
        /// output path.
        /// </summary>
        public SHP_EXPORT(string folder, int EPSG_IN, int EPSG_OUT, Brands.Name brand, bool splitInSubFolders = false, bool splitGroups = false, bool includeAttributes = true, bool subtractInternals = false, bool addInternals = false, double? rate = 0)
        {
            this.selectedFolder = folder;
            this.EPSG_IN = EPSG_IN;
            this.EPSG_OUT = EPSG_OUT;
            this.selectedBrand = brand;
            this.folderSplit = splitInSubFolders;
            this.groupSplit = splitGroups;
            this.includeAttributes = includeAttributes;
            this.subtractInternals = subtractInternals;
            this.addInternals = addInternals;
            this.rate = rate;
        }


        /// <summary>
        /// res starts false and is overwritten by each write, so a failed early write is hidden by
        /// a later success, and false means either no set was non-null or the last write failed.
        /// </summary>
        internal bool ExportSHP(Field field)
        {
            bool res = false;
            bool topcon = false;
            // topcon is true only for TOPCON_TAP_API, not for the other TOPCON variants; it is
            // passed to every ToFeatureset call.
            if (selectedBrand == Brands.Name.TOPCON_TAP_API)
            {
                topcon = true;
            }

            Featureset fBoundary = null;
            Featureset fAreaFeature = null;
            Featureset fHex = null;
            Featureset fHin = null;
            List < Featureset > fMeds = null;
            Featureset fCab = null;
            Featureset fLab = null;
            Featureset fPoints = null;

            // Three conversions: without subtractInternals, the overload taking EPSG codes first;
            // with it, the overload whose third argument is true for STARA, TOPCON, TOPCON_TAP_API
            // and TOPCON_TAP and false for every other brand.
            if (subtractInternals == false)
            {
                (fBoundary, fAreaFeature, fHex, fHin, fMeds, fCab, fLab, (fPoints)) = field.ToFeatureset(EPSG_IN, EPSG_OUT, includeAttributes: includeAttributes, topcon: topcon);
            }
            else if (selectedBrand == Brands.Name.STARA || selectedBrand == Brands.Name.TOPCON || selectedBrand == Brands.Name.TOPCON_TAP_API || Brands.Name.TOPCON_TAP == selectedBrand)
            {
                (fBoundary, fAreaFeature, fHex, fHin, fMeds, fCab, fLab, (fPoints)) = field.ToFeatureset(subtractInternals, addInternals, true, rate, topcon, this.EPSG_IN, this.EPSG_OUT, includeAttributes: includeAttributes);
            }
            else
            {
                (fBoundary, fAreaFeature, fHex, fHin, fMeds, fCab, fLab, (fPoints)) = field.ToFeatureset(subtractInternals, addInternals, false, rate, topcon, this.EPSG_IN, this.EPSG_OUT, includeAttributes: includeAttributes);
            }

            // filePath is a subfolder relative to selectedFolder and sub is a prefix glued
            // directly to each file name; the brand switch sets them, and brands with an empty
            // case keep both empty.
            string sub = string.Empty;
            string filePath = string.Empty;
            // Every brand except INTERCROP runs the loop once; INTERCROP runs it three times, and
            // only rep 3 changes paths or geometry.
            int maxReps = 1;

            //Intercrop only accepts triangles, so we need to convert all FAs to triangles
            if (selectedBrand == Brands.Name.INTERCROP) { maxReps = 3; };

            // For INTERCROP, reps 1 and 2 compute identical paths, so rep 2 rewrites rep 1's
            // files. Rep 3 rewrites the shared files again and sends the area feature and merged
            // lines to ReferenceMaps and multilines subfolders.
            for (int rep = 1; rep <= maxReps; rep++)
            {
                switch (selectedBrand)
                {
                    case Brands.Name.AGRES:
                        filePath = Path.Combine("GUIAS");
                        // Example: client "A", farm "B", field "C" give GUIAS/A#B#C#Boundary.shp.
                        sub = $"{field.ClientName}#{field.FarmName}#{field.FieldName}#";
                        break;
                    case Brands.Name.DJI:
                        filePath = Path.Combine("DJI", "ShapeFile");
                        break;
                    case Brands.Name.JOHN_DEERE:
                        filePath = Path.Combine("Rx");
                        break;
                    case Brands.Name.RAVEN:
                        filePath = Path.Combine("Raven", "GFF", field.ClientName, field.FarmName, field.FieldName);
                        break;
                    case Brands.Name.CNH:
                        filePath = Path.Combine("Dados", "Talhoes", $"{field.FarmName}-{field.FieldName}");
                        break;
                    case Brands.Name.AMS:
                        break;
                    case Brands.Name.STARA:
                        break;
                    case Brands.Name.GSTARAUTOTRAC:
                        break;
                    case Brands.Name.INTERCROP:
                        filePath = Path.Combine("AgData", "Prescriptions");
                        // Spaces are removed and parts joined by underscores, with nothing between
                        // prefix and file name: "My Client", "Farm", "North" give
                        // MyClient_Farm_NorthHEX.shp.
                        sub = field.ClientName.Replace(" ", "") + "_" + field.FarmName.Replace(" ", "") + "_" + field.FieldName.Replace(" ", "");
                        break;
                    default:
                        {
                            // Without folderSplit, the # prefix is used only when all three names
                            // are non-empty; if any is missing, files are written bare under
                            // selectedFolder.
                            if (folderSplit)
                            {
                                filePath = Path.Combine(field.ClientName, field.FarmName, field.FieldName);
                            }
                            else if (string.IsNullOrEmpty(field.ClientName) == false && string.IsNullOrEmpty(field.FarmName) == false && string.IsNullOrEmpty(field.FieldName) == false)
                            {
                                sub = $"{field.ClientName}#{field.FarmName}#{field.FieldName}#";
                            }
                            else
                            {
                                sub = $"";
                            }
                        }
                        break;
                }

                // In normal mode boundary and area feature are written separately with EPSG_OUT.
                // In subtract mode only fBoundary is written, as a multipolygon, and fAreaFeature
                // is not saved even if returned.
                if (subtractInternals == false)
                {
                    //Save Boundary as SHP:
                    if (fBoundary != null)
                    {
                        string file = Path.Combine(selectedFolder, filePath, $"{sub}Boundary.shp");
                        res = Writer.SaveAsSHP(fBoundary, file, EPSG_OUT);
                    }

                    //Save Area Feature as SHP:
                    if (fAreaFeature != null)
                    {
                        string file = string.Empty;
                        // For every brand but INTERCROP rep never reaches 3, so this branch is the
                        // only one taken.
                        if (rep != 3)
                        {
                            file = Path.Combine(selectedFolder, filePath, $"{sub}AreaFeature.shp");
                        }
                        else
                        {
                            // The triangulated set replaces fAreaFeature; since rep 3 is the last
                            // pass, earlier reps still wrote the untriangulated set.
                            fAreaFeature = fAreaFeature.TriangulateBoundary(); //INTERCROP only allows triangles

                            file = Path.Combine(selectedFolder, filePath, "ReferenceMaps", $"{sub}AreaFeature.shp");
                        }
                        res = Writer.SaveAsSHP(fAreaFeature, file, this.EPSG_OUT);
                    }
                }
                else
                {
                    //Save MULTIPOLYGONS:
                    if (fBoundary != null)
                    {
                        string file = string.Empty;
                        // TRIMBLE multipolygons are named by the prefix alone. With an empty
                        // prefix the file is named "Multipolygon.shp".
                        if (selectedBrand != Brands.Name.TRIMBLE)
                        {
                            file = Path.Combine(selectedFolder, filePath, $"{sub}Multipolygon.shp");
                        }
                        else
                        {
                           file = Path.Combine(selectedFolder, filePath, string.IsNullOrEmpty(sub) ? "Multipolygon.shp" : $"{sub}.shp");
                        }
                        // The NTS writer takes no EPSG argument, unlike every other write here.
                        res = Writer.SaveAsSHP_NTS(fBoundary, file);
                    }
                }

                //Save HEX (Cabeceira - Exterior to Field) as SHP:
                if (fHex != null)
                {
                    string file = Path.Combine(selectedFolder, filePath, $"{sub}HEX.shp");
                    res = Writer.SaveAsSHP(fHex, file, this.EPSG_OUT);
                }

                //Save HIN (Cabeceira - Interior to Field) as SHP:
                if (fHin != null)
                {
                    string file = Path.Combine(selectedFolder, filePath, $"{sub}HIN.shp");
                    res = Writer.SaveAsSHP(fHin, file, this.EPSG_OUT);
                }

                // fMeds holds one feature set per line group.
                if (fMeds != null)
                {
                    //Save Medium Lines (by Flag) as one SHP
                    if (groupSplit == false)
                    {
                        string file = string.Empty;
                        if (rep != 3)
                        {
                            // Merge() combines the groups and only the first merged set is
                            // written.
                            file = Path.Combine(selectedFolder, filePath, $"{sub}LineFeature.shp");
                        }
                        else
                        {
                            file = Path.Combine(selectedFolder, filePath, "multilines", $"{sub}LineFeature.shp");
                        }
                        res = Writer.SaveAsSHP(fMeds.Merge().FirstOrDefault(), file, this.EPSG_OUT);
                    }
                    //Save Medium Lines (by Flag) in different files:
                    else
                    {
                        // Group files default to G1, G2, …; the first feature's NAME attribute
                        // replaces that when non-empty, then invalid file-name characters are
                        // stripped. Two groups with the same NAME get the same path, so the later
                        // one overwrites the earlier.
                        for (int i = 0; i < fMeds.Count; i++)
                        {
                            Featureset med = fMeds[i];
                            string fileName = "G" + (i + 1);
                            Line first_med = med.GetFeature(0);
                            var name = first_med.GetAttribute("NAME");
                            if (string.IsNullOrEmpty(name?.Value?.ToString()) == false) fileName = name.Value.ToString();

                            fileName = IO.RemoveInvalidFilenameChars(fileName);
                            string file = Path.Combine(selectedFolder, filePath, $"{sub}{fileName}.shp");
                            if (selectedBrand != Brands.Name.FJDYNAMICS)
                            {
                                res = Writer.SaveAsSHP(med, file, this.EPSG_OUT);
                            }
                            else
                            {
                                // MultiLS is a static flag on Writer, set only around the
                                // FJDYNAMICS write and reset right after, so writes for other
                                // brands see it false.
                                Writer.MultiLS = true;
                                res = Writer.SaveAsSHP(med, file, this.EPSG_OUT);
                                Writer.MultiLS = false;
                            }
                        }
                    }
                }

                //Save AB Cabeceira
                if (fCab != null)
                {
                    // For RAVEN, FJDYNAMICS and TOPCON_TAP_API each CAB line is written to its own
                    // file; other brands write the whole set as CAB.shp.
                    if (selectedBrand == Brands.Name.RAVEN || selectedBrand == Brands.Name.FJDYNAMICS || selectedBrand == Brands.Name.TOPCON_TAP_API)
                    {
                        List<string> CAB_names = new List<string>();
                        foreach (Line feat in fCab.Features)
                        {
                            // The name comes from attribute index 3; a null attribute or value
                            // becomes "".
                            string name = feat.Attributes[3]?.Value?.ToString() ?? "";
                            // CAB_names is created once per pass and passed by ref, so each
                            // GenerateSequenceName call sees the list as left by earlier lines of
                            // this set.
                            name = name.GenerateSequenceName("CAB", ref CAB_names);
                            string file = string.Empty;
                            if (selectedBrand == Brands.Name.RAVEN)
                            {
                                // RAVEN adds an abLines subfolder and a "CAB - " label;
                                // TOPCON_TAP_API uses the generated name alone, e.g. prefix "P"
                                // and name "X" give PX.shp.
                                file = Path.Combine(selectedFolder, filePath, "abLines", $"{sub}CAB - {name}.shp");

                            }
                            else if (selectedBrand == Brands.Name.TOPCON_TAP_API)
                            {
                                file = Path.Combine(selectedFolder, filePath, $"{sub}{name}.shp");
                            }
                            else
                            {
                                file = Path.Combine(selectedFolder, filePath, $"{sub}CAB - {name}.shp");
                            }
                            // A one-feature set is built so each line can be saved alone; it keeps
                            // the source set's EPSG while the writer is still given EPSG_OUT.
                            Featureset c = new Featureset(GeometryType.Line);
                            c.EPSG = fCab.EPSG;
                            c.Features.Add(feat);                            
                            res = Writer.SaveAsSHP(c, file, this.EPSG_OUT);
                        }
                    }
                    else
                    {
                        string file = Path.Combine(selectedFolder, filePath, $"{sub}CAB.shp");
                        res = Writer.SaveAsSHP(fCab, file, this.EPSG_OUT);
                    }
                }
                //Save AB Line
                if (fLab != null)
                {
                    // Same per-feature scheme as CAB, with "LAB" as the sequence stem and file
                    // label.
                    if (selectedBrand == Brands.Name.RAVEN || selectedBrand == Brands.Name.FJDYNAMICS || selectedBrand == Brands.Name.TOPCON_TAP_API)
                    {
                        // A fresh list per pass, so LAB names are generated independently of CAB
                        // names.
                        List<string> LAB_names = new List<string>();
                        foreach (Line feat in fLab.Features)
                        {
                            string name = feat.Attributes[3]?.Value?.ToString() ?? "";
                            name = name.GenerateSequenceName("LAB", ref LAB_names);
                            string file = string.Empty;
                            if (selectedBrand == Brands.Name.RAVEN)
                            {
                                file = Path.Combine(selectedFolder, filePath, "abLines", $"{sub}LAB - {name}.shp");
                            }
                            else if (selectedBrand == Brands.Name.TOPCON_TAP_API)
                            {
                                file = Path.Combine(selectedFolder, filePath, $"{sub}{name}.shp");
                            }
                            else
                            {
                                file = Path.Combine(selectedFolder, filePath, $"{sub}LAB - {name}.shp");
                            }
                            Featureset l = new Featureset(GeometryType.Line);
                            l.EPSG = fLab.EPSG;
                            l.Features.Add(feat);
                            res = Writer.SaveAsSHP(l, file, this.EPSG_OUT);
                        }
                    }
                    else
                    {
                        string file = Path.Combine(selectedFolder, filePath, $"{sub}LAB.shp");
                        res = Writer.SaveAsSHP(fLab, file, this.EPSG_OUT);
                    }
                }
                

                //Save Points AB Inner Points
                if (fPoints != null)
                {
                    // Points always go to one PointFeature file, whatever the brand.
                    string file = Path.Combine(selectedFolder, filePath, $"{sub}PointFeature.shp");
                    res = Writer.SaveAsSHP(fPoints, file, this.EPSG_OUT);
                }
            }
            return res;
        }

        /// <summary>
        /// Sets go straight into selectedFolder as POINTS.shp, LINES.shp or POLYGONS.shp, so
        /// several sets of one geometry type overwrite the same file, and a type not listed in the
        /// switch leaves type empty, giving .shp.
        /// </summary>
        internal bool ExportSHP(List<Featureset> LFeaturesets)
        {
            bool res = false;

            foreach (Featureset fs in LFeaturesets)
            {
                string type = string.Empty;

                switch (fs.GeometryType)
                {
                    case GeometryType.Point:
                        type = "POINTS";
                        break;
                    case GeometryType.Line:
                        type = "LINES";
                        break;
                    case GeometryType.Polygon:
                    case GeometryType.Field:
                        if (subtractInternals == false) { type = "POLYGONS"; }
                        else
                        {
                            //Export as a MULTIPOLYGON
                            includeAttributes = false;
                            Field f = fs.CreateMultiPolygonField();
                            // The recursive result is not assigned to res, and continue skips the
                            // elevation step and the type-named write for this set.
                            ExportSHP(f);
                            continue;
                        }
                        break;
                }

                // Elevation attributes are added before the empty check, so empty sets are still
                // modified.
                fs.AddElevationAtt();

                // An empty set is skipped and leaves res as it was.
                if (fs.Features.Count == 0) continue;

                string file = Path.Combine(selectedFolder, $"{type}.shp");
                res = Writer.SaveAsSHP(fs, file, this.EPSG_OUT);
            }
            return res;
        }

        /// <summary>
        /// ret is never reassigned, so this overload returns false for any input.
        /// </summary>
        internal bool ExportSHP(CLASSIFICATION_DATA objects)
        {
            bool ret = false;

            foreach (CLASSIFICATION_DATA.APObject ap in objects.APObjects)
            {
            }

            return ret;
        }
    }
}
