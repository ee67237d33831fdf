/*
 * Static helpers for paths and settings: install paths with fallbacks, loading of translations,
 * and the data folder kept in per-user registry subkeys. SetDataFolder sets _chaveUser from the
 * Username value read at startup. LeRegKey and GravaRegKey build their subkey paths from
 * _chaveUser, so SetDataFolder has to run before they are used.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Window;
using Newtonsoft.Json.Linq;
using NetTopologySuite.Geometries;
using AGK_Translation_Loader;
using Version = System.Version;

namespace AGInterfaces
{
    internal class Utils
    {
        internal static string basePathDefault = @"C:\Teltano\AGENGINE";
        internal static string basePathAgroCAD = @"C:\Teltano\AgroCAD";
        /// <summary>
        /// Folder of the running executable; BasePathCheck may replace it with basePathDefault.
        /// </summary>
        internal static string basePath = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
        internal static string _csFile = Path.Combine(basePath, "CONFIG\\COORDINATE_SYSTEMS.txt");
        internal static string _DataFolder = Path.Combine(basePathAgroCAD, "Data");
        private static string _DataFolderOri = Path.Combine(basePathAgroCAD, "Data");
        /// <summary>
        /// Returns the folder if it exists, else its parent if that exists, else an empty string;
        /// null or empty input also gives an empty string. Example: with "C:\a\b" gone and "C:\a"
        /// present, the result is "C:\a".
        /// </summary>
        internal static string CheckLastUsedFolder(string lastFolder)
        {
            string AFolder = "";
            if (!string.IsNullOrEmpty(lastFolder))
            {
                if (Directory.Exists(lastFolder))
                {
                    AFolder = lastFolder;
                }
                else
                {
                    var parentDir = new DirectoryInfo(lastFolder).Parent?.FullName;
                    if (Directory.Exists(parentDir))
                    {
                        AFolder = parentDir;
                    }
                }
            }

            return AFolder;
        }

        internal static void BasePathCheck()
        {
            if (!Directory.Exists(Path.Combine(basePath, "CONFIG")))
            {
                basePath = basePathDefault;
            }
            // _csFile is recomputed here because its initializer used basePath before any
            // fallback.
            _csFile = Path.Combine(basePath, "CONFIG\\COORDINATE_SYSTEMS.txt");
        }

        /// <summary>
        /// The language folder and the language file each fall back to a fixed install location
        /// separately, so one can come from basePath and the other from the fallback.
        /// </summary>
        internal static void LoadTranslations(string basePath)
        {
            I18n.langDir = Path.Combine(basePath, @"Config\Languages");
            if (!Directory.Exists(I18n.langDir))
            {
                I18n.langDir = @"C:\Teltano\AgroCAD\Interface\Languages";
            }

            I18n.langFile = Path.Combine(basePath, @"Config", "LANGUAGE.txt");
            if (!File.Exists(I18n.langFile))
            {
                I18n.langFile = @"C:\Teltano\AgroCAD\Config\LANGUAGE.txt";
            }

            I18n.encoding = Encoding.UTF8;
            I18n.Load();
        }

        internal static void SetDataFolder()
        {
            _DataFolder = Path.Combine(basePathAgroCAD, "Data");
            // A missing Username value reads as null and selects the shared subkey; otherwise the
            // name becomes a per-user subkey below it.
            if (_user is null)
            {
                _user = "";
                _chaveUser = $"Teltano\\AgroCAD";
            }
            else
            {
                _user = _user.ToString();
                _chaveUser = $"Teltano\\AgroCAD\\{_user}";
            }

            // Null means the PASTAIMP subkey is missing. Writing null back below then creates the
            // subkey without setting a value.
            var datafolderImp = LeRegKey("PASTAIMP");
            if (!string.IsNullOrEmpty(datafolderImp))
            {
                try
                {
                    if (Directory.Exists(datafolderImp))
                    {
                        _DataFolder = datafolderImp;
                    }
                    else
                    {
                        // A stored folder that no longer exists stays in the registry unchanged,
                        // since GravaRegKey writes only a value that differs; only the folder in
                        // memory goes back to the default.
                        _DataFolder = _DataFolderOri;
                        GravaRegKey("PASTAIMP", datafolderImp);
                    }
                }
                catch
                {
                    _DataFolder = _DataFolderOri;
                    GravaRegKey("PASTAIMP", datafolderImp);
                }
            }
            else
            {
                _DataFolder = _DataFolderOri;
                GravaRegKey("PASTAIMP", datafolderImp);
            }

        }

        /// <summary>
        /// Reads the default value of the subkey named by key: null when the subkey is missing, an
        /// empty string when it has no default value.
        /// </summary>
        private static string LeRegKey(string key)
        {
            RegistryKey teltanoCU = Registry.CurrentUser.OpenSubKey($"{_chaveUser}\\{key}");

            if (teltanoCU == null)
            {
                return null;
            }
            return teltanoCU.GetValue(null)?.ToString() ?? "" ;
        }

        /// <summary>
        /// Creates the subkey when it is missing. It writes the default value only when valor is
        /// not null and differs from what is stored.
        /// </summary>
        private static void GravaRegKey(string key, string valor)
        {
            RegistryKey teltanoCU1 = Registry.CurrentUser.OpenSubKey($"{_chaveUser}\\{key}", true);

            if (teltanoCU1 == null)
            {
                teltanoCU1 = Registry.CurrentUser.CreateSubKey($"{_chaveUser}\\{key}", true);
            }

            var origem = teltanoCU1.GetValue(null)?.ToString() ?? "";
            if (valor != null && origem != valor)
            {
                teltanoCU1.SetValue(null, valor);
            }
        }
        /// <summary>
        /// Read once when the type initializes; SetDataFolder converts it to a string.
        /// </summary>
        internal static object _user = Registry.GetValue(@"HKEY_CURRENT_USER\Teltano", "Username", null);
        private static string _chaveUser = string.Empty;
    }
}
