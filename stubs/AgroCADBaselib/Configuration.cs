// Stand-in for AgroCADBaselib.Configuration (see Main.cs): the shapes of the licence client's settings.
// Configure remembers the local file and the address; nothing is fetched, so Default gives none
// and the caller keeps its built-in configuration.
using System.Collections.Generic;

namespace AgroCADBaselib.Configuration
{
    public class Configuration
    {
        public class LocalConfig
        {
            public int CheckIntervalSeconds;
            public string ProductName;
            public string SessionFile;
            public string LockFile;
            public bool LogEnabled;
            public string LogFile;
            public string JsonLogFile;
            public string VersionRegistryKey;
        }

        public class ServerConfig
        {
            public Dictionary<string, List<string>> DomainPins;
            public string Url;
        }

        public class LogConfig
        {
            public string Url;
            public int BulkSize;
            public int MinutesToSync;
            public string Token;
        }

        public struct DefaultConfig
        {
            public LocalConfig Local;
            public ServerConfig Server;
            public LogConfig Log;
        }
    }

    public static class ConfigurationUtils
    {
        private static string _file;
        private static string _url;

        public static void Configure(string file, string url)
        {
            _file = file;
            _url = url;
        }

        // The configuration would come from _url; no network here, so there is none.
        public static Configuration.DefaultConfig? Default(bool download)
        {
            return null;
        }
    }
}
