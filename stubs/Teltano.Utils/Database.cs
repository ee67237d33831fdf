// Stand-in for Teltano.Utils.Database: the object key (AGKID) and the attribute-table helpers that
// the readers use before writing logged points to a DBF table.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Teltano.FieldData;

namespace Teltano.Utils
{
    public static class Database
    {
        // "client|farm|field|group|type|name", then "|sub" when there is one; each part trimmed.
        public static string CreateAGKID(string client, string farm, string field, string group, string type, string name, string sub = null)
        {
            List<string> parts = new List<string> { client, farm, field, group, type, name };
            if (!string.IsNullOrWhiteSpace(sub))
            {
                parts.Add(sub);
            }
            return string.Join("|", parts.Select(p => (p ?? "").Trim()));
        }

        // Every point gets every key, in the order the keys first appear; a missing one gets the
        // value "" and the unit the key has elsewhere.
        public static void AddMissingFields(List<SpatialValue> pts)
        {
            List<string> keys = SearchUnique(pts);
            Dictionary<string, string> units = new Dictionary<string, string>();
            foreach (MeterValue v in pts.Where(p => p.atts != null).SelectMany(p => p.atts))
            {
                if (!units.ContainsKey(v.key) || units[v.key] == null)
                {
                    units[v.key] = v.unit;
                }
            }
            foreach (SpatialValue p in pts)
            {
                List<MeterValue> atts = p.atts ?? new List<MeterValue>();
                p.atts = keys.Select(k => atts.Find(v => v.key == k) ?? new MeterValue { key = k, value = "", unit = units[k] }).ToList();
            }
        }

        public static List<string> SearchUnique(List<SpatialValue> pts)
        {
            return pts.Where(p => p.atts != null).SelectMany(p => p.atts).Select(v => v.key).Distinct().ToList();
        }

        // DBF column names: letters, digits and '_' only, at most 10 characters, unique regardless
        // of case, in the order given.
        public static void TreatColumnsNoCharLimit(string[] cols, out List<string> treated)
        {
            treated = new List<string>();
            foreach (string col in cols)
            {
                string name = Regex.Replace(col ?? "", "[^A-Za-z0-9_]", "_");
                name = name.Length == 0 ? "COL" : name.Substring(0, Math.Min(10, name.Length));
                string unique = name;
                for (int n = 1; treated.Contains(unique, StringComparer.OrdinalIgnoreCase); n++)
                {
                    string suffix = "_" + n;
                    unique = name.Substring(0, Math.Min(name.Length, 10 - suffix.Length)) + suffix;
                }
                treated.Add(unique);
            }
        }
    }
}
