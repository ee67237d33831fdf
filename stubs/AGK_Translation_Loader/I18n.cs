// Stand-in for AGK_Translation_Loader.I18n, the translation table of the programs.
// Load reads the language code from the first line of langFile ("pt" when missing) and the texts
// of that language from <langDir>/<language>.txt, one "@KEY=text" a line; TXT gives the text of a
// key, or the key itself when it has none. LoadTranslations loads from a given folder.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AGK_Translation_Loader
{
    public static class I18n
    {
        public static string langDir;
        public static string langFile;
        public static Encoding encoding = Encoding.UTF8;
        public static string language = "pt";
        private static readonly Dictionary<string, string> _texts = new Dictionary<string, string>();

        public static void Load()
        {
            Encoding enc = encoding ?? Encoding.UTF8;
            language = "pt";
            if (!string.IsNullOrEmpty(langFile) && File.Exists(langFile))
            {
                string first;
                using (StreamReader reader = new StreamReader(langFile, enc))
                {
                    first = reader.ReadLine()?.Trim();
                }
                if (!string.IsNullOrEmpty(first))
                {
                    language = first;
                }
            }
            _texts.Clear();
            string file = string.IsNullOrEmpty(langDir) ? null : Path.Combine(langDir, language + ".txt");
            if (file == null || !File.Exists(file))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(file, enc))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                {
                    _texts[line.Substring(0, eq).Trim()] = line.Substring(eq + 1);
                }
            }
        }

        // Loads the texts from the folder dir (<dir>/<language>.txt).
        public static void LoadTranslations(string dir)
        {
            langDir = dir;
            Load();
        }

        public static string TXT(string key)
        {
            return key != null && _texts.TryGetValue(key, out string text) ? text : key;
        }
    }

    // Named by the callers only (no member is used).
    public class Configuration { }
}
