using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AGInterfaces.OAuth2;
using AGInterfaces.TAPModels;
using AGK_Translation_Loader;
using Newtonsoft.Json;
using Teltano.GeoAPI;
using TAg = Teltano.TRIMBLE.AgAPI.Models;

namespace AGInterfaces.Models
{
    /// <summary>
    /// Topcon Agriculture Platform (TAP) cloud: sign-in (OAuth2, its own credential store), the
    /// customers with their farms, fields and each field's boundaries, waylines and tasks, and
    /// their extraction into featuresets. Resources are at ApiURLs._baseTapApi + path.
    /// </summary>
    internal class TAP
    {
        internal const string _regPath = @"HKEY_CURRENT_USER\Teltano\TAP";
        internal static ApiClient _apiClient;
        internal static ApiClient _apiClientAuth;
        internal int EPSG_OUT;
        internal List<Client> _LClients = new List<Client>();

        /// <summary>
        /// One boundary, wayline or task as read by its id: its geometry or its logged samples.
        /// </summary>
        private class Detail
        {
            [JsonProperty("geometry")]
            public TAg.Geometry Geometry { get; set; }

            [JsonProperty("samples")]
            public List<TAg.Sample> Samples { get; set; }
        }

        /// <summary>
        /// Points the shared sign-in at TAP's credential store, which the window then asks whether
        /// a login is kept.
        /// </summary>
        internal TAP(int epsg)
        {
            EPSG_OUT = epsg;
            ApiCredentials.UseStore(_regPath);
        }

        /// <summary>
        /// Signs in; _apiClient stays null when no token results.
        /// </summary>
        internal async Task Connect()
        {
            ApiCredentials.UseStore(_regPath);
            _apiClientAuth = ApiCredentials.apiClientAuth = new ApiClient(null, ApiURLs._baseAuth);
            ApiCredentials credentials = await ApiCredentials.AutenticaAsync().ConfigureAwait(false);
            if (credentials != null)
                _apiClient = ApiCredentials.apiClient = new ApiClient(credentials, ApiURLs._baseTapApi);
        }

        private Task<T> Get<T>(string path, string key, string value)
        {
            return _apiClient.Get<T>(ApiURLs._baseTapApi + path + (string.IsNullOrEmpty(value) ? "" : "?" + key + "=" + Uri.EscapeDataString(value)));
        }

        private Detail Read(string path, string id)
        {
            return _apiClient.Get<Detail>(ApiURLs._baseTapApi + path + "/" + Uri.EscapeDataString(id)).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// T = Clients: fills _LClients with the customers (all, or the one whose id is given) and
        /// their farms, fields and each field's boundaries, waylines and tasks. A refusal throws the
        /// server's message with RestSharp's error inside ("Request failed with status code Forbidden"
        /// when the application is not enabled as a partner).
        /// </summary>
        internal async Task<object> GetResource<T>(string id, string sub)
        {
            if (typeof(T) != typeof(Clients))
                throw new NotSupportedException(typeof(T).Name);
            var clients = (await Get<Clients>(ApiURLs._customers, "customerId", id).ConfigureAwait(false)).Result ?? new List<Client>();
            foreach (Client client in clients)
            {
                client.Farms = (await Get<Farms>(ApiURLs._farms, "clientId", client.Id).ConfigureAwait(false)).Result ?? new List<Farm>();
                foreach (Farm farm in client.Farms)
                {
                    farm.Fields = (await Get<Fields>(ApiURLs._fields, "farmId", farm.Id).ConfigureAwait(false)).Result ?? new List<Field>();
                    foreach (Field field in farm.Fields)
                    {
                        field.Boundaries = (await Get<Boundaries>(ApiURLs._boundaries, "fieldId", field.Id).ConfigureAwait(false)).boundaryList ?? new List<Boundary>();
                        field.GuidanceLines = (await Get<GuidanceLines>(ApiURLs._waylines, "fieldId", field.Id).ConfigureAwait(false)).Result ?? new List<GuidanceLine>();
                        field.Tasks = (await Get<FieldOperations>(ApiURLs._tasks, "fieldId", field.Id).ConfigureAwait(false)).Result ?? new List<FieldOperation>();
                    }
                }
            }
            _LClients = clients;
            return clients;
        }

        /// <summary>
        /// The featureset of one node of a field: its boundary parts (one multipolygon), a
        /// wayline, a task's samples, or its flags (boundaries by id, read one by one).
        /// </summary>
        internal (bool, Featureset) ExtraiDados(object item, string itemText, string client, string farm, string field, object fieldTag)
        {
            if (!Licensing.authorized)
                throw Teltano.Licensing.LicenseProvider.exception;

            var shapes = new List<CloudShape>();
            switch (item)
            {
                case List<Boundary> parts:
                    shapes.Add(new CloudShape
                    {
                        Geometry = parts.Select(b => Read(ApiURLs._boundaries, b.Id).Geometry).Merge(),
                        Name = I18n.TXT("@Adapt_obj_BoundaryExt"),
                        Kind = "BEX",
                        Operation = I18n.TXT("@Adapt_obj_Boundary")
                    });
                    break;
                case GuidanceLine line:
                    shapes.Add(Read(ApiURLs._waylines, line.Id).Geometry.ToShape(line.Name.Replace(".zip", ""), line.CreatedAt, true));
                    break;
                case FieldOperation task:
                    shapes.AddRange((Read(ApiURLs._tasks, task.Id).Samples ?? new List<TAg.Sample>()).Select(s => new CloudShape
                    {
                        Geometry = s.Geometry,
                        Name = task.Name,
                        Operation = TRIMBLE.NomeAmigavel(task.OperationType ?? "unknown"),
                        Date = task.CreatedAt,
                        Values = s.Values
                    }));
                    break;
                case List<Flag> flags:
                    shapes.AddRange(flags.Select(f => Read(ApiURLs._boundaries, f.Id).Geometry.ToShape(f.Name, null)));
                    break;
            }
            (bool ok, Featureset fs) = shapes.ToFeatureset(EPSG_OUT, client, farm, field);
            EPSG_OUT = fs.EPSG;
            return (ok, fs);
        }
    }
}
