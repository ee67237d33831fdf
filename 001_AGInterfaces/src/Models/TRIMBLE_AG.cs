using System.Collections.Generic;
using System.Threading.Tasks;
using AGInterfaces.OAuth2;
using Teltano.GeoAPI;
using TAg = Teltano.TRIMBLE.AgAPI.Models;

namespace AGInterfaces.Models
{
    internal class TRIMBLE_AG
    {
        internal static ApiClient _apiClient;
        internal int EPSG_OUT;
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

        internal TRIMBLE_AG(int epsg)
        {
            EPSG_OUT = epsg;
        }

        internal static void AuthorizeOrgs()
        {
            ApiCredentials.AuthorizeOrgs();
        }

        internal Task ConnectTrimbleAg()
        {
            throw new System.NotImplementedException();
        }

        internal Task GetOrgs()
        {
            throw new System.NotImplementedException();
        }

        internal Task<object> GetResource<T>(string orgId, string id)
        {
            throw new System.NotImplementedException();
        }

        internal (bool, Featureset) ExtraiDados(object item, string itemText, string client, string farm, string field)
        {
            throw new System.NotImplementedException();
        }
    }
}
