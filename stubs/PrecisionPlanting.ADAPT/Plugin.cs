// Stand-in for the Precision Planting ADAPT plugin (PrecisionPlanting.ADAPT._2020), a closed library that
// can't be had here. It supports no data card and imports nothing (an empty list).
using System.Collections.Generic;
using AgGateway.ADAPT.ApplicationDataModel.ADM;
using DataModel = AgGateway.ADAPT.ApplicationDataModel.ADM.ApplicationDataModel;

namespace PrecisionPlanting.ADAPT._2020
{
    public class Plugin : IPlugin
    {
        public void Initialize(string args = null) { }

        public bool IsDataCardSupported(string path, object props = null)
        {
            return false;
        }

        public IList<DataModel> Import(string path, object props = null)
        {
            return new List<DataModel>();
        }
    }
}
