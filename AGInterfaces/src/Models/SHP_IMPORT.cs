/*
 * Tags each feature of a shapefile-derived feature set with an AGKID attribute. The file's base
 * name picks one feature code for the whole set, and the first feature supplies client, farm and
 * field. Each feature supplies its own NAME or a localized default. These values go to
 * Database.CreateAGKID, and a non-empty result replaces any earlier AGKID on that feature,
 * changing the features in place.
 */
using System;
using System.IO;
using AGK_Translation_Loader;
using Teltano.FieldData;
using Teltano.GeoAPI;
using Teltano.Utils;

namespace AGInterfaces.Models
{
    internal class SHP_IMPORT
    {
        internal static Featureset AddCFTAtts(Featureset fs, string shpPath)
        {
            var featCode = string.Empty;
            var shpBaseName = Path.GetFileNameWithoutExtension(shpPath);

            // Client, farm and field come only from the first feature and are reused for every
            // feature, so fs must hold at least one feature.
            string client = fs.Features[0].GetAttribute("CLIENT")?.Value?.ToString();
            string farm = fs.Features[0].GetAttribute("FARM")?.Value?.ToString();
            string field = fs.Features[0].GetAttribute("FIELD")?.Value?.ToString();

            // Cases are tried in order, so an earlier test wins: "CAB_Boundary" contains
            // "Boundary" and becomes BEX, not CAB. A name matching no case leaves featCode empty.
            switch (shpBaseName)
            {
                case "Boundary":
                case string @case when @case.Contains("Boundary") || @case.StartsWith("_perimeter"):
                    featCode = "BEX";
                    break;
                case "LineFeature":
                case string @case when @case.StartsWith("_project") || @case.StartsWith("_runline"):
                    featCode = "ADA";
                    break;
                case "Swaths":
                case string @case when @case.StartsWith("CAB"):
                    featCode = "CAB";
                    break;
                case "AreaFeature":
                    featCode = "BIN";
                    break;
                case "PointFeature":
                    featCode = "FLG";
                    break;
                case "HEX":
                    featCode = "HBE";
                    break;
                case "HIN":
                    featCode = "HBI";
                    break;
                case string @case when @case.StartsWith("LAB"):
                    featCode = "LAB";
                    break;
            }

            foreach (Feature itFeat in fs.Features)
            {
                var fieldDataList = new System.Collections.Generic.List<Field>();
                // These defaults hold unless a case below overrides them: group "00" for every
                // code but ADA, a null boundType for every code but BIN, and an empty name when
                // featCode matched nothing.
                var groupNum = "00";
                string boundType = null;
                var feat_name = "";
                switch (featCode)
                {
                    case "BEX":
                        // A NAME attribute wins, and the upper-cased localized label is used only
                        // when the attribute or its value is null; the other codes follow the same
                        // pattern.
                        feat_name = (itFeat.GetAttribute("NAME")?.Value?.ToString()) ?? I18n.TXT("@Adapt_obj_BoundaryExt").ToUpper();
                        break;
                    // Only this code replaces group "00", taking the second value that
                    // ExtractAdaptiveGroupNumber returns for a fresh empty list.
                    case "ADA":
                        feat_name = (itFeat.GetAttribute("NAME")?.Value?.ToString()) ?? I18n.TXT("@JD_EXP_CURVA").ToUpper();

                        (_, groupNum) = fieldDataList.ExtractAdaptiveGroupNumber(client, farm, field, feat_name);
                        break;
                    case "BIN":
                        feat_name = (itFeat.GetAttribute("NAME")?.Value?.ToString()) ?? I18n.TXT("@Adapt_obj_BoundaryInt").ToUpper();
                        boundType = "NP";
                        break;
                    case "FLG":
                        feat_name = (itFeat.GetAttribute("NAME")?.Value?.ToString()) ?? "FLAG";
                        break;
                    case "HBE":
                        feat_name = (itFeat.GetAttribute("NAME")?.Value?.ToString()) ?? I18n.TXT("@Adapt_obj_HeadlandExt").ToUpper();
                        break;
                    case "HBI":
                        feat_name = (itFeat.GetAttribute("NAME")?.Value?.ToString()) ?? I18n.TXT("@Adapt_obj_HeadlandInt").ToUpper();
                        break;
                    case "LAB":
                        feat_name = (itFeat.GetAttribute("NAME")?.Value?.ToString()) ?? I18n.TXT("@Adapt_obj_AbLine").ToUpper();
                        break;
                    case "CAB":
                        feat_name = (itFeat.GetAttribute("NAME")?.Value?.ToString()) ?? I18n.TXT("@Adapt_obj_AbCurve").ToUpper();
                        break;
                }

                var CFT_AGKID = Database.CreateAGKID(client, farm, field, groupNum, featCode, feat_name, boundType);
                if (!string.IsNullOrEmpty(CFT_AGKID))
                {
                    // The first existing AGKID is removed before the new one is added, so this
                    // call does not add a second AGKID entry; an empty ID leaves the feature
                    // untouched.
                    var ind = itFeat.Attributes.GetAttributesNames().IndexOf("AGKID");
                    if (ind != -1) itFeat.Attributes.RemoveAt(ind);
                    itFeat.Attributes.Add(new Teltano.GeoAPI.Attribute("AGKID", CFT_AGKID));
                }
            }

            return fs;
        }
    }
}
