using System.Collections.Generic;
using System.Threading.Tasks;
using AGInterfaces.OAuth2;
using Teltano.GeoAPI;

namespace AGInterfaces.Models
{
    internal class TAP
    {
        internal static ApiClient _apiClient;
        internal static ApiClient _apiClientAuth;
        internal int EPSG_OUT;
        internal List<TAPModels.Client> _LClients;

        internal TAP(int epsg)
        {
            EPSG_OUT = epsg;
        }

        internal Task Connect()
        {
            throw new System.NotImplementedException();
        }

        internal Task<object> GetResource<T>(string id, string sub)
        {
            throw new System.NotImplementedException();
        }

        internal (bool, Featureset) ExtraiDados(object item, string itemText, string client, string farm, string field, object fieldTag)
        {
            throw new System.NotImplementedException();
        }
    }
}
