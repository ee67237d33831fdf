/*
 * Turns a selected data-card folder into a flat list of grower/farm/field entries by importing it
 * with an ADAPT plugin. The constructor points the representation and unit libraries at their XML
 * files and checks the plugin directory. A caller then runs one of the Is…Folder checks to set
 * _tipoGS, CarregaPlugins to pick and initialize the matching plugin, and ImportStream to load the
 * data. ImportStream uses CarregaStream to import an ApplicationDataModel, then ListaCFTs to walk
 * its catalog and append one IDS per field to _CardContents. _tipoGS, selectedFolder, _Plugin,
 * _dataModel and _catalog are shared state that each step reads from the step before.
 */
using AGK_Translation_Loader;
using AgGateway.ADAPT.ApplicationDataModel.ADM;
using AgGateway.ADAPT.ApplicationDataModel.Logistics;
using AgGateway.ADAPT.ApplicationDataModel.Representations;
using AgGateway.ADAPT.ApplicationDataModel.Shapes;
using AgGateway.ADAPT.Representation;
using AgGateway.ADAPT.Representation.RepresentationSystem;
using AgGateway.ADAPT.Representation.RepresentationSystem.ExtensionMethods;
using AgGateway.ADAPT.Representation.UnitSystem;
using AgGateway.ADAPT.PluginManager;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System;
using AgGateway.ADAPT.ISOv4Plugin.Representation;
using PrecisionPlanting.ADAPT._2020;

namespace AGInterfaces.Models
{
    internal partial class ADAPT
    {
        /// <summary>
        /// Detected card format; it starts as Invalid and is reset to Invalid by every Is…Folder
        /// check before that check tests the folder, so a failed check clears an earlier detection.
        /// </summary>
        internal PluginFormat _tipoGS = PluginFormat.Invalid;
        internal string selectedFolder = string.Empty;
        /// <summary>
        /// Names of the selected folder's immediate subdirectories, filled by LePerfis.
        /// </summary>
        internal List<string> lPerfis = new List<string>();
        /// <summary>
        /// One entry per field found by ListaCFTs, across every model it is given; ListaCFTs only
        /// appends to it.
        /// </summary>
        internal List<IDS> _CardContents = new List<IDS>();
        private PluginFactory _pluginFactory;
        private IPlugin _Plugin;
        private readonly CultureInfo _invariantCulture = CultureInfo.InvariantCulture;
        /// <summary>
        /// Model currently being read; CarregaStream sets it on import and ListaCFTs replaces it
        /// with whichever model it is listing.
        /// </summary>
        internal ApplicationDataModel _dataModel;
        /// <summary>
        /// Set only by the import branch that keeps every model the plugin returns instead of
        /// picking one by index.
        /// </summary>
        private IList<ApplicationDataModel> _dataModels;
        private Catalog _catalog;
        private List<Colunas> _LColunas = new List<Colunas>();
        private string CLIENTE;
        private string FAZENDA;
        private string TALHAO;
        internal int EPSG_OUT;
        internal static bool WORKSTATUS;
        internal int _qtPontosImportados;
        internal int _qtPontosIgnorados;
        internal int _qtPontosTotal;
        internal int _qtPtsInvalidos;
        internal double _impWidth;

        /// <summary>
        /// The two data locations are set before anything else so that DDI and unit lookups can
        /// resolve; CheckAdaptPluginsPath throws if no plugin directory exists.
        /// </summary>
        public ADAPT(string folder, int EPSG_PROJ)
        {
            AgGateway.ADAPT.Representation.RepresentationSystem.RepresentationManager.RepresentationSystemDataLocation = Path.Combine(Utils.basePath, @"Resources\RepresentationSystem.xml");
            UnitSystemManager.UnitSystemDataLocation = Path.Combine(Utils.basePath, @"Resources\UnitSystem.xml");
            CheckAdaptPluginsPath();

            selectedFolder = folder;
            // A non-positive projection code leaves EPSG_OUT at its default of 0.
            if (EPSG_PROJ > 0)
            {
                EPSG_OUT = EPSG_PROJ;
            }
        }

        /// <summary>
        /// Parses the text as hexadecimal and decodes the number, so "008D" becomes 141 and then
        /// "dtRecordingStatus"; text that is not valid hex is returned unchanged.
        /// </summary>
        public static string DDIDecode(string DDI_Hex)
        {
            int ddi_int;
            if (int.TryParse(DDI_Hex, System.Globalization.NumberStyles.HexNumber, null, out ddi_int))
            {
                return DDIDecode(ddi_int);
            }
            return DDI_Hex;
        }

        public static string DDIDecode(int DDI_Int)
        {
            // The representation mapper is tried first; the switch only covers codes it does not
            // know.
            Representation map = new RepresentationMapper().Map(DDI_Int);
            if (map != null)
                return map.Code;

            switch (DDI_Int)
            {
                case 141: // 008D
                    return "dtRecordingStatus";

                case 179: // 00B3
                    return "OperationType";

                default:
                    // Unknown codes fall back to four uppercase hex digits, so 300 gives "012C".
                    return DDI_Int.ToString("X4");
            }
        }

        /// <summary>
        /// Uses the configured plugin path if it exists, otherwise the DLLs\Plugins folder under
        /// the default base path, and throws DirectoryNotFoundException carrying the last path
        /// tried when neither exists.
        /// </summary>
        internal static void CheckAdaptPluginsPath()
        {
            if (!Directory.Exists(_pathAdaptPlugins))
            {
                _pathAdaptPlugins = Path.Combine(Utils.basePathDefault, @"DLLs\Plugins");
            }
            if (!Directory.Exists(_pathAdaptPlugins))
            {
                throw new DirectoryNotFoundException(_pathAdaptPlugins);
            }
        }

        /// <summary>
        /// Chooses the format from the folder name's ending alone, checked in order and
        /// case-sensitively; note that a folder ending in "RCD" maps to the 2600 format.
        /// </summary>
        internal bool IsJDFolder(string selectedFolder)
        {
            bool validFolder = false;
            _tipoGS = PluginFormat.Invalid;

            if (selectedFolder.EndsWith("GS3_2630"))
            {
                validFolder = true;
                _tipoGS = PluginFormat.GS3_2630;
            }
            else if (selectedFolder.EndsWith("JD-Data"))
            {
                validFolder = true;
                _tipoGS = PluginFormat.GS4_4600;
            }
            else if (selectedFolder.EndsWith("RCD"))
            {
                validFolder = true;
                _tipoGS = PluginFormat.GS2_2600;
            }
            else if (selectedFolder.EndsWith("GS2_1800"))
            {
                validFolder = true;
                _tipoGS = PluginFormat.GS2_1800;
            }
            else if (selectedFolder.EndsWith("Command_Center"))
            {
                validFolder = true;
                _tipoGS = PluginFormat.GS2_CommandCenter;
            }
            return validFolder;
        }

        /// <summary>
        /// Matches "TASKDATA" anywhere in the path, case-sensitively, not only at the end.
        /// </summary>
        internal bool IsISOFolder(string selectedFolder)
        {
            bool validFolder = false;
            _tipoGS = PluginFormat.Invalid;
            if (selectedFolder.Contains("TASKDATA"))
            {
                validFolder = true;
                _tipoGS = PluginFormat.ISOXML;
            }
            return validFolder;
        }

        internal bool IsFieldViewFolder(string selectedFolder)
        {
            bool validFolder = false;
            _tipoGS = PluginFormat.Invalid;
            // Any .dat file in the folder or its subfolders qualifies; a null or empty path is
            // rejected before the directory search runs.
            if (!string.IsNullOrEmpty(selectedFolder) && Directory.GetFiles(selectedFolder, "*.dat", SearchOption.AllDirectories).Length > 0)
            {
                validFolder = true;
                _tipoGS = PluginFormat.FieldView;
            }
            return validFolder;
        }

        internal bool IsCN1Folder(string selectedFolder)
        {
            bool validFolder = false;
            _tipoGS = PluginFormat.Invalid;

            // The suffix test ignores case, so both "field.cn1" and "FIELD.CN1" qualify.
            if (selectedFolder.EndsWith(".cn1", StringComparison.InvariantCultureIgnoreCase))
            {
                validFolder = true;
                _tipoGS = PluginFormat.CNH;
            }
            return validFolder;
        }

        /// <summary>
        /// Maps _tipoGS to a plugin name looked up in the plugin directory; one format builds its
        /// Plugin object directly instead.
        /// </summary>
        internal void CarregaPlugins()
        {
            _pluginFactory = new PluginFactory(_pathAdaptPlugins);
            try
            {
                if (_tipoGS == PluginFormat.GS3_2630)
                {
                    _Plugin = _pluginFactory.GetPlugin("GS3_2630");
                }
                else if (_tipoGS == PluginFormat.GS4_4600)
                {
                    _Plugin = _pluginFactory.GetPlugin("GS4_4600Plugin");
                }
                else if (_tipoGS == PluginFormat.GS2_2600)
                {
                    _Plugin = _pluginFactory.GetPlugin("GS2_2600");
                }
                else if (_tipoGS == PluginFormat.GS2_1800)
                {
                    _Plugin = _pluginFactory.GetPlugin("GS2_1800");
                }
                else if (_tipoGS == PluginFormat.GS2_CommandCenter)
                {
                    _Plugin = _pluginFactory.GetPlugin("GS2_CommandCenter");
                }
                else if (_tipoGS == PluginFormat.ISOXML)
                {
                    _Plugin = _pluginFactory.GetPlugin("ISOv4Plugin");
                }
                else if (_tipoGS == PluginFormat.Precision_Planting)
                {
                    _Plugin = new Plugin();
                }
                else if (_tipoGS == PluginFormat.CNH)
                {
                    _Plugin = _pluginFactory.GetPlugin("Voyager2Plugin");
                }
                else if (_tipoGS == PluginFormat.FieldView)
                {
                    _Plugin = _pluginFactory.GetPlugin("ClimateADAPT");
                }
            }
            catch (System.Exception)
            {
            }
            // Runs after the lookup whatever its outcome, because exceptions from the factory are
            // discarded above.
            _Plugin.Initialize("{PLUGIN_ACTIVATION_KEY}");
        }

        internal void LePerfis()
        {
            // Appends in the order the directories are returned, so calling this twice lists each
            // name twice.
            var dirs = Directory.GetDirectories(selectedFolder);
            foreach (var dir in dirs)
            {
                var dirInfo = new DirectoryInfo(dir);
                lPerfis.Add(dirInfo.Name);
            }
        }


        /// <summary>
        /// posPerfil is the index of the model to keep from the plugin's import for the formats
        /// that pass it; the other formats always take the first model.
        /// </summary>
        internal void ImportStream(int posPerfil = 0)
        {
            List<ApplicationDataModel> lDataModels = new List<ApplicationDataModel>();

            if (_tipoGS == PluginFormat.GS3_2630)
            {
                CarregaStream(posPerfil);
                if (_dataModel == null) return;
                ListaCFTs(_dataModel);
            }
            else if (_tipoGS == PluginFormat.GS4_4600)
            {
                // For each subdirectory this calls CarregaStream(0) and lists any model it
                // returns, keeping the results in lDataModels as well.
                var dirs = Directory.EnumerateDirectories(selectedFolder);
                foreach (var dir in dirs)
                {
                    ApplicationDataModel dataModel = CarregaStream(0);
                    if (dataModel != null)
                    {
                        lDataModels.Add(dataModel);
                        ListaCFTs(dataModel);
                    }
                }
            }
            else if (_tipoGS == PluginFormat.GS2_2600)
            {
                CarregaStream(0);
                if (_dataModel == null) return;
                ListaCFTs(_dataModel);
            }
            else if (_tipoGS == PluginFormat.GS2_1800)
            {
                CarregaStream(posPerfil);
                if (_dataModel == null) return;
                ListaCFTs(_dataModel);
            }
            else if (_tipoGS == PluginFormat.GS2_CommandCenter)
            {
                CarregaStream(posPerfil);
                if (_dataModel == null) return;
                ListaCFTs(_dataModel);
            }
            else if (_tipoGS == PluginFormat.ISOXML)
            {
                CarregaStream(posPerfil);
                if (_dataModel == null) return;
                ListaCFTs(_dataModel);
            }
            else if (_tipoGS == PluginFormat.Precision_Planting)
            {
                CarregaStream(0);
                if (_dataModel == null) return;
                ListaCFTs(_dataModel);
            }
            else if (_tipoGS == PluginFormat.FieldView)
            {
                // This branch reads _dataModels, because CarregaStream stores the whole import
                // there and returns null for this brand.
                CarregaStream(0);
                if (_dataModels == null) return;
                foreach (ApplicationDataModel dataModel in _dataModels)
                {
                    ListaCFTs(dataModel);
                }
            }
            else if (_tipoGS == PluginFormat.CNH)
            {
                CarregaStream(posPerfil);
                if (_dataModel == null)
                    return;
                ListaCFTs(_dataModel);
            }
        }

        /// <summary>
        /// Derives the import path and brand from selectedFolder and _tipoGS, imports with _Plugin,
        /// and reports every failure by message box and a null return.
        /// </summary>
        private ApplicationDataModel CarregaStream(int posDoc)
        {
            Brands.Name brand = Brands.Name.JOHN_DEERE;
            string path = string.Empty;
            // Each known ending is cut off to get the folder that contains the card folder;
            // "D:\card\Command_Center" loses its 14 characters and becomes "D:\card\".
            if (selectedFolder.EndsWith("GS3_2630"))
                path = selectedFolder.Remove(selectedFolder.Length - 8);
            else if (selectedFolder.EndsWith("JD-Data"))
                path = selectedFolder;
            else if (selectedFolder.EndsWith("GS2_2600"))
                path = selectedFolder;
            else if (selectedFolder.EndsWith("RCD"))
                path = selectedFolder.Remove(selectedFolder.Length - 3);
            else if (selectedFolder.EndsWith("GS2_1800"))
                path = selectedFolder.Remove(selectedFolder.Length - 8);
            else if (selectedFolder.EndsWith("Command_Center"))
                path = selectedFolder.Remove(selectedFolder.Length - 14);
            else if (selectedFolder.Contains("TASKDATA"))
            {
                path = selectedFolder;
                brand = Brands.Name.ISOXML;
            }
            else if (_tipoGS == PluginFormat.Precision_Planting)
            {
                path = selectedFolder;
                brand = Brands.Name.PRECISION_PLANTING;
            }
            else if (_tipoGS == PluginFormat.FieldView)
            {
                path = selectedFolder;
                brand = Brands.Name.FIELDVIEW;
            }
            else if (_tipoGS == PluginFormat.CNH) {
                path = selectedFolder;
                brand = Brands.Name.CNH;
            }

            try
            {
                string pathOld = path;
                // For this format the support check and the import use the parent of the folder;
                // pathOld lets the local path return to the selected folder afterwards.
                if (selectedFolder.EndsWith("JD-Data"))
                {
                    var info = new DirectoryInfo(path);
                    path = info.Parent.FullName;
                }
                if (!_Plugin.IsDataCardSupported(path))
                {
                    MessageBox.Show(I18n.TXT("@Adapt_ERRO_STREAM"), I18n.TXT("@Adapt_ERRO"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return null;
                }

                // The error counter is reset before IsXmlOk checks TASKDATA.XML, ahead of the
                // plugin parsing that file.
                if(brand == Brands.Name.ISOXML)
                {
                    Fix_Corrupted_XML.errorCounter = 0;
                    Fix_Corrupted_XML.IsXmlOk(Path.Combine(path, "TASKDATA.XML"));
                }

                if (brand != Brands.Name.FIELDVIEW)
                {
                    // ElementAt throws when the import returns fewer than posDoc + 1 models; the
                    // general catch below reports that as a stream error.
                    _dataModel = _Plugin.Import(path).ElementAt(posDoc);
                }
                else
                {
                    // This brand keeps every imported model and returns null, so the caller has to
                    // read _dataModels.
                    _dataModels = _Plugin.Import(path);
                    return null;
                }

                if (pathOld != path) path = pathOld;
            }
            catch (XmlException ex)
            {
                // For the default brand the user may choose to search for corrupted files, delete
                // the folders that hold them and retry the whole load with the same index.
                if (brand == Brands.Name.JOHN_DEERE)
                {
                    bool fix_corrupted_files = false;
                    var res_fix = MessageBox.Show(I18n.TXT("@Adapt_ERRO_CORRUPT"), I18n.TXT("@Adapt_APPNAME"), MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                    if (res_fix == DialogResult.Yes)
                    {
                        List<string> subDirsWithFiles = JD_Fix_Corrupted_GS3.SearchCorruptedFdlFiles(selectedFolder);
                        if (subDirsWithFiles.Count > 0)
                        {
                            fix_corrupted_files = true;
                            JD_Fix_Corrupted_GS3.DeleteFoldersWithFiles(subDirsWithFiles);
                            _ = MessageBox.Show(subDirsWithFiles.Count.ToString() + " " + I18n.TXT("@Adapt_ERRO_CORRUPT2"), I18n.TXT("@Adapt_APPNAME"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                            // The retry's own return value is not used; a successful retry sets
                            // _dataModel, which the null check below then accepts.
                            CarregaStream(posDoc);
                        }
                    }

                    // Reached when the user declines or the search finds nothing, so the original
                    // XML error is shown.
                    if (!fix_corrupted_files)
                    {
                        MessageBox.Show(I18n.TXT("@Adapt_ERRO_STREAM") + "\n\n" + ex.Message, I18n.TXT("@Adapt_APPNAME"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return null;
                    }

                }
                else if(brand == Brands.Name.ISOXML)
                {
                    // XmlException line and position are 1-based, so both are reduced by one to
                    // index the line array and the character within it.
                    int l = ex.LineNumber - 1;
                    int c = ex.LinePosition - 1;
                    string folder = selectedFolder;
                    string fileName = Path.Combine(folder, "TASKDATA.xml");
                    // A backup is written over any earlier copy before the file is edited.
                    string bckName = Path.Combine(folder, "TASKDATA - Copy.xml");
                    if (File.Exists(fileName))
                    {
                        File.Copy(fileName, bckName, true);
                        string[] txt = File.ReadAllLines(fileName, Encoding.Default);
                        string lin = txt[l];
                        string nLin = lin.Substring(0, c) + lin.Substring(c + 1);
                        txt[l] = nLin;
                        File.WriteAllLines(fileName, txt, Encoding.Default);

                        try
                        {
                            // A second import is tried on the edited file; if it also fails, the
                            // backup replaces the edited file and nothing is returned.
                            _dataModel = _Plugin.Import(path).ElementAt(posDoc);
                        }
                        catch
                        {
                            if (File.Exists(bckName))
                            {
                                File.Delete(fileName);
                                File.Move(bckName, fileName);
                            }
                            return null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(I18n.TXT("@Adapt_ERRO_STREAM") + "\n\n" + ex.Message, I18n.TXT("@Adapt_APPNAME"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            // Also reached by other brands after an XmlException, since their branch does nothing
            // and leaves the outcome to this check.
            if (_dataModel == null)
            {
                MessageBox.Show(I18n.TXT("@Adapt_ERRO_STREAM"), I18n.TXT("@Adapt_APPNAME"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            // The catalog is cached so that later lookups do not have to go through the model.
            _catalog = _dataModel.Catalog;
            return _dataModel;
        }

        /// <summary>
        /// Adopts the given model as current, fills in missing owner links, then walks growers,
        /// farms and fields in name order, adding one IDS per field.
        /// </summary>
        private void ListaCFTs(ApplicationDataModel dataModel)
        {
            _dataModel = dataModel;
            _catalog = _dataModel.Catalog;
            // Logged data lacking any of its field, grower or farm ids triggers
            // CreateMissingCFFInLoggedData before the walk.
            var loggedData = _dataModel.Documents.LoggedData.Where(log => log.FieldId == null || log.GrowerId == null || log.FarmId == null);
            if (loggedData?.Count() > 0)
            {
                CreateMissingCFFInLoggedData();
            }
            // Fields lacking a grower or farm id trigger CreateMissingCFInFieldsData for the same
            // reason.
            var FieldsData = _dataModel.Catalog.Fields.Where(field => field.GrowerId == null || field.FarmId == null);
            if (FieldsData?.Count() > 0)
            {
                CreateMissingCFInFieldsData();
            }

            int seq = -1;
            // Growers are sorted before missing names are filled in, and the default string
            // comparer puts null names before every other name.
            List<Grower> lGrowers = _catalog.Growers.OrderBy(x => x.Name).ToList();
            for (int iGrower = 0; iGrower < lGrowers.Count; iGrower++)
            {
                seq++;
                Grower grower = lGrowers[iGrower];
                // Missing names are written back into the catalog itself, so later readers of the
                // model see the localized default.
                if (grower.Name == null) grower.Name = I18n.TXT("@Adapt_CLIENTE");

                // Farms are linked to a grower through GrowerId equal to the grower's ReferenceId;
                // fields are linked to a farm the same way below.
                List<Farm> lFarms = _catalog.Farms.Where(x => x.GrowerId == grower.Id.ReferenceId).OrderBy(x => x.Description).ToList();
                for (int iFarm = 0; iFarm < lFarms.Count; iFarm++)
                {
                    seq++;
                    Farm farm = lFarms[iFarm];
                    if (farm.Description == null) farm.Description = I18n.TXT("@Adapt_FAZENDA");

                    List<Field> lFields = _catalog.Fields.Where(x => x.FarmId == farm.Id.ReferenceId).OrderBy(x => x.Description).ToList();
                    for (int iField = 0; iField < lFields.Count; iField++)
                    {
                        seq++;
                        Field field = lFields[iField];
                        if (field.Description == null) field.Description = I18n.TXT("@Adapt_TALHAO");

                        // Only fields produce entries, so a grower or farm without any fields adds
                        // nothing to _CardContents.
                        IDS id = new IDS(grower.Name, grower.Id.ReferenceId, farm.Description, farm.Id.ReferenceId, field.Description, field.Id.ReferenceId);
                        // Each entry keeps the model it came from, which lets entries from several
                        // models live in one list.
                        id.dataModel = dataModel;
                        _CardContents.Add(id);
                    }
                }
            }
        }
    }
}
