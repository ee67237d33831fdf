/*
 * Reads a card through the CNHVoyager2 library and turns its contents into Teltano GeoAPI
 * featuresets. After the constructor stores a card folder and an output EPSG code, InstanciaCartao
 * creates and opens the card object. AnalisaCartao then walks farms, fields and tasks to fill two
 * lists of CN1_OBJ entries: geometry items and tasks with spatial data. ExtraiDados takes one
 * entry and routes it by its TIPO label to the boundary, obstacle, guidance or operation
 * extractor. Each extractor finds the card objects again by the stored SUIDs, checks the
 * coordinate system, reprojects EPSG 4326 coordinates to the output EPSG and attaches attributes.
 * The output EPSG and the current client, farm and field names are instance state shared by these
 * methods.
 */
using AGK_Translation_Loader;
using CNHVoyager2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Teltano.FieldData;
using Teltano.GeoAPI;
using Teltano.Licensing;
using Teltano.Utils;

namespace AGInterfaces.Models
{
    /// <summary>
    /// Binds one instance to one card folder. ExtraiDados needs m_Card, so InstanciaCartao must
    /// have succeeded first. The entries it takes normally come from the lists that AnalisaCartao
    /// fills.
    /// </summary>
    internal class CNH
    {
        /// <summary>
        /// One selectable card item: the names and SUIDs of its grower, farm and field, a display
        /// name, an optional ID and a TIPO label. ExtraiDados dispatches on TIPO, and the
        /// extractors look the item up again by FAZENDA_ID, TALHAO_ID or OBJ_ID.
        /// </summary>
        internal class CN1_OBJ
        {
            public string CLIENTE_ID;
            public string CLIENTE_NOME;
            public string FAZENDA_ID;
            public string FAZENDA_NOME;
            public string TALHAO_ID;
            public string TALHAO_NOME;
            /// <summary>
            /// Holds the task SUID for task entries and the swath group for guidance entries.
            /// Boundary, obstacle and adaptive Multi entries leave it null, which ExtraiGuidances
            /// uses to choose its branch.
            /// </summary>
            public string OBJ_ID;
            public string OBJ_NOME;
            /// <summary>
            /// Translated label chosen by AnalisaCartao. ExtraiDados compares it with fresh
            /// I18n.TXT results, so the same translation must be in effect for both calls or the
            /// entry is routed as a task operation.
            /// </summary>
            public string TIPO;

            /// <summary>
            /// Parameters come as name then ID for each level, while the fields are declared ID
            /// first, so callers must follow the parameter order here, not the field order.
            /// </summary>
            public CN1_OBJ(string client_name, string client_id, string farm_name, string farm_id, string field_name, string field_id, string obj_name, string obj_id, string type)
            {
                this.CLIENTE_NOME = client_name;
                this.CLIENTE_ID = client_id;
                this.FAZENDA_NOME = farm_name;
                this.FAZENDA_ID = farm_id;
                this.TALHAO_NOME = field_name;
                this.TALHAO_ID = field_id;
                this.OBJ_NOME = obj_name;
                this.OBJ_ID = obj_id;
                this.TIPO = type;
            }
        }
        /// <summary>
        /// Card object created by InstanciaCartao; every other method reads it.
        /// </summary>
        private ICNHV2Card m_Card;
        /// <summary>
        /// Licence key handed to CNHV2ClassFactory.CreateInstanceLic.
        /// </summary>
        private string _lic_key = "YOUR-CNH-LICENSE-KEY";
        private bool _soConverte;
        /// <summary>
        /// Static, so shared by all instances. When false, ExtraiFieldOperation moves samples whose
        /// WorkStatus is not WSHarvesting into a secondary set; when true, every sample counts as
        /// working.
        /// </summary>
        internal static bool WORKSTATUS;
        private List<string> lSUID = new List<string>();
        /// <summary>
        /// Task entries with spatial data, replaced by AnalisaCartao when the card has a task
        /// collection.
        /// </summary>
        internal List<CN1_OBJ> LCFTT = new List<CN1_OBJ>();
        /// <summary>
        /// Geometry entries (boundaries, obstacles, adaptive Multi obstacles and guidance groups),
        /// replaced by AnalisaCartao when the card has a farm collection.
        /// </summary>
        internal List<CN1_OBJ> LCFTG = new List<CN1_OBJ>();
        /// <summary>
        /// Output EPSG code. Every IMPORT.CS_CHECK call may replace it, and the new value carries
        /// over to later extractions in the same instance.
        /// </summary>
        internal int EPSG_OUT;
        /// <summary>
        /// Current client, farm and field names. ExtraiDados sets them before dispatch, and
        /// AddDefaultAtts and the AGKID builders in the extractors read them.
        /// </summary>
        private string CLIENTE;
        private string FAZENDA;
        private string TALHAO;
        /// <summary>
        /// Folder passed to OpenCard.
        /// </summary>
        private string nomeDir = string.Empty;
        /// <summary>
        /// Static thinning settings for operation points. At 100 every sample is kept; any other
        /// value makes _fator decide which sample counts survive.
        /// </summary>
        internal static int _percent = 100;
        internal static double _fator;
        /// <summary>
        /// Static switch: when false, operation points are emitted with an empty attribute list.
        /// </summary>
        internal static bool ckbAtts = true;
        private string _charReplace = "";
        private bool _cancel = true;
        private double _distLiga = 2.5;

        /// <summary>
        /// Only stores the folder and the starting EPSG; the card is not opened until
        /// InstanciaCartao runs.
        /// </summary>
        public CNH(string folder, int EPSG_PROJ)
        {
            this.nomeDir = folder;
            this.EPSG_OUT = EPSG_PROJ;
        }

        /// <summary>
        /// Returns whether the factory produced a card object. The outcome of OpenCard is not
        /// checked, so true does not show that the folder held a readable card.
        /// </summary>
        internal bool InstanciaCartao()
        {
            CNHV2ClassFactory.CreateInstanceLic(_lic_key, out this.m_Card);
            // The null-conditional call skips opening when the factory gave no object; the check
            // below then returns false.
            this.m_Card?.OpenCard(this.nomeDir);
            if (this.m_Card == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Fills LCFTG from the farm collection and LCFTT from the task collection. Each list is
        /// replaced only when its collection is not null, so a missing collection leaves the
        /// earlier list in place.
        /// </summary>
        internal void AnalisaCartao()
        {
            ICNHV2FarmColl farmCollection = this.m_Card.FarmCollection;
            if (farmCollection != null)
            {
                this.LCFTG = new List<CN1_OBJ>();
                List<CN1_OBJ> toAddLocal = new List<CN1_OBJ>();
                // Entries are deduplicated against LCFTG as it grows, so the order of farms and
                // fields decides which duplicate is kept.
                foreach (ICNHV2Farm farmCn in farmCollection)
                {
                    // These locals share the names of the instance fields and shadow them, so this
                    // method leaves the fields CLIENTE, FAZENDA and TALHAO unchanged.
                    string CLIENTE = farmCn.GrowerName.ToUTF8();
                    string FAZENDA = farmCn.Name.ToUTF8();
                    
                    foreach (ICNHV2Field fieldCn in farmCn.FieldCollection)
                    {
                        string TALHAO = fieldCn.Name.ToUTF8();
                        
                        // When Boundary is null, bCn is null and the polygon block is skipped.
                        ICNHV2BoundaryPolygonColl bCn = fieldCn.Boundary?.BoundaryPolygonCollection;
                        
                        if (bCn != null && bCn.Count > 0)
                        {
                            foreach (ICNHV2BoundaryPolygon boundaries in bCn)
                            {
                                // Only boundary and obstacle polygon types produce entries. Each
                                // type adds at most one entry per client, farm and field name
                                // triple, however many polygons exist, because ExtraiBoundaries or
                                // ExtraiObstacles later reads all of them.
                                if (boundaries.SpatialPolygon.Type == CNHV2PolygonType.PolgyonTypeBoundary)
                                {
                                    string objname = I18n.TXT("@BOUNDARIES");
                                    // The duplicate test matches on names, not SUIDs, so the
                                    // stored SUIDs are those of the first field that matched.
                                    int add = this.LCFTG.Where(x => x.CLIENTE_NOME == CLIENTE && x.FAZENDA_NOME == FAZENDA && x.TALHAO_NOME == TALHAO && x.OBJ_NOME == I18n.TXT("@BOUNDARIES")).Count();
                                    if (add == 0)
                                    {
                                        CN1_OBJ toAdd = new CN1_OBJ(CLIENTE, farmCn.GrowerSUID, FAZENDA, farmCn.SUID, TALHAO, fieldCn.SUID, objname, null, objname);
                                        toAddLocal.Add(toAdd);
                                        this.LCFTG.Add(toAdd);
                                    }
                                }
                                else if (boundaries.SpatialPolygon.Type == CNHV2PolygonType.PolgyonTypeObstacle)
                                {
                                    // Shares its key with the obstacle entries from the additional
                                    // collection below. A field with both kinds of obstacle
                                    // therefore gets a single entry, and ExtraiObstacles reads
                                    // both sources.
                                    string obsname = I18n.TXT("@OBSTACLES");
                                    int add = this.LCFTG.Where(x => x.CLIENTE_NOME == CLIENTE && x.FAZENDA_NOME == FAZENDA && x.TALHAO_NOME == TALHAO && x.OBJ_NOME == I18n.TXT("@OBSTACLES")).Count();
                                    if (add == 0)
                                    {
                                        CN1_OBJ toAdd = new CN1_OBJ(CLIENTE, farmCn.GrowerSUID, FAZENDA, farmCn.SUID, TALHAO, fieldCn.SUID, obsname, null, obsname);
                                        toAddLocal.Add(toAdd);
                                        this.LCFTG.Add(toAdd);
                                    }
                                }
                            }
                        }

                        // Additional obstacle collection of the field; it may be null or empty.
                        ICNHV2ObstacleColl obstacleCollections = fieldCn.GetAdditionalInterface(CNHV2DAdditionalInterface.Dadt3);

                        if (obstacleCollections != null && obstacleCollections.Count > 0)
                        {
                            foreach (var obstacle in obstacleCollections)
                            {
                                string obsname = ((ICNHV2Obstacle)obstacle).Name.ToUTF8();

                                // Obstacles named Multi are listed under the adaptive label with a
                                // null OBJ_ID, which sends them to the non-grouped branch of
                                // ExtraiGuidances. All other names fold into the field's single
                                // obstacles entry.
                                if (obsname == "Multi")
                                {
                                    string label_adaptive_list = I18n.TXT("@ADAPTIVES");
                                    // The key is OBJ_NOME Multi plus a null OBJ_ID, so each name
                                    // triple gets at most one Multi entry.
                                    int add = this.LCFTG.Where(x => x.CLIENTE_NOME == CLIENTE && x.FAZENDA_NOME == FAZENDA && x.TALHAO_NOME == TALHAO && x.OBJ_NOME == obsname && x.OBJ_ID == null).Count();
                                    if (add == 0)
                                    {
                                        CN1_OBJ toAdd = new CN1_OBJ(CLIENTE, farmCn.GrowerSUID, FAZENDA, farmCn.SUID, TALHAO, fieldCn.SUID, obsname, null, label_adaptive_list);
                                        toAddLocal.Add(toAdd);
                                        this.LCFTG.Add(toAdd);
                                    }
                                }
                                else
                                {
                                    string objname = I18n.TXT("@OBSTACLES");
                                    int add = this.LCFTG.Where(x => x.CLIENTE_NOME == CLIENTE && x.FAZENDA_NOME == FAZENDA && x.TALHAO_NOME == TALHAO && x.OBJ_NOME == I18n.TXT("@OBSTACLES")).Count();
                                    if (add == 0)
                                    {
                                        CN1_OBJ toAdd = new CN1_OBJ(CLIENTE, farmCn.GrowerSUID, FAZENDA, farmCn.SUID, TALHAO, fieldCn.SUID, objname, null, objname);
                                        toAddLocal.Add(toAdd);
                                        this.LCFTG.Add(toAdd);
                                    }
                                }
                            }
                        }

                        // Each guidance line has a SwathGroup. Lines that share a group become one
                        // entry whose OBJ_ID is that group, and ExtraiGuidances later gathers
                        // every line of the group.
                        ICNHV2GuidanceColl guidanceCollections_ = fieldCn.GuidanceCollection;
                        for (int k = 0; k < guidanceCollections_.Count; k++)
                        {
                            //para resolver erro de atualização de 04/2023
                            //sempre tem ao menos 2 linhas duplicadas, mas ignoro a primeira
                            if (k == 0 && guidanceCollections_.Count > 1 && guidanceCollections_.get_Entry(0).SUID == guidanceCollections_.get_Entry(1).SUID)
                            { continue; }
                            ICNHV2Guidance guidance = guidanceCollections_.get_Entry(k);
                            string linha_name = guidance.Name.ToUTF8();
                            string LinhaID = guidance.SwathGroup;
                            // Deduplication is by swath group across the whole list, not per
                            // field, so a group ID already seen in an earlier field adds no new
                            // entry here.
                            int add = this.LCFTG.Where(x => x.OBJ_ID == LinhaID).Count();
                            if (add == 0)
                            {
                                string label_linha_list = string.Empty;
                                // The three adaptive swath types share one label, AB lines and AB
                                // curves each get their own, and any other type gets the unknown
                                // label.
                                if (guidance.SwathType == CNHV2SwathType.SwathTypeAdaptative || guidance.SwathType == CNHV2SwathType.SwathTypeAdaptativeContourSwather || guidance.SwathType == CNHV2SwathType.SwathTypeAdaptativeStackSwather)
                                {
                                    label_linha_list = I18n.TXT("@ADAPTIVES");
                                }
                                else if (guidance.SwathType == CNHV2SwathType.SwathTypeABLine)
                                {
                                    label_linha_list = I18n.TXT("@ABLINES");
                                }
                                else if (guidance.SwathType == CNHV2SwathType.SwathTypeABCurve)
                                {
                                    label_linha_list = I18n.TXT("@ABCURVES");
                                }
                                else { label_linha_list = I18n.TXT("@" + "LP_obj_Unknown"); }

                                CN1_OBJ toAdd = new CN1_OBJ(CLIENTE, farmCn.GrowerSUID, FAZENDA, farmCn.SUID, TALHAO, fieldCn.SUID, linha_name, LinhaID, label_linha_list);
                                toAddLocal.Add(toAdd);
                                this.LCFTG.Add(toAdd);
                            }
                        }
                    }
                }
            }
            // Task entries are built separately from the farm walk above; each task with spatial
            // data gets its own entry, with no deduplication.
            ICNHV2TaskColl taskCollection = this.m_Card.TaskCollection;
            if (taskCollection != null)
            {
                this.LCFTT = new List<CN1_OBJ>();
                List<CN1_OBJ> toAddLocal = new List<CN1_OBJ>();
                foreach (ICNHV2Task task in taskCollection)
                {
                    // Tasks without spatial data are not listed.
                    if (task.HasSpatialData)
                    {
                        string CLIENTE = "NoName";
                        string FAZENDA = "NoName";
                        string TALHAO = "NoName";
                        // If reading the operation name or the field, farm or grower names throws,
                        // the task is skipped instead of being listed.
                        try
                        {
                            string test_name = task.OperationName;
                            CLIENTE = task.Field.Farm.GrowerName.ToUTF8();
                            FAZENDA = task.Field.Farm.Name.ToUTF8();
                            TALHAO = task.Field.Name.ToUTF8();
                        }
                        catch
                        { continue; }
                        string label_Operac = string.Empty;
                        // Maps OperationType to a translated operation label, and unlisted types
                        // get the unknown label. ExtraiDados sends entries whose TIPO is not one
                        // of the geometry labels to ExtraiFieldOperation.
                        if (task.OperationType == CNHV2OperationType.OperationTypePlant || task.OperationType == CNHV2OperationType.OperationTypePlantStd)
                        { label_Operac = I18n.TXT("@Adapt_obj_Planting"); }
                        else if (task.OperationType == CNHV2OperationType.OperationTypeHarvestStd || task.OperationType == CNHV2OperationType.OperationTypeHarvest ||
                            task.OperationType == CNHV2OperationType.OperationTypeHarvestCotton || task.OperationType == CNHV2OperationType.OperationTypeHarvestStdOnMove ||
                            task.OperationType == CNHV2OperationType.OperationTypeHarvestStdStationary || task.OperationType == CNHV2OperationType.OperationTypeHarvestCottonOnMove ||
                            task.OperationType == CNHV2OperationType.OperationTypeForager || task.OperationType == CNHV2OperationType.OperationTypeForagerOnMove)
                        { label_Operac = I18n.TXT("@Adapt_obj_Harvesting"); }
                        else if (task.OperationType == CNHV2OperationType.OperationTypeApply || task.OperationType == CNHV2OperationType.OperationTypeApplyStdOnMove ||
                            task.OperationType == CNHV2OperationType.OperationTypeApplyStdStationary || task.OperationType == CNHV2OperationType.OperationTypeApplyStdSampling)
                        { label_Operac = I18n.TXT("@Adapt_obj_Fertilizing"); }
                        else if (task.OperationType == CNHV2OperationType.OperationTypeBale)
                        { label_Operac = I18n.TXT("@Adapt_obj_Baling"); }
                        else if (task.OperationType == CNHV2OperationType.OperationTypeMow)
                        { label_Operac = I18n.TXT("@Adapt_obj_Mowing"); }
                        else if (task.OperationType == CNHV2OperationType.OperationTypeSwath)
                        { label_Operac = I18n.TXT("@Adapt_obj_Swathing"); }
                        else if (task.OperationType == CNHV2OperationType.OperationTypeTillage)
                        { label_Operac = I18n.TXT("@Adapt_obj_Tillage"); }
                        else
                        { label_Operac = I18n.TXT("@Adapt_obj_Unknown"); }

                        // The display name is the operation name followed by the task name in
                        // brackets, e.g. Harvest [Task 3]. The task SUID goes into OBJ_ID so that
                        // ExtraiFieldOperation can find the task again.
                        string name_onTable = (task.OperationName + " [" + task.Name + "]").ToUTF8();
                        string NOME = task.SUID;
                        CN1_OBJ toAdd = new CN1_OBJ(CLIENTE, task.Field.Farm.GrowerSUID, FAZENDA, task.Field.Farm.SUID, TALHAO, task.Field.SUID, name_onTable, NOME, label_Operac);
                        toAddLocal.Add(toAdd);
                        this.LCFTT.Add(toAdd);
                    }
                }
            }

        }

        /// <summary>
        /// Builds a point featureset from the first dataset of the task named by OBJ_ID, one point
        /// per kept sample. Returns false when there is no dataset, when CS_CHECK rejects a sample,
        /// or when no point was made.
        /// </summary>
        private (bool, Featureset) ExtraiFieldOperation(CN1_OBJ fieldContent)
        {
            Featureset retorno_FT = new Featureset(GeometryType.Point);
            // Collects the points judged not working when WORKSTATUS is false; they are used only
            // if no working point was found.
            Featureset retorno_FT_err = new Featureset(GeometryType.Point);
            retorno_FT.EPSG = this.EPSG_OUT;
            retorno_FT.CoordinateType = retorno_FT_err.CoordinateType = Featureset.Coordinate_Type.Proj;

            bool check = false;
            ICNHV2Task pass_ = null;
            // Looks up the task by the SUID that AnalisaCartao stored in OBJ_ID.
            this.m_Card.TaskCollection.IsTaskInColl(ref fieldContent.OBJ_ID, ref pass_);
            bool hasYield = false;
            bool doCalcYield = false;
            // Yield is considered only for the two harvest types listed here.
            if (pass_.OperationType == CNHV2OperationType.OperationTypeHarvest || pass_.OperationType == CNHV2OperationType.OperationTypeHarvestStd)
            {
                doCalcYield = true;
            }
            // Writes the entry's names into the shared fields; these are the same values
            // ExtraiDados already set.
            this.CLIENTE = fieldContent.CLIENTE_NOME;
            this.FAZENDA = fieldContent.FAZENDA_NOME;
            this.TALHAO = fieldContent.TALHAO_NOME;
            string operacao = fieldContent.OBJ_NOME;

            List<ICNHV2DatasetSample> aux_list = new List<ICNHV2DatasetSample>();
            ICNHV2DatasetColl datasetCollection = pass_.DatasetCollection;
            if (datasetCollection.Count == 0)
            { return (check, retorno_FT); }

            int cont_reg = 0;
            // Only the first dataset of the task is read.
            ICNHV2Dataset dataset = datasetCollection.get_Entry(0);
            if (dataset.DatasetSampleCollection.Count > 0)
            {
                foreach (ICNHV2DatasetSample dsa in dataset.DatasetSampleCollection)
                {
                    bool isMoving = false;
                    // isMoving only decides which set receives the point; the point is still built
                    // and counted.
                    if ((!WORKSTATUS) && (dsa.WorkStatus != CNHV2WorkStatusType.WSHarvesting))
                    { isMoving = true; }

                    (bool, int) _crs;
                    // Every sample is checked, including those thinned out below. The first
                    // failure returns false, although points already gathered stay in the returned
                    // set.
                    _crs = IMPORT.CS_CHECK(dsa.Latitude, dsa.Longitude, EPSG_OUT);
                    bool crs = _crs.Item1;
                    EPSG_OUT = _crs.Item2;
                    if (!crs)
                    { return (false, retorno_FT); }

                    retorno_FT.EPSG = EPSG_OUT;

                    // The counter is 1 for the first sample. When _percent is not 100, a sample is
                    // kept only when cont_reg % _fator lies above 0 and at most 1. With _fator 3,
                    // counts 1, 4 and 7 stay while 2, 3, 5 and 6 are skipped; with _fator 1 every
                    // remainder is 0, so all samples are skipped.
                    cont_reg++;
                    if (_percent != 100)
                    {
                        double mod = cont_reg % _fator;
                        if (mod == 0 || mod > 1)
                        { continue; }
                    }

                    List<Teltano.GeoAPI.Attribute> attributes = new List<Teltano.GeoAPI.Attribute>();

                    // The four identification attributes come first, then the sample values, then
                    // the card's attribute collection.
                    if (ckbAtts)
                    {
                        attributes.Add(new Teltano.GeoAPI.Attribute(I18n.TXT("@CNH_ATT_CLIENTE"), CLIENTE));
                        attributes.Add(new Teltano.GeoAPI.Attribute(I18n.TXT("@CNH_ATT_FAZENDA"), FAZENDA));
                        attributes.Add(new Teltano.GeoAPI.Attribute(I18n.TXT("@CNH_ATT_TALHAO"), TALHAO));
                        attributes.Add(new Teltano.GeoAPI.Attribute(I18n.TXT("@CNH_ATT_OPERACAO"), operacao));

                        attributes.Add(new Teltano.GeoAPI.Attribute("Latitude", dsa.Latitude));
                        attributes.Add(new Teltano.GeoAPI.Attribute("Longitude", dsa.Longitude));
                        attributes.Add(new Teltano.GeoAPI.Attribute("Elevation", dsa.Elevation));
                        attributes.Add(new Teltano.GeoAPI.Attribute("Heading", dsa.Heading));
                        attributes.Add(new Teltano.GeoAPI.Attribute("Distance", dsa.Distance));
                        if (I18n.language != "en")
                        {
                            attributes.Add(new Teltano.GeoAPI.Attribute("Speed", dsa.Distance * 3.6));
                        }
                        else
                        {
                            attributes.Add(new Teltano.GeoAPI.Attribute("Speed", (dsa.Distance * 2.2369418519393043)));
                        }
                        // GPSFixStatus names of 18 characters or more lose their first 17
                        // characters; shorter names are written in full.
                        if (dsa.GPSFixStatus.ToString().Length >= 18)
                        {
                            attributes.Add(new Teltano.GeoAPI.Attribute("GPSFixStatus", dsa.GPSFixStatus.ToString().Substring(17)));
                        }
                        else
                        {
                            attributes.Add(new Teltano.GeoAPI.Attribute("GPSFixStatus", dsa.GPSFixStatus.ToString()));
                        }
                        attributes.Add(new Teltano.GeoAPI.Attribute("ID", dsa.ID));
                        attributes.Add(new Teltano.GeoAPI.Attribute("Satellites", dsa.NumSatellites));
                        attributes.Add(new Teltano.GeoAPI.Attribute("SmplInt", dsa.SamplingInterval));
                        // The timestamp is converted to local time and formatted with
                        // Program._dateFormatInfo.
                        attributes.Add(new Teltano.GeoAPI.Attribute("Timestamp", dsa.Timestamp.ToLocalTime().ToString(Program._dateFormatInfo)));
                        attributes.Add(new Teltano.GeoAPI.Attribute("Width", dsa.Width));
                        // WorkStatus names of 19 characters or more lose their first 19 characters;
                        // shorter names are written in full.
                        attributes.Add(new Teltano.GeoAPI.Attribute("WorkStatus", dsa.WorkStatus.ToString().Length >= 19 ? dsa.WorkStatus.ToString().Substring(19) : dsa.WorkStatus.ToString()));

                        // -9999 marks a value not yet found for this sample.
                        double? cropMoist = -9999;
                        double? dsaYield = -9999;
                        double yield = -9999;
                        foreach (ICNHV2Attribute cls in dsa.AttributeCollection)
                        {
                            // These three attribute types are left out of the point.
                            if (cls.Type == CNHV2AttributeType.CropMoist || cls.Type == CNHV2AttributeType.RawCropFlw || cls.Type == CNHV2AttributeType.RawGrainFlw)
                                continue;
                            else
                            {
                                CNHV2AttributeType attType = cls.Type;
                                string attName_ = attType.ToString();
                                string attName = attName_;
                                // Type names of 19 characters or more lose their first 18
                                // characters.
                                if (attName_.Length >= 19)
                                    attName = attName_.Substring(18);

                                double attValue = cls.Value;
                                // A stored value of -1 is written as 0.
                                if (attValue == -1)
                                    attValue = 0;
                                // Clean grain flow and mass are multiplied by 10000, so 0.35
                                // becomes 3500.
                                if (cls.Type == CNHV2AttributeType.CleanGrnFlw || cls.Type == CNHV2AttributeType.CleanGrnMass) //(t/ha)
                                {
                                    attValue *= 10000;
                                }
                                // RawMass keeps its full name and is remembered for the yield
                                // step.
                                if (cls.Type == CNHV2AttributeType.RawMass)
                                {
                                    attName = "RawMass";
                                    dsaYield = attValue;
                                }
                                if (cls.Type == CNHV2AttributeType.CropMoist)
                                {
                                    cropMoist = attValue;
                                }
                                attributes.Add(new Teltano.GeoAPI.Attribute(attName, attValue));
                            }
                        }

                        // Samples in aux_list with the same ID_VBSafe as this one add their
                        // attributes to this point. Each is removed afterwards, so it is merged
                        // only once.
                        List<ICNHV2DatasetSample> filters1 = aux_list.FindAll(x => x.ID_VBSafe == dsa.ID_VBSafe);
                        foreach (ICNHV2DatasetSample select_dsa in filters1)
                        {
                            foreach (ICNHV2Attribute cls2 in select_dsa.AttributeCollection)
                            {
                                if (cls2.Type == CNHV2AttributeType.CropMoist || cls2.Type == CNHV2AttributeType.RawCropFlw || cls2.Type == CNHV2AttributeType.RawGrainFlw)
                                    continue;
                                else
                                {
                                    CNHV2AttributeType attType = cls2.Type;
                                    string attName_ = attType.ToString();
                                    string attName = attName_;
                                    if (attName_.Length >= 19)
                                        attName = attName_.Substring(18);

                                    double attValue = -1;
                                    // Values are read through their string form: False gives 0,
                                    // True gives 1, and anything else is parsed as a number. A
                                    // failed parse leaves 0, because TryParse sets its out value
                                    // to 0.
                                    if (cls2.Value.ToString() == "False")
                                    {
                                        attValue = 0;
                                    }
                                    else if (cls2.Value.ToString() == "True")
                                    {
                                        attValue = 1;
                                    }
                                    else
                                    { double.TryParse(cls2.Value.ToString(), out attValue); }

                                    if (attValue == -1)
                                        attValue = 0;

                                    if (cls2.Type == CNHV2AttributeType.RawMass)
                                    {
                                        attName = "RawMass";
                                        dsaYield = attValue;
                                    }
                                    if (cls2.Type == CNHV2AttributeType.CropMoist)
                                    {
                                        cropMoist = attValue;
                                    }

                                    attributes.Add(new Teltano.GeoAPI.Attribute(attName, attValue));
                                }
                            }
                            aux_list.Remove(select_dsa);
                        }

                        if (doCalcYield && hasYield && dsaYield != -9999 && cropMoist != -9999)
                        {
                            // Yield is the mass minus its moisture share: 10 with 15 percent
                            // moisture gives 10 - 1.5 = 8.5.
                            yield = ((double)dsaYield) - ((double)dsaYield * ((double)cropMoist / 100));
                            attributes.Add(new Teltano.GeoAPI.Attribute("Yield", yield));
                        }
                    }

                    // The point is built in longitude, latitude, elevation order and reprojected
                    // from EPSG 4326 to the current output EPSG.
                    Teltano.FieldData.Point point_ = new Teltano.FieldData.Point(dsa.Longitude, dsa.Latitude, dsa.Elevation);

                    Teltano.GeoAPI.Point teltano_point = new Teltano.GeoAPI.Point() { point = CS_Convertion.Reproject(point_, 4326, retorno_FT.EPSG) };
                    teltano_point.Attributes = attributes;

                    Teltano.GeoAPI.Point point = teltano_point;
                    // Attributes are attached in both cases; only the receiving set differs.
                    if (!isMoving)
                    { retorno_FT.AddFeature(point); }
                    else
                    { retorno_FT_err.AddFeature(point); }
                }
                // If no working point was found, the secondary points are returned instead, so a
                // task logged entirely while not working still yields points.
                if (retorno_FT.Features.Count == 0)
                {
                    retorno_FT.Features = retorno_FT_err.Features;
                }
                // check is true only when the returned set holds points.
                if (retorno_FT.Features.Count > 0)
                {
                    check = true;
                }
            }
            GC.Collect();
            return (check, retorno_FT);
        }

        /// <summary>
        /// Builds polygons from every boundary-type polygon of the field found through FAZENDA_ID
        /// and TALHAO_ID. Returns false with an empty set when the farm, field or boundary is
        /// missing or no boundary polygon exists.
        /// </summary>
        private (bool, Featureset) ExtraiBoundaries(CN1_OBJ fieldContent)
        {
            //escapa cartões onde não há dados de bordas
            Featureset retorno_FT = new Featureset(GeometryType.Polygon);
            retorno_FT.EPSG = this.EPSG_OUT;
            bool check = false;
            ICNHV2Farm farm_pass = null;
            // Farm and field are looked up by the SUIDs stored in the entry, not by name.
            this.m_Card.FarmCollection.IsFarmInColl(ref fieldContent.FAZENDA_ID, ref farm_pass);
            if (farm_pass == null)
            { return (check, retorno_FT); }
            ICNHV2Field field_pass = null;
            farm_pass.FieldCollection.IsFieldInColl(ref fieldContent.TALHAO_ID, ref field_pass);
            if (field_pass == null)
            { return (check, retorno_FT); }
            if (field_pass.Boundary != null)
            {
                foreach (ICNHV2BoundaryPolygon polygon in field_pass.Boundary.BoundaryPolygonCollection)
                {
                    if (polygon.SpatialPolygon.Type == CNHV2PolygonType.PolgyonTypeBoundary)
                    {
                        string NOME = polygon.Name.ToUTF8();
                        ICNHV2SpatialPointColl spatialPoint_list = polygon.SpatialPolygon.SpatialPointCollection;

                        (bool, int) _crs;
                        // The coordinate system is checked on each polygon's first point only. A
                        // rejection returns false together with the polygons built so far.
                        _crs = IMPORT.CS_CHECK(spatialPoint_list.Entry(0).Latitude, spatialPoint_list.Entry(0).Longitude, EPSG_OUT);
                        bool crs = _crs.Item1;
                        EPSG_OUT = _crs.Item2;
                        if (!crs)
                        { return (false, retorno_FT); }

                        retorno_FT.EPSG = EPSG_OUT;
                        // The AGKID uses group 00, code BEX and the polygon name, built from the
                        // shared names that ExtraiDados set.
                        string aux = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, "00", "BEX", NOME);
                        Teltano.GeoAPI.Polygon tcgPoly_ = new Teltano.GeoAPI.Polygon()
                        {
                            OuterRing = CNHExtension.ToTcgPoint(spatialPoint_list, 4326, EPSG_OUT)
                        };
                        // AddDefaultAtts gives CLIENT, FARM, FIELD, AGKID and NAME here.
                        tcgPoly_.Attributes = AddDefaultAtts(NOME, null, null, null, aux);

                        Teltano.GeoAPI.Polygon pgs = tcgPoly_;
                        retorno_FT.AddFeature(pgs);
                    }
                }
                if (retorno_FT.Features.Count > 0)
                { check = true; }
            }
            return (check, retorno_FT);
        }

        /// <summary>
        /// Collects obstacle-type boundary polygons and the adaptive obstacles not named Multi into
        /// one polygon featureset. Farm and field are found by SUID, as in ExtraiBoundaries.
        /// </summary>
        private (bool, Featureset) ExtraiObstacles(CN1_OBJ fieldContent)
        {
            Featureset retorno_FT = new Featureset(GeometryType.Polygon);
            retorno_FT.EPSG = this.EPSG_OUT;
            //escapa cartões onde não há dados de bordas
            bool check = false;
            ICNHV2Farm farm_pass = null;
            this.m_Card.FarmCollection.IsFarmInColl(ref fieldContent.FAZENDA_ID, ref farm_pass);
            if (farm_pass == null)
            { return (check, retorno_FT); }
            ICNHV2Field field_pass = null;
            farm_pass.FieldCollection.IsFieldInColl(ref fieldContent.TALHAO_ID, ref field_pass);
            if (field_pass == null)
            { return (check, retorno_FT); }

            // A missing Boundary skips only the polygon part; the adaptive obstacles are still
            // read.
            if (field_pass.Boundary != null)
            {
                foreach (ICNHV2BoundaryPolygon polygon in field_pass.Boundary.BoundaryPolygonCollection)
                {
                    if (polygon.SpatialPolygon.Type == CNHV2PolygonType.PolgyonTypeObstacle)
                    {
                        string NOME = polygon.Name.ToUTF8();
                        ICNHV2SpatialPointColl spatialPoint_list = polygon.SpatialPolygon.SpatialPointCollection;

                        (bool, int) _crs;
                        _crs = IMPORT.CS_CHECK(spatialPoint_list.Entry(0).Latitude, spatialPoint_list.Entry(0).Longitude, EPSG_OUT);
                        bool crs = _crs.Item1;
                        EPSG_OUT = _crs.Item2;
                        if (!crs)
                        { return (false, retorno_FT); }

                        retorno_FT.EPSG = EPSG_OUT;
                        // Boundary obstacles get code BIN with suffix P, and the adaptive
                        // obstacles below get suffix NP, so the AGKID tells the two sources apart.
                        string aux = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, "00", "BIN", NOME, "P");
                        Teltano.GeoAPI.Polygon tcgPoly_ = new Teltano.GeoAPI.Polygon()
                        {
                            OuterRing = CNHExtension.ToTcgPoint(spatialPoint_list, 4326, EPSG_OUT)
                        };
                        tcgPoly_.Attributes = AddDefaultAtts(NOME, null, null, null, aux);
                        Teltano.GeoAPI.Polygon pgs = tcgPoly_;
                        retorno_FT.AddFeature(pgs);
                    }
                }
            }

            //obstaculos adaptivos
            ICNHV2ObstacleColl obstacleCollections = field_pass.GetAdditionalInterface(CNHV2DAdditionalInterface.Dadt3);

            if (obstacleCollections != null && obstacleCollections.Count > 0)
            {
                foreach (ICNHV2Obstacle obstacle in obstacleCollections)
                {
                    string Name = obstacle.Name.ToUTF8();
                    // Multi obstacles are left to ExtraiGuidances, which outputs them as lines.
                    if (Name != "Multi")
                    {
                        ICNHV2SpatialPointColl spatialPoint_list = obstacle.SpatialPolygon.SpatialPointCollection;
                        (bool, int) _crs;
                        _crs = IMPORT.CS_CHECK(spatialPoint_list.Entry(0).Latitude, spatialPoint_list.Entry(0).Longitude, EPSG_OUT);
                        bool crs = _crs.Item1;
                        EPSG_OUT = _crs.Item2;
                        if (!crs)
                        { return (false, retorno_FT); }

                        retorno_FT.EPSG = EPSG_OUT;
                        string aux = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, "00", "BIN", Name, "NP");
                        Teltano.GeoAPI.Polygon tcgPoly_ = new Teltano.GeoAPI.Polygon()
                        {
                            OuterRing = CNHExtension.ToTcgPoint(spatialPoint_list, 4326, EPSG_OUT)
                        };
                        tcgPoly_.Attributes = AddDefaultAtts(Name, null, null, null, aux);
                        Teltano.GeoAPI.Polygon pgs = tcgPoly_;
                        retorno_FT.AddFeature(pgs);
                    }
                }
            }

            // Returns true when either source produced a polygon.
            if (retorno_FT.Features.Count > 0)
            { check = true; }
            return (check, retorno_FT);
        }

        /// <summary>
        /// Outputs lines for either one guidance group or the field's Multi obstacles, chosen by
        /// whether the entry has an OBJ_ID.
        /// </summary>
        private (bool, Featureset) ExtraiGuidances(CN1_OBJ fieldContent)
        {
            Featureset retorno_FT = new Featureset(GeometryType.Line);
            retorno_FT.EPSG = this.EPSG_OUT;
            bool check_agrupados = false;
            ICNHV2Farm farm_pass = null;
            this.m_Card.FarmCollection.IsFarmInColl(ref fieldContent.FAZENDA_ID, ref farm_pass);
            if (farm_pass == null)
            { return (false, retorno_FT); }
            ICNHV2Field field_pass = null;
            farm_pass.FieldCollection.IsFieldInColl(ref fieldContent.TALHAO_ID, ref field_pass);
            if (field_pass == null)
            { return (false, retorno_FT); }

            if (fieldContent.OBJ_ID != null) //se tem ID é linha agrupado (adaptiva e temporária)
            {
                // The group is gathered by comparing each guidance line's SwathGroup with OBJ_ID
                // across the whole field.
                List<ICNHV2Guidance> grupo = new List<ICNHV2Guidance>();
                foreach (ICNHV2Guidance guidanceCN in field_pass.GuidanceCollection)
                {
                    if (guidanceCN.SwathGroup != fieldContent.OBJ_ID)
                    { continue; }
                    else
                    { grupo.Add(guidanceCN); }
                }
                for (int k = 0; k < grupo.Count; k++)
                {
                    //para resolver erro de atualização de 04/2023
                    //sempre tem ao menos 2 linhas duplicadas, mas ignoro a primeira
                    if (k == 0 && grupo.Count > 1 && grupo[0].SUID == grupo[1].SUID)
                    { continue; }
                    ICNHV2Guidance guidance = grupo[k];
                    string linha_name = guidance.Name.ToUTF8();
                    ICNHV2SpatialPointColl spatialPoint_list = guidance.SpatialPointCollection;

                    (bool, int) _crs;
                    // Checked on the first point of each line only. A rejection returns false
                    // together with the lines built so far.
                    _crs = IMPORT.CS_CHECK(spatialPoint_list.Entry(0).Latitude, spatialPoint_list.Entry(0).Longitude, EPSG_OUT);
                    bool crs = _crs.Item1;
                    EPSG_OUT = _crs.Item2;
                    if (!crs)
                    { return (false, retorno_FT); }

                    retorno_FT.EPSG = EPSG_OUT;

                    string aux = string.Empty;
                    // Swath type picks the AGKID code: LAB for AB lines, CAB for AB curves, and
                    // ADA with a group number for stack swather lines. Other types leave aux
                    // empty, and AddDefaultAtts still adds it because it is not null.
                    switch (guidance.SwathType)
                    {
                        case CNHV2SwathType.SwathTypeABLine:
                            {
                                aux = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, "00", "LAB", linha_name);
                                break;
                            }
                        case CNHV2SwathType.SwathTypeABCurve:
                            {
                                aux = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, "00", "CAB", linha_name);
                                break;
                            }
                        case CNHV2SwathType.SwathTypeAdaptativeStackSwather:
                            {
                                // The group number is the second item returned by
                                // ExtractAdaptiveGroupNumber, called with an empty field list and
                                // the guidance name as stored.
                                string groupNumerAd = AdaptiveCurveExtension.ExtractAdaptiveGroupNumber(new List<Field>(), CLIENTE, FAZENDA, TALHAO, guidance.Name).Item2;
                                aux = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, groupNumerAd, "ADA", linha_name);
                                break;
                            }
                    }
                    Teltano.GeoAPI.Line tcgLine_ = new Teltano.GeoAPI.Line()
                    {
                        Points = CNHExtension.ToTcgPoint(spatialPoint_list, 4326, EPSG_OUT)
                    };
                    tcgLine_.Attributes = AddDefaultAtts(linha_name, null, null, null, aux);
                    Teltano.GeoAPI.Line line_ = tcgLine_;
                    retorno_FT.AddFeature(line_);
                }
                // Set true once the group branch has run, even when no line was added.
                check_agrupados = true;
            }
            else
            {
                // Without an OBJ_ID the entry is the adaptive Multi entry, and each obstacle named
                // Multi is written as a line from its polygon points.
                ICNHV2ObstacleColl obstacleCollections = field_pass.GetAdditionalInterface(CNHV2DAdditionalInterface.Dadt3);
                if (obstacleCollections != null && obstacleCollections.Count > 0)
                {
                    foreach (ICNHV2Obstacle obstacle in obstacleCollections)
                    {
                        string Name = obstacle.Name.ToUTF8();
                        if (Name == "Multi")
                        {
                            ICNHV2SpatialPointColl spatialPoint_list = obstacle.SpatialPolygon.SpatialPointCollection;
                            (bool, int) _crs;
                            _crs = IMPORT.CS_CHECK(spatialPoint_list.Entry(0).Latitude, spatialPoint_list.Entry(0).Longitude, EPSG_OUT);
                            bool crs = _crs.Item1;
                            EPSG_OUT = _crs.Item2;
                            if (!crs)
                            { return (false, retorno_FT); }

                            retorno_FT.EPSG = EPSG_OUT;
                            string groupNumerAd = AdaptiveCurveExtension.ExtractAdaptiveGroupNumber(new List<Field>(), CLIENTE, FAZENDA, TALHAO, Name).Item2;
                            string aux = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, groupNumerAd, "ADA", Name);
                            Teltano.GeoAPI.Line tcgLine_ = new Teltano.GeoAPI.Line()
                            {
                                Points = CNHExtension.ToTcgPoint(spatialPoint_list, 4326, EPSG_OUT)
                            };
                            tcgLine_.Attributes = AddDefaultAtts(Name, null, null, null, aux);
                            Teltano.GeoAPI.Line line_ = tcgLine_;

                            retorno_FT.AddFeature(line_);
                        }
                    }
                    // True whenever the obstacle collection is not empty, even if no obstacle was
                    // named Multi.
                    check_agrupados = true;
                }
            }
            return (check_agrupados, retorno_FT);
        }

        /// <summary>
        /// Entry point for one listed item: checks the licence, copies the entry's names into the
        /// shared fields, then dispatches on TIPO. A null entry returns false with an empty point
        /// set.
        /// </summary>
        internal (bool, Featureset) ExtraiDados(CN1_OBJ fieldContent, string item)
        {
            // Unlicensed use throws LicenseProvider.exception before any work.
            if (!Licensing.authorized)
                throw LicenseProvider.exception;
            
            Featureset retorno_FT = new Featureset(GeometryType.Point);
            bool check = false;
            if (fieldContent == null)
                return (check, retorno_FT);
            // Must be set before dispatch, because the extractors and AddDefaultAtts read these
            // fields.
            CLIENTE = fieldContent.CLIENTE_NOME;
            FAZENDA = fieldContent.FAZENDA_NOME;
            TALHAO = fieldContent.TALHAO_NOME;
            // TIPO is compared with freshly translated labels. Boundaries, obstacles and the three
            // guidance labels go to their extractors; anything else is treated as a task
            // operation.
            if (fieldContent.TIPO == I18n.TXT("@BOUNDARIES"))
            {
                (bool, Featureset) item_return = ExtraiBoundaries(fieldContent);
                check = item_return.Item1;
                retorno_FT = item_return.Item2;
                GC.Collect();
                return (check, retorno_FT);
            }
            else if (fieldContent.TIPO == I18n.TXT("@OBSTACLES"))
            {
                (bool, Featureset) item_return = ExtraiObstacles(fieldContent);
                check = item_return.Item1;
                retorno_FT = item_return.Item2;
                GC.Collect();
                return (check, retorno_FT);
            }
            else if (fieldContent.TIPO == I18n.TXT("@ADAPTIVES") || fieldContent.TIPO == I18n.TXT("@ABCURVES") || fieldContent.TIPO == I18n.TXT("@ABLINES"))
            {
                (bool, Featureset) item_return = ExtraiGuidances(fieldContent);
                check = item_return.Item1;
                retorno_FT = item_return.Item2;
                GC.Collect();
                return (check, retorno_FT);
            }
            else
            {
                (bool, Featureset) item_return = ExtraiFieldOperation(fieldContent);
                check = item_return.Item1;
                retorno_FT = item_return.Item2;
                GC.Collect();
                return (check, retorno_FT);
            }
        }
        
        /// <summary>
        /// Starts with CLIENT, FARM and FIELD from the shared name fields, then adds AGKID, NAME,
        /// OPERATION, PRODUCT and DATE in that order for each argument that is not null. DATE is
        /// converted to local time.
        /// </summary>
        private List<Teltano.GeoAPI.Attribute> AddDefaultAtts(string NOME = null, string OPERACAO = null, string PRODUTO = null, DateTime? DATA = null, string AGKID = null)
        {
            List<Teltano.GeoAPI.Attribute> attributes = new List<Teltano.GeoAPI.Attribute>()
            {
                new Teltano.GeoAPI.Attribute("CLIENT", CLIENTE),
                new Teltano.GeoAPI.Attribute("FARM", FAZENDA),
                new Teltano.GeoAPI.Attribute("FIELD", TALHAO)
            };

            if (AGKID != null)
            {
                attributes.Add(new Teltano.GeoAPI.Attribute("AGKID", AGKID));
            }
            if (NOME != null)
            {
                attributes.Add(new Teltano.GeoAPI.Attribute("NAME", NOME));
            }
            if (OPERACAO != null)
            {
                attributes.Add(new Teltano.GeoAPI.Attribute("OPERATION", OPERACAO));
            }
            if (PRODUTO != null)
            {
                attributes.Add(new Teltano.GeoAPI.Attribute("PRODUCT", PRODUTO));
            }
            if (DATA != null)
            {
                attributes.Add(new Teltano.GeoAPI.Attribute("DATE", DATA.Value.ToLocalTime()));
            }

            return attributes;
        }
    }
}
