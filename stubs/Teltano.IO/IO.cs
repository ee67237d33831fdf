// Stand-in for Teltano.IO.IO, the file helpers of the import program: file search, folder removal,
// file-name cleaning, and client/farm/field taken from where a brand's export puts a shapefile.
// Trimble: <Client>\<Farm>\<Field>\<layer>.shp (AgGPS\Data layout), the three folders above the file.
// AGCO (Fendt, Valtra, Massey): one zip a field, unzipped into a folder named after the zip,
// "<Client>_<Farm>_<Field>"; fewer parts fill the field first, then the farm.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Teltano.IO
{
    public static class IO
    {
        public static List<string> BrowseFiles(string folder, bool subfolders, string filter)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return new List<string>();
            }
            Regex match = new Regex("^" + Regex.Escape(filter ?? "*").Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
            SearchOption option = subfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            return Directory.EnumerateFiles(folder, "*", option).Where(f => match.IsMatch(Path.GetFileName(f))).OrderBy(f => f, StringComparer.Ordinal).ToList();
        }

        public static void DeleteFolderRecursively2(string folder)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return;
            }
            try
            {
                foreach (string file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                }
                Directory.Delete(folder, true);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        // The characters Windows refuses in a file name, so that names are safe on every system.
        public static string RemoveInvalidFilenameChars(string s)
        {
            if (s == null)
            {
                return null;
            }
            char[] invalid = "<>:\"/\\|?*".ToCharArray();
            return new string(s.Where(c => c >= 32 && Array.IndexOf(invalid, c) < 0).ToArray());
        }

        public static (string, string, string) GetTrimbleCFTAtts(string shp)
        {
            List<string> folders = Folders(shp);
            return (Part(folders, 3), Part(folders, 2), Part(folders, 1));
        }

        public static (string, string, string) GetAgcoCFTAtts(string shp)
        {
            List<string> parts = Part(Folders(shp), 1).Split(new[] { '_' }, 3).ToList();
            return (Part(parts, 3), Part(parts, 2), Part(parts, 1));
        }

        // The folder names of a path (either separator), nearest last; the file name is left out.
        private static List<string> Folders(string path)
        {
            List<string> parts = (path ?? "").Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (parts.Count > 0)
            {
                parts.RemoveAt(parts.Count - 1);
            }
            return parts;
        }

        // The n-th item from the end, or "" when there is none.
        private static string Part(List<string> parts, int n)
        {
            return parts.Count >= n ? parts[parts.Count - n] : "";
        }
    }
}
