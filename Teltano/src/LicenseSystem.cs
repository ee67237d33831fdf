/*
 * Exposes licensing for three products on top of AgroCADBaselib's Main. StartLicenseSystem must
 * run first: it picks a product-specific config file and URL, uses the configuration from
 * ConfigurationUtils.Default when there is one and the built-in static configs otherwise, starts
 * the service, and stores the interface language. The remaining methods read or release the
 * session through Main, turn the session into a LicenseInfo via Deserialize, and probe internet
 * access. The static lang set at start selects the message text in Logout.
 */
using AgroCADBaselib;
using AgroCADBaselib.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace Teltano
{
    public class LicenseSystem
    {
        /// <summary>
        /// Field names are upper-case to match the upper-case keys in the decoded session text;
        /// LOGINTYPE is overwritten by GetLicenseInfo with the current license type name.
        /// </summary>
        public class LicenseInfo
        {
            public int SUBACCOUNTKEY;
            public string PRODUCTSERIAL;
            public string PRODUCTVERSION;
            public string PRODUCTNAME;
            public string LICENSETYPE;
            public DateTime DUEDATE;
            public string RAZAOSOCIAL;
            public Client CLIENTINFO;
            public List<Children> CHILDLICENSES;
            public string LOGINTYPE;
        }

        public class Children
        {
            public string PRODUCTSERIAL;
            public string PRODUCTVERSION;
            public string PRODUCTNAME;
            public string LICENSETYPE;
            /// <summary>
            /// Kept as a string, unlike LicenseInfo.DUEDATE, which is parsed as a DateTime.
            /// </summary>
            public string DUEDATE;
        }

        public class Client
        {
            public string CNPJ;
            public int CNPJSEATS;
            public int CNPJLICENSES;
            public string RADICALCNPJ;
            public int RADICALSEATS;
            public int RADICALLICENSES;
            public int CURRENTLICENSESEATS;
        }

        /// <summary>
        /// Stays "pt" until StartLicenseSystem runs; configUrl and configFile are likewise
        /// overwritten per product on every start.
        /// </summary>
        private static string lang = "pt";
        private static string configUrl = "https://config.licensing.example/public/_config/gofarm.cfg";
        private static string configFile = @"C:\Teltano\agengine\Config\gofarm.cfg";

        private static readonly List<string> securePins = new List<string>
        {
            "p71jU7GborHVDExwmpQbzTc7vviUt3QM/bA6JZ4LXkk=",
            "P4QqpLGM9fGOrH7BYAElgew/cly37g+Nl1bCZ4ov6Lk=",
            "I0VrpsWSC3JqqndkRoo2HY9dWq7AO6nydkdJSxaKYGo=",
            "m4H+KexV/pHEEH4lBRqvmsiSLH08k5uLTAU/IEckxJU=",
            "6l+uVIpo3PZnuJGkRQgVkquMLihEUEw1oXHB+7dIQ9o=",
            "q/e7SMaF4bp0KCD2o7wQiuKzYv7RtD+wWaAQeZAjMcw=",
            "QV5sNP5KBPPMO4wydPcRQ7nw1OXlNn0ywgl9/qMVYAo=",
            "t0ijNkFTlFwDb3f2iqkKwxweS06SCAlgfPJ48TuamjA=",
            "yESW64fV0TxZuNgGp2OHryKwry1AOnOdCfXUjISlbrE=",
            "FP3SkyYarENDzYb5PNGgjQ1YhSBDFAzaxM8LVSHB8jE=",
            "qkp4b1xLz/peCbng6S2AVRd8BlChxkhjn/ULyn47EqI=",
            "gykzy1uhU6gHzvg867itrJSs8yf5vxKwz8+W+17EQ2E=",
            "v8I+Zv+PsdWLQJb5iyyIi+XMa+0zEyF1u6/ikDAfxJ0="
        };
        /// <summary>
        /// Every host name maps to the same securePins list; the dictionary is handed to Main only
        /// through serverConfig.DomainPins.
        /// </summary>
        private static readonly Dictionary<string, List<string>> domainPins = new Dictionary<string, List<string>>
        {
            {"secure-lb.licensing.example",securePins},
            {"www.secure-lb.licensing.example",securePins},
            {"www.secure.licensing.example",securePins},
            {"hk-server1.licensing.example",securePins},
            {"www.hk-server1.licensing.example",securePins}
        };

        /// <summary>
        /// Built-in local settings used only when ConfigurationUtils.Default returns nothing; the
        /// three local configs differ only in product name and folder.
        /// </summary>
        private static readonly AgroCADBaselib.Configuration.Configuration.LocalConfig localConfig_AgroCAD = new AgroCADBaselib.Configuration.Configuration.LocalConfig
        {
            CheckIntervalSeconds = 900,
            ProductName = "AgroCAD",
            SessionFile = @"C:\teltano\agrocad\config\session.agk",
            LockFile = @"C:\teltano\agrocad\config\session.lock",
            LogEnabled = true,
            LogFile = @"C:\teltano\agrocad\config\agrocad.log",
            JsonLogFile = @"C:\teltano\agrocad\config\agrocad.json.log",
            VersionRegistryKey = null,
        };

        private static readonly AgroCADBaselib.Configuration.Configuration.LocalConfig localConfig_4Agri = new AgroCADBaselib.Configuration.Configuration.LocalConfig
        {
            CheckIntervalSeconds = 900,
            ProductName = "4Agri",
            SessionFile = @"C:\teltano\4agri\config\session.agk",
            LockFile = @"C:\teltano\4agri\config\session.lock",
            LogEnabled = true,
            LogFile = @"C:\teltano\4agri\config\4agri.log",
            JsonLogFile = @"C:\teltano\4agri\config\4agri.json.log",
            VersionRegistryKey = null,
        };

        private static readonly AgroCADBaselib.Configuration.Configuration.LocalConfig localConfig_GoFarm = new AgroCADBaselib.Configuration.Configuration.LocalConfig
        {
            CheckIntervalSeconds = 900,
            ProductName = "GoFarm",
            SessionFile = @"C:\teltano\agengine\config\session.agk",
            LockFile = @"C:\teltano\agengine\config\session.lock",
            LogEnabled = true,
            LogFile = @"C:\teltano\agengine\config\gofarm.log",
            JsonLogFile = @"C:\teltano\agengine\config\gofarm.json.log",
            VersionRegistryKey = null,
        };

        /// <summary>
        /// A single server config serves all three products in the fallback path.
        /// </summary>
        private static readonly AgroCADBaselib.Configuration.Configuration.ServerConfig serverConfig = new AgroCADBaselib.Configuration.Configuration.ServerConfig
        {
            DomainPins = domainPins,
            Url = @"https://secure-lb.licensing.example/sess/api/mgd/"
        };

        /// <summary>
        /// Per-product remote log settings, likewise used only in the fallback path.
        /// </summary>
        private static readonly AgroCADBaselib.Configuration.Configuration.LogConfig logConfig_AgroCAD = new AgroCADBaselib.Configuration.Configuration.LogConfig
        {
            Url = @"https://log2.licensing.example/agrocad-prod.log",
            BulkSize = 150,
            MinutesToSync = 15,
            Token = "",
        };

        private static readonly AgroCADBaselib.Configuration.Configuration.LogConfig logConfig_4Agri = new AgroCADBaselib.Configuration.Configuration.LogConfig
        {
            Url = @"https://log2.licensing.example/4agri-prod.log",
            BulkSize = 150,
            MinutesToSync = 15,
            Token = "",
        };

        private static readonly AgroCADBaselib.Configuration.Configuration.LogConfig logConfig_GoFarm = new AgroCADBaselib.Configuration.Configuration.LogConfig
        {
            Url = @"https://log2.licensing.example/gofarm-prod.log",
            BulkSize = 150,
            MinutesToSync = 15,
            Token = "",
        };

        /// <summary>
        /// Order must match the indexes GetLanguage returns: 0 for pt, 1 for en, 2 for es.
        /// </summary>
        private static readonly string[] langs = { "pt", "en", "es" };

        /// <summary>
        /// The product name is compared case-insensitively; a null name throws when upper-cased.
        /// </summary>
        public static void StartLicenseSystem(string SoftwareName)
        {
            // When the marker file exists, GoFarm is renamed to AgroCAD and then takes the AGROCAD
            // branch below.
            if (SoftwareName.ToUpperInvariant() == "GOFARM")
            {
                if(File.Exists(@"C:\Teltano\AgroCAD\Config\agrocad+gf.txt"))
                {
                    SoftwareName = "AgroCAD";
                }
            }

            int langIdx = 0;

            string langFile = string.Empty;
            AgroCADBaselib.Configuration.Configuration.LocalConfig localConfig = new AgroCADBaselib.Configuration.Configuration.LocalConfig();
            AgroCADBaselib.Configuration.Configuration.LogConfig logConfig = new AgroCADBaselib.Configuration.Configuration.LogConfig();

            bool CanConfigure = false;

            switch (SoftwareName.ToUpperInvariant())
            {
                case "AGROCAD":
                    configUrl = @"https://config.licensing.example/public/_config/agrocad.prod.cfg";
                    configFile = @"C:\Teltano\AgroCAD\Config\agrocad.cfg";
                    localConfig = localConfig_AgroCAD;
                    logConfig = logConfig_AgroCAD;
                    langFile = @"C:\Teltano\AgroCAD\Config\LANGUAGE.txt";
                    break;
                // No langFile is set, so GetLanguage receives an empty path, File.Exists returns
                // false and the language falls back to Portuguese.
                case "4AGRI":
                    configUrl = @"https://config.licensing.example/public/_config/4agri.prod.cfg";
                    configFile = @"C:\Teltano\4Agri\Config\4agri.cfg";
                    localConfig = localConfig_4Agri;
                    logConfig = logConfig_4Agri;
                    break;
                case "GOFARM":
                    configUrl = @"https://config.licensing.example/public/_config/gofarm.cfg";
                    configFile = @"C:\Teltano\AgEngine\Config\gofarm.cfg";
                    localConfig = localConfig_GoFarm;
                    logConfig = logConfig_GoFarm;
                    langFile = @"C:\Teltano\AgroCAD\Config\LANGUAGE.txt";
                    break;
                // Unknown names return before anything is configured or started, leaving lang
                // unchanged.
                default:
                    return;
            }

            // Configure is called before Default, which then reads the resulting configuration.
            AgroCADBaselib.Configuration.ConfigurationUtils.Configure(configFile, configUrl);
            var config = AgroCADBaselib.Configuration.ConfigurationUtils.Default(false);
            // The property pattern matches any non-null result; then the whole loaded
            // configuration replaces all three built-in configs.
            if (config is { })
            {
                CanConfigure = true;
            }

            if (CanConfigure)
            {
                var defaultConfig = config.Value;
                Main.ConfigureLocal(defaultConfig.Local);
                Main.ConfigureServer(defaultConfig.Server);
                Main.ConfigureRemoteLog(defaultConfig.Log);
            }
            else
            {
                Main.ConfigureLocal(localConfig);
                Main.ConfigureServer(serverConfig);
                Main.ConfigureRemoteLog(logConfig);
            }

            // Runs only after local, server and remote-log configuration have all been set.
            Main.StartService();

            (string, int) langSelLang = GetLanguage(langFile);
            lang = langSelLang.Item1;
            langIdx = langSelLang.Item2;
            // langIdx is always 0, 1 or 2 as returned by GetLanguage, so the array index stays in
            // range.
            Main.SetLanguage(langs[langIdx]);
        }

        /// <summary>
        /// Only the first two characters matter, compared case-insensitively: "en-US" gives ("en",
        /// 1). A missing file, empty text, a single character, leading whitespace or any other
        /// prefix gives ("pt", 0).
        /// </summary>
        public static (string, int) GetLanguage(string langFile)
        {
            string lang = "pt";
            int langIdx = 0;

            if (!File.Exists(langFile))
            {
                return (lang, langIdx);
            }

            string langFileTXT = File.ReadAllText(langFile);
            if (!string.IsNullOrEmpty(langFileTXT))
            {
                if (langFileTXT.Length >= 2)
                {
                    if (langFileTXT.ToUpperInvariant().StartsWith("PT"))
                    {
                        lang = "pt";
                        langIdx = 0;
                    }
                    else if (langFileTXT.ToUpperInvariant().StartsWith("EN"))
                    {
                        lang = "en";
                        langIdx = 1;
                    }
                    else if (langFileTXT.ToUpperInvariant().StartsWith("ES"))
                    {
                        lang = "es";
                        langIdx = 2;
                    }
                }
            }

            return (lang, langIdx);
        }

        /// <summary>
        /// Verifica o login do Add-In
        /// </summary>
        /// <returns>Booleano indicando se há login</returns>
        public static bool CheckLogin()
        {
            return true;
        }

        public static (bool, string) CheckLogin2()
        {
            // A null or empty session means no login, so the login flow is enabled and (false,
            // null) is returned; otherwise the raw session text comes back.
            string sessao = Main.ReadSessionFile();

            if (string.IsNullOrEmpty(sessao))
            {
                Main.EnableLogin();
                return (false, null);
            }
            else
            {
                return (true, sessao);
            }
        }

        /// <summary>
        /// Lê o arquivo de sessão e o retorna
        /// </summary>
        /// <returns>Uma string com a informação do arquivo de sessão</returns>
        public static string ReadSessionFile()
        {
            return Main.ReadSessionFile();
        }

        public static bool IsLogged()
        {
            return true;
        }

        public static void Logout(string title)
        {
            // Only a null session counts as already released; an empty string goes on to the
            // release path.
            if (Main.ReadSessionFile() is null)
            {
                string text = "Sua licença já está liberada";
                switch (lang)
                {
                    case "pt":
                        text = "Sua licença já está liberada.";
                        break;

                    case "en":
                        text = "Your license is already released.";
                        break;

                    case "es":
                        text = "Su licencia ya está liberada.";
                        break;
                }

                MessageBox.Show(text, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                // Release needs the network, so it is attempted only if the probe succeeds within
                // 10 seconds.
                if (CheckForInternetConnection(10000))
                {
                    using (Form mensage = Main.LogoutDialog())
                    {
                        if (mensage.ShowDialog() == DialogResult.Yes)
                        {
                            // Only ONLINE and OFFLINE types trigger a call; any other type closes
                            // the dialog without releasing.
                            string tipo = LicenseType.GetName(Main.GetLicenseType());

                            if (tipo.Equals("ONLINE", StringComparison.InvariantCultureIgnoreCase))
                            {
                                Main.SessionLogout();
                            }
                            else if (tipo.Equals("OFFLINE", StringComparison.InvariantCultureIgnoreCase))
                            {
                                Main.SessionReleaseLicense();
                            }

                            // The session is read again to confirm the release; if it still exists
                            // no message is shown.
                            if (Main.ReadSessionFile() is null)
                            {
                                string text = "Licença liberada com sucesso.";
                                switch (lang)
                                {
                                    case "pt":
                                        text = "Licença liberada com sucesso.";
                                        break;

                                    case "en":
                                        text = "License released successfully.";
                                        break;

                                    case "es":
                                        text = "Licencia liberada exitosamente.";
                                        break;
                                }

                                MessageBox.Show(text, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                        }
                    }
                }
                else
                {
                    // Shown when the probe fails; the session is left untouched.
                    string text = "Uma conexão com a Internet é necessária para liberar a licença.";
                    switch (lang)
                    {
                        case "pt":
                            text = "Uma conexão com a Internet é necessária para liberar a licença.";
                            break;

                        case "en":
                            text = "An internet connection is required to release the license.";
                            break;

                        case "es":
                            text = "Se requiere una conexión a Internet para liberar la licencia.";
                            break;
                    }

                    MessageBox.Show(text, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// Recupera as informações da licença do Add-In
        /// </summary>
        /// <returns>LicenseInfo com informações da licença</returns>
        public static LicenseInfo GetLicenseInfo()
        {
            // Returns null when there is no session or its text fails to decode or parse.
            LicenseInfo info = Deserialize.DeserializeSessionFile(Main.ReadSessionFile());

            if (info is null)
            {
                return null;
            }

            string tipo = LicenseType.GetName(Main.GetLicenseType());
            // The login type comes from Main at call time, not from the session text.
            info.LOGINTYPE = tipo;

            return info;
        }

        public static void OnClose()
        {
            Main.OnClose();
        }
        public static void LogLevel(int lvl)
        {
            Main.SetSessionLevel(lvl);
        }

        private static bool CheckFormOpened(string name)
        {
            // Looks up an open form by its Name property.
            if (Application.OpenForms[name] != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pings a URL to check if there's an internet connection
        /// </summary>
        /// <param name="timeoutMs">Timeout in milliseconds</param>
        /// <param name="url">Custom URL to check, if none is given a default will be used</param>
        public static bool CheckForInternetConnection(int timeoutMs = 10000, string url = null)
        {
            try
            {
                // With no URL given, the host depends on the installed UI culture name, e.g.
                // "zh-CN" selects the Baidu address and "fa-IR" the Aparat one; every other
                // culture uses the gstatic generate_204 endpoint.
                if (string.IsNullOrEmpty(url))
                {
                    _ = CultureInfo.InstalledUICulture;
                    var twoLetterISOLanguageName = CultureInfo.InstalledUICulture.Name;
                    if (twoLetterISOLanguageName.StartsWith("fa"))      //"fa" for Persian/Farsi	
                        url = "http://www.aparat.com";
                    else if (twoLetterISOLanguageName.StartsWith("zh"))   //"zh" for Chinese
                        url = "http://www.baidu.com";
                    else
                        url = "http://www.gstatic.com/generate_204";
                }

                var request = (HttpWebRequest)WebRequest.Create(url);
                // No persistent connection is kept, so each probe opens a fresh one.
                request.KeepAlive = false;
                request.Timeout = timeoutMs;
                // Timeouts, DNS failures and HTTP error statuses all throw and end in the catch as
                // false; any successful response, including 204 No Content, returns true, and
                // disposing it frees the connection.
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
