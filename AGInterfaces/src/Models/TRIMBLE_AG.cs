/*
 * Signs in to the Trimble Ag Software cloud, reads an organisation's lists one resource type at a
 * time, and turns a chosen field node into a featureset. ConnectTrimbleAg has to run first,
 * because every read goes through the static _apiClient that it sets. GetResource builds each URL
 * from the _paths table and keeps the reply in the matching _L list. ExtraiDados turns such a list
 * or item into cloud shapes and hands them to ToFeatureset, which chooses the output coordinate
 * system; for field operations it also reads samples under the orgId field, so that field must be
 * set beforehand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AGInterfaces.OAuth2;
using AGK_Translation_Loader;
using Teltano.GeoAPI;
using TAg = Teltano.TRIMBLE.AgAPI.Models;

namespace AGInterfaces.Models
{
    /// <summary>
    /// Trimble Ag Software (TAS) cloud: sign-in (OAuth2), the organisations the user may read, their
    /// clients, farms and fields, each field's contents, and their extraction into featuresets.
    /// Resources of an organisation are at ApiURLs._baseApi + _organizations + "/" + orgId + path.
    /// </summary>
    internal class TRIMBLE_AG
    {
        /// <summary>
        /// The store passed to ApiCredentials.UseStore, which keeps this service's sign-in apart
        /// from the one kept for TAP.
        /// </summary>
        internal const string _regPath = @"HKEY_CURRENT_USER\Teltano\TRIMBLE";
        /// <summary>
        /// Static, so it is shared by every instance; each successful ConnectTrimbleAg replaces it
        /// along with ApiCredentials.apiClient.
        /// </summary>
        internal static ApiClient _apiClient;
        internal int EPSG_OUT;
        /// <summary>
        /// Only ExtraiDados reads this field, to build the samples URL; GetResource takes its
        /// organisation as a parameter.
        /// </summary>
        internal string orgId;
        internal List<TAg.Organization> _LOrgs;
        internal List<TAg.Client> _LClients;
        internal List<TAg.Farm> _LFarms;
        internal List<TAg.Field> _LFields;
        internal List<TAg.Boundary> _LBoundaries;
        internal List<TAg.GuidanceLine> _LGuidances;
        internal List<TAg.Landmark> _LLandmarks;
        internal List<TAg.CropZone> _LCropZones;
        internal List<TAg.FieldOperation> _LFieldOperations;

        /// <summary>
        /// Keyed by the reply type T passed to GetResource. Landmarks and Landmark share one path,
        /// and the single form gets "/" + id appended. Looking up a T that is not listed here
        /// throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<Type, string> _paths = new Dictionary<Type, string>
        {
            { typeof(TAg.Clients), ApiURLs._clients },
            { typeof(TAg.Farms), ApiURLs._farms },
            { typeof(TAg.Fields), ApiURLs._fields },
            { typeof(TAg.Boundaries), ApiURLs._boundaries },
            { typeof(TAg.GuidanceLines), ApiURLs._guidances },
            { typeof(TAg.Landmarks), ApiURLs._landmarks },
            { typeof(TAg.Landmark), ApiURLs._landmarks },
            { typeof(TAg.CropZones), ApiURLs._cropZones },
            { typeof(TAg.FieldOperations), ApiURLs._fieldOperations }
        };

        internal TRIMBLE_AG(int epsg)
        {
            EPSG_OUT = epsg;
        }

        internal static void AuthorizeOrgs()
        {
            ApiCredentials.AuthorizeOrgs();
        }

        /// <summary>
        /// Signs in with TAS's credential store; _apiClient stays null when no token results.
        /// </summary>
        internal async Task ConnectTrimbleAg()
        {
            // The store is chosen before authenticating, so AutenticaAsync reads and saves tokens
            // under TAS rather than under whichever store was selected last.
            ApiCredentials.UseStore(_regPath);
            ApiCredentials.apiClientAuth = new ApiClient(null, ApiURLs._baseAuth);
            ApiCredentials credentials = await ApiCredentials.AutenticaAsync().ConfigureAwait(false);
            if (credentials != null)
                _apiClient = ApiCredentials.apiClient = new ApiClient(credentials, ApiURLs._baseApi);
        }

        internal async Task GetOrgs()
        {
            // A null Items becomes an empty list, so _LOrgs is never null once this call succeeds.
            var orgs = await _apiClient.Get<TAg.Organizations>(ApiURLs._baseApi + ApiURLs._organizations).ConfigureAwait(false);
            _LOrgs = orgs.Items ?? new List<TAg.Organization>();
        }

        /// <summary>
        /// Reads one list of the organisation into its _L list (T = Clients, Farms, Fields,
        /// Boundaries, GuidanceLines, Landmarks, CropZones, FieldOperations), or, for T = Landmark,
        /// the landmark with that id; returns what it read.
        /// </summary>
        internal async Task<object> GetResource<T>(string orgId, string id)
        {
            // For example, T = Farms with id null gives _baseApi + _organizations + "/" + orgId +
            // _farms; passing an id adds "/" + id.
            string url = ApiURLs._baseApi + ApiURLs._organizations + "/" + orgId + _paths[typeof(T)] + (id == null ? "" : "/" + id);
            object read = await _apiClient.Get<T>(url).ConfigureAwait(false);
            // A T = Landmark reply matches none of the cases, so no _L list changes and the single
            // landmark is only returned.
            switch (read)
            {
                case TAg.Clients r: _LClients = r.Items ?? new List<TAg.Client>(); break;
                case TAg.Farms r: _LFarms = r.Items ?? new List<TAg.Farm>(); break;
                case TAg.Fields r: _LFields = r.Items ?? new List<TAg.Field>(); break;
                case TAg.Boundaries r: _LBoundaries = r.Items ?? new List<TAg.Boundary>(); break;
                case TAg.GuidanceLines r: _LGuidances = r.Items ?? new List<TAg.GuidanceLine>(); break;
                case TAg.Landmarks r: _LLandmarks = r.Items ?? new List<TAg.Landmark>(); break;
                case TAg.CropZones r: _LCropZones = r.Items ?? new List<TAg.CropZone>(); break;
                case TAg.FieldOperations r: _LFieldOperations = r.Items ?? new List<TAg.FieldOperation>(); break;
            }
            return read;
        }

        /// <summary>
        /// The featureset of one node of a field: its boundaries (one multipolygon), landmarks
        /// (obstacles, adaptive curves or flags), a guidance line, or a field operation's samples.
        /// </summary>
        internal (bool, Featureset) ExtraiDados(object item, string itemText, string client, string farm, string field)
        {
            // The licence is checked before any network read or conversion takes place.
            if (!Licensing.authorized)
                throw Teltano.Licensing.LicenseProvider.exception;

            var shapes = new List<CloudShape>();
            switch (item)
            {
                case List<TAg.Boundary> boundaries:
                    // Every boundary is merged into one BEX shape, so the featureset holds a
                    // single multipolygon dated by the latest ModifiedAt.
                    shapes.Add(new CloudShape
                    {
                        Geometry = boundaries.Select(b => b.Geometry).Merge(),
                        Name = I18n.TXT("@Adapt_obj_BoundaryExt"),
                        Kind = "BEX",
                        Operation = I18n.TXT("@Adapt_obj_Boundary"),
                        Date = boundaries.Max(b => b.ModifiedAt)
                    });
                    break;
                case List<TAg.Landmark> landmarks:
                    // Without the guidance flag, line landmarks become adaptive curves (ADA),
                    // points become flags and polygons become obstacles.
                    shapes.AddRange(landmarks.Select(l => l.Geometry.ToShape(l.Name, l.ModifiedAt)));
                    break;
                case TAg.GuidanceLine line:
                    // With guidance set, a two-point line is an AB line (LAB) and a longer one is
                    // a curve (CAB).
                    shapes.Add(line.Geometry.ToShape(line.Name, line.ModifiedAt, true));
                    break;
                case TAg.FieldOperation operation:
                    // The samples are fetched here and the call blocks until the reply arrives;
                    // the operation id is escaped as a query value.
                    string url = ApiURLs._baseApi + ApiURLs._organizations + "/" + orgId + ApiURLs._layerSamples + "?fieldOperationId=" + Uri.EscapeDataString(operation.Id);
                    var samples = _apiClient.Get<TAg.Samples>(url).ConfigureAwait(false).GetAwaiter().GetResult().Items ?? new List<TAg.Sample>();
                    shapes.AddRange(samples.Select(s => new CloudShape
                    {
                        Geometry = s.Geometry,
                        Name = operation.Name,
                        Operation = TRIMBLE.NomeAmigavel(operation.OperationType),
                        Date = operation.ModifiedAt,
                        Values = s.Values
                    }));
                    break;
            }
            (bool ok, Featureset fs) = shapes.ToFeatureset(EPSG_OUT, client, farm, field);
            // The chosen system is kept so the next extraction passes it to CS_CHECK as its
            // starting epsgOut.
            EPSG_OUT = fs.EPSG;
            return (ok, fs);
        }
    }
}
