// Stand-in for Teltano.Utils.TeltanoMath: unit names of the ADAPT and Trimble models and the
// conversion of a value between two units of the same kind (mass, length, area, volume, time,
// count and their quotients, e.g. lb/ac -> kg/ha, gal/ac -> l/ha, mi/hr -> km/h, ac -> ha).
// Units of different kinds (such as bu/ac -> t/ha, which needs the crop's density) are not converted.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Teltano.Utils
{
    public static class TeltanoMath
    {
        // Symbol -> (factor to the SI unit, exponents of length, mass, time, count).
        private static readonly Dictionary<string, (double, int[])> Units = new Dictionary<string, (double, int[])>(StringComparer.OrdinalIgnoreCase)
        {
            ["mm"] = (0.001, L), ["cm"] = (0.01, L), ["m"] = (1, L), ["km"] = (1000, L), ["in"] = (0.0254, L), ["ft"] = (0.3048, L), ["yd"] = (0.9144, L), ["mi"] = (1609.344, L),
            ["ha"] = (1e4, A), ["ac"] = (4046.8564224, A),
            ["ml"] = (1e-6, V), ["l"] = (0.001, V), ["gal"] = (0.003785411784, V), ["bu"] = (0.03523907016688, V),
            ["mg"] = (1e-6, M), ["g"] = (0.001, M), ["kg"] = (1, M), ["t"] = (1000, M), ["oz"] = (0.028349523125, M), ["lb"] = (0.45359237, M),
            ["s"] = (1, T), ["sec"] = (1, T), ["min"] = (60, T), ["h"] = (3600, T), ["hr"] = (3600, T),
            ["seeds"] = (1, N), ["count"] = (1, N), ["%"] = (1, new int[4]),
        };
        private static int[] L => new[] { 1, 0, 0, 0 };
        private static int[] A => new[] { 2, 0, 0, 0 };
        private static int[] V => new[] { 3, 0, 0, 0 };
        private static int[] M => new[] { 0, 1, 0, 0 };
        private static int[] T => new[] { 0, 0, 1, 0 };
        private static int[] N => new[] { 0, 0, 0, 1 };

        // Words of unit names (e.g. "KilogramsPerHectare", "meters per second") -> symbols.
        private static readonly Dictionary<string, string> Words = new Dictionary<string, string>
        {
            ["millimeter"] = "mm", ["centimeter"] = "cm", ["meter"] = "m", ["kilometer"] = "km", ["inch"] = "in", ["foot"] = "ft", ["feet"] = "ft", ["yard"] = "yd", ["mile"] = "mi",
            ["hectare"] = "ha", ["acre"] = "ac", ["milliliter"] = "ml", ["liter"] = "l", ["gallon"] = "gal", ["bushel"] = "bu",
            ["milligram"] = "mg", ["gram"] = "g", ["kilogram"] = "kg", ["tonne"] = "t", ["ton"] = "t", ["ounce"] = "oz", ["pound"] = "lb",
            ["second"] = "s", ["minute"] = "min", ["hour"] = "hr", ["seed"] = "seeds", ["count"] = "count", ["percent"] = "%",
        };

        // The value in toUnit, written with the invariant culture; unchanged when the units are
        // equal, unknown or of different kinds, or the value is not a number.
        public static string ConvertUnit(string value, string fromUnit, string toUnit, object crop = null)
        {
            var from = Parse(fromUnit);
            var to = Parse(toUnit);
            if (from == null || to == null || !from.Value.Item2.SequenceEqual(to.Value.Item2) || string.Equals(fromUnit, toUnit, StringComparison.OrdinalIgnoreCase)
                || !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
            {
                return value;
            }
            return (number * from.Value.Item1 / to.Value.Item1).ToString(CultureInfo.InvariantCulture);
        }

        // ADAPT unit codes give each unit with its power: "kg1ha-1" -> "kg/ha", "mm3m-2" -> "mm3/m2".
        public static string UnitNameFromAdapt(string code)
        {
            MatchCollection parts = Regex.Matches(code ?? "", @"([A-Za-z%]+)(-?\d+)");
            if (parts.Count == 0 || string.Concat(parts.Cast<Match>().Select(p => p.Value)) != code)
            {
                return code;
            }
            string Side(bool top) => string.Concat(parts.Cast<Match>().Where(p => p.Groups[2].Value.StartsWith("-") != top)
                .Select(p => p.Groups[1].Value + (Math.Abs(int.Parse(p.Groups[2].Value)) == 1 ? "" : Math.Abs(int.Parse(p.Groups[2].Value)).ToString())));
            string below = Side(false);
            return below.Length == 0 ? Side(true) : Side(true) + "/" + below;
        }

        // Trimble unit names in words: "KilogramsPerHectare" -> "kg/ha", "SquareMeters" -> "m2".
        public static string UnitNameFromTrimble(string u)
        {
            string name = Symbols(u);
            return name ?? u;
        }

        private static string Symbols(string words)
        {
            List<string> list = Regex.Replace(words ?? "", "(?<=[a-z])(?=[A-Z])", " ").ToLowerInvariant().Replace("metre", "meter").Replace("litre", "liter")
                .Split(new[] { ' ', '_', '-' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            int per = list.IndexOf("per");
            if (list.Count == 0 || per == 0 || per == list.Count - 1)
            {
                return null;
            }
            string top = Side(per < 0 ? list : list.Take(per).ToList());
            string below = per < 0 ? "" : Side(list.Skip(per + 1).ToList());
            return top == null || below == null ? null : below.Length == 0 ? top : top + "/" + below;
        }

        private static string Side(List<string> words)
        {
            string result = "", power = "";
            foreach (string word in words)
            {
                if (word == "square" || word == "cubic")
                {
                    power = word == "square" ? "2" : "3";
                    continue;
                }
                string single = word == "inches" ? "inch" : word.EndsWith("s") ? word.Substring(0, word.Length - 1) : word;
                if (!Words.TryGetValue(single, out string symbol) && !Words.TryGetValue(word, out symbol))
                {
                    return null;
                }
                result += symbol + power;
                power = "";
            }
            return result;
        }

        // A unit name "a/b", each side one unit with an optional power ("mm3/m2") -> (factor, kind).
        private static (double, int[])? Parse(string unit)
        {
            if (string.IsNullOrWhiteSpace(unit))
            {
                return null;
            }
            string[] sides = (Symbols(unit) ?? unit).Replace(" ", "").Split('/');
            double factor = 1;
            int[] kind = new int[4];
            for (int i = 0; i < sides.Length && i < 2; i++)
            {
                Match m = Regex.Match(sides[i], @"^([A-Za-z%]+?)(\d?)$");
                if (sides.Length > 2 || !m.Success || !Units.TryGetValue(m.Groups[1].Value, out var u))
                {
                    return null;
                }
                int power = (m.Groups[2].Value == "" ? 1 : int.Parse(m.Groups[2].Value)) * (i == 0 ? 1 : -1);
                factor *= Math.Pow(u.Item1, power);
                for (int d = 0; d < 4; d++)
                {
                    kind[d] += u.Item2[d] * power;
                }
            }
            return (factor, kind);
        }
    }
}
