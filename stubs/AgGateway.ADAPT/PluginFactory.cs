// Stand-in for the ADAPT plugin manager. The plugins are built in rather than loaded from the given folder:
// "ISOv4Plugin" is the ISO 11783-10 reader of IsoPlugin.cs; the brand plugins (John Deere GS2/GS3/GS4 and
// Command Center, CNH Voyager2, Climate FieldView) are closed libraries that can't be had here, so they are
// plain stand-ins that support no data card and import nothing. Unknown names give null. As the real
// factory, which searches the given folder for the plugins' libraries, GetPlugin throws when that folder
// does not exist.
using System.Collections.Generic;
using System.IO;
using AgGateway.ADAPT.ApplicationDataModel.ADM;

namespace AgGateway.ADAPT.PluginManager
{
    public class PluginFactory
    {
        private static readonly string[] BrandPlugins = { "GS3_2630", "GS4_4600Plugin", "GS2_2600", "GS2_1800", "GS2_CommandCenter", "Voyager2Plugin", "ClimateADAPT" };

        private readonly string _dir;

        public PluginFactory(string dir)
        {
            _dir = dir;
        }

        public IPlugin GetPlugin(string name)
        {
            if (!Directory.Exists(_dir))
            {
                throw new DirectoryNotFoundException(_dir);
            }
            if (name == "ISOv4Plugin")
            {
                return new ISOv4Plugin.IsoPlugin();
            }
            return System.Array.IndexOf(BrandPlugins, name) >= 0 ? new BrandPlugin() : null;
        }

        private class BrandPlugin : IPlugin
        {
            public void Initialize(string args = null) { }
            public bool IsDataCardSupported(string path, object props = null) { return false; }
            public IList<ApplicationDataModel.ADM.ApplicationDataModel> Import(string path, object props = null) { return new List<ApplicationDataModel.ADM.ApplicationDataModel>(); }
        }
    }
}
