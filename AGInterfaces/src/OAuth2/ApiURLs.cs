/*
 * Holds the service addresses in one place: base addresses derived from the cloud root, and path
 * fragments that callers append to a base.
 */
using System;

namespace AGInterfaces.OAuth2
{
    public class ApiURLs
    {
        public static EnvType _apiType = EnvType.PROD;
        /// <summary>
        /// The cloud bases come from the setting AGROSUITE_CLOUD (an environment variable), the
        /// address of the local stand-in server (stubs/AgCloudServer); unset, or not on this
        /// machine, it is http://127.0.0.1:5080. No request leaves this machine.
        /// </summary>
        public static string _cloud
        {
            get
            {
                string url = Environment.GetEnvironmentVariable("AGROSUITE_CLOUD");
                return Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && uri.IsLoopback ? url.TrimEnd('/') : "http://127.0.0.1:5080";
            }
        }
        /// <summary>
        /// Each base is recomputed from _cloud on access. ApiClient sends to _baseApi, and the
        /// sign-in code appends _authorizeUrl, _tokenUrl and _logoutUrl to _baseAuth.
        /// </summary>
        public static string _basePlatformUrl => _cloud + "/platform";
        public static string _baseApi => _cloud + "/tas";
        public static string _baseAuth => _cloud + "/oauth";
        public static string _baseTapApi => _cloud + "/tap";
        public static string _authorizeUrl = "/authorize";
        public static string _tokenUrl = "/token";
        public static string _logoutUrl = "/logout";

        public static string _enablePartner = "/integrations";//Redirect para página de habilitar parceiros.
        public static string _fieldDetailsVisualization = "/overview/fields/detais";
        public static string _organizationsAuth = "/ThirdPartyAccess/ThirdPartyAuthorizationRedirect";

        /// <summary>
        /// Resource path fragments, which callers append to a base address.
        /// </summary>
        public static string _organizations = "/config/organizations";
        public static string _clients = "/clients";
        public static string _farms = "/farms";
        public static string _fields = "/fields";
        public static string _boundaries = "/boundaries";
        public static string _obstacles = "/obstacles";
        public static string _flags = "/flags";
        public static string _guidances = "/guidancelines";
        public static string _landmarks = "/landmarks";
        public static string _cropZones ="/cropzones";//GET
        public static string _fieldOperations = "/equipmentactivities";
        public static string _layers = "/layers"; 
        public static string _layerSensors = "/sensors";
        public static string _layerSamples = "/samples";
        public static string _workorders = "/workorders";
        public static string _files = "/files";
        public static string _fileUpload = "/upload";

        public static string _customers = "/customers";//TAP
        public static string _waylines = "/waylines";//TAP
        public static string _tasks = "/tasks";//TAP
    }
}
