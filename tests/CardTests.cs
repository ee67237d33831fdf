/*
 * Drives the card import window end to end: each test lays out card folders under the window's
 * working folder, opens them under a brand key, and checks the client, farm, field and item tree
 * and the featuresets the OK button returns. Where files cannot give the reader its input, the
 * test builds the reader's model itself and sets it into private fields by reflection before the
 * window lists it. List, Import and Pick are the shared path, and results are checked as AGKID
 * strings (client|farm|field|00|code|name), geometry types, converted units and files in Data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using AGInterfaces;
using AgGateway.ADAPT.ApplicationDataModel.ADM;
using AgGateway.ADAPT.ApplicationDataModel.Common;
using AgGateway.ADAPT.ApplicationDataModel.Documents;
using AgGateway.ADAPT.ApplicationDataModel.Equipment;
using AgGateway.ADAPT.ApplicationDataModel.LoggedData;
using AgGateway.ADAPT.ApplicationDataModel.Logistics;
using AgGateway.ADAPT.ApplicationDataModel.Products;
using AgGateway.ADAPT.ApplicationDataModel.ReferenceLayers;
using AgGateway.ADAPT.ApplicationDataModel.Representations;
using AgGateway.ADAPT.ApplicationDataModel.Shapes;
using CNHVoyager2;
using Teltano.GeoAPI;
using Xunit;
using Tr = Trimble.Ag.FarmModel;
using DataModel = AgGateway.ADAPT.ApplicationDataModel.ADM.ApplicationDataModel;
using GeometryType = Teltano.GeoAPI.GeometryType;
using Point = AgGateway.ADAPT.ApplicationDataModel.Shapes.Point;
using Polygon = AgGateway.ADAPT.ApplicationDataModel.Shapes.Polygon;
using MultiPolygon = AgGateway.ADAPT.ApplicationDataModel.Shapes.MultiPolygon;
using ADAPT = AGInterfaces.Models.ADAPT;
using CNH = AGInterfaces.Models.CNH;
using TRIMBLE = AGInterfaces.Models.TRIMBLE;

namespace Tests
{
    // Machine cards read through ADAPT plugins, the CNH Voyager2 card and the Trimble AgData reader.
    // The ISOv4 stand-in reads a TASKDATA.XML; the other readers are stand-ins that read nothing, so
    // those tests begin behind them with the model the reader would give.
    [Collection("cwd")]
    public class CardTests
    {
        /// <summary>
        /// Reaches the private instance fields the tests read or replace: _impInstance,
        /// MeterValues, _Plugin, m_Card and msgbox_text.
        /// </summary>
        private const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// Folder the import writes shapefiles and CSVs into; the .Single() calls on its CSVs fail
        /// if more than one CSV is there.
        /// </summary>
        private static readonly string Data = Path.Combine(@"C:\Teltano\AgroCAD", "Data");

        // The ADAPT plugin folder the program checks, in the working folder (its fixed paths are file
        // names here).
        private static void PluginFolder()
        {
            // Gives C:\Teltano\AGENGINE\DLLs\Plugins; CreateDirectory does nothing when the folder
            // exists, so every test can call this.
            Directory.CreateDirectory(Path.Combine(@"C:\Teltano\AGENGINE", @"DLLs\Plugins"));
        }

        // Lists what a card reader gives, as PopulateContents does after it, and expands the fields.
        private static TreeView List(ImportWindow w, object reader, params object[] contents)
        {
            // Returns this same tree control, so the caller sees the nodes that the calls below
            // add.
            var tree = w.Get<TreeView>("tree");
            // PreencheNodes builds the nodes from the reader's contents; the CNH test passes two
            // collections here, the ADAPT test one.
            w.Call("PreencheNodes", contents);
            // The reader goes into the form's private _impInstance so that the later steps,
            // including the OK click in Import, work on this reader rather than on the one Open
            // made.
            typeof(IMPORT).GetField("_impInstance", Any).SetValue(w.Form, reader);
            w.Call("AddTempNode");
            // Expands every level so the field nodes and their items show as a user would see them
            // before ticking them.
            tree.ExpandAll();
            return tree;
        }

        /// <summary>
        /// Ticks every item, asks for attributes and shapefiles, presses OK and returns the
        /// featuresets in the order the import made them.
        /// </summary>
        private static Featureset[] Import(ImportWindow w, TreeView tree)
        {
            // Authorize is called before OK so the import is not stopped by licensing.
            ImportWindow.Authorize();
            // Walks three levels down (client, then farm, then field) and ticks every item under
            // each field, so every boundary, line, flag and operation is imported.
            foreach (TreeNode field in tree.Nodes.Cast<TreeNode>().SelectMany(c => c.Nodes.Cast<TreeNode>()).SelectMany(f => f.Nodes.Cast<TreeNode>()))
                foreach (TreeNode item in field.Nodes)
                    item.Checked = true;
            // Attributes are turned on because the tests read AGKID, rates, widths and products
            // from each feature.
            w.Get<CheckBox>("ckbAtts").Checked = true;
            // Shapefile output is turned on so the tests can look for .shp files in Data.
            w.Get<CheckBox>("ckbGenerateSHP").Checked = true;
            w.Click("btnOK");
            return w.Form._importRet.Featuresets.ToArray();
        }

        private static string[] Texts(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        }

        /// <summary>
        /// Gives null when the feature has no attribute of that name, so a missing AGKID fails the
        /// equality checks rather than throwing here.
        /// </summary>
        private static string Att(Feature f, string name)
        {
            return f.GetAttribute(name)?.Value.ToString();
        }

        private static double Num(Feature f, string name)
        {
            // The invariant culture parses a string value with '.' as the decimal mark whatever
            // the machine's locale.
            return Convert.ToDouble(f.GetAttribute(name).Value, CultureInfo.InvariantCulture);
        }

        private static string Pnt(double lat, double lon, int type = 2)
        {
            // Writes one ISO 11783 PNT element with C as latitude and D as longitude; Invariant
            // keeps '.' decimals, so -23.5 stays "-23.5" on any locale.
            return FormattableString.Invariant($"<PNT A='{type}' C='{lat}' D='{lon}'/>");
        }

        // The folder the folder picker hands back.
        private static TreeView Pick(ImportWindow w, string folder)
        {
            // Runs the same two steps the window runs after its folder picker returns, drive
            // mapping first and then listing.
            w.Call("MapDriveIfNeeded", folder);
            w.Call("PopulateContents", folder);
            return w.Get<TreeView>("tree");
        }

        [Fact]
        public void TaskData_IsRepairedListedAndImported_ByEachBrandThatReadsIt()
        {
            // Each brand re-reads the same TASKDATA.XML, so the repair made on the first pass must
            // leave a file the other three brands list identically.
            using (var w = new ImportWindow())
            {
                PluginFolder();
                string folder = Path.Combine(w.Dir, "card", "TASKDATA");
                Directory.CreateDirectory(folder);
                // A closed 0.01 degree square (five points, last equal to first) serves as both
                // fields' outer boundary.
                string square = Pnt(-23.50, -51.20) + Pnt(-23.50, -51.19) + Pnt(-23.49, -51.19) + Pnt(-23.49, -51.20) + Pnt(-23.50, -51.20);
                // A small closed ring inside the square; as the second ring of the first field's
                // boundary it is expected back as an inner boundary (BIN).
                string hole = Pnt(-23.497, -51.197) + Pnt(-23.497, -51.195) + Pnt(-23.495, -51.195) + Pnt(-23.497, -51.197);
                // The first field's name holds a stray '<', as a display that corrupts the file writes it;
                // its first AB line lies at zero, as a display writes a line never set.
                File.WriteAllLines(Path.Combine(folder, "TASKDATA.XML"), new[]
                {
                    "<?xml version='1.0' encoding='UTF-8'?>",
                    "<ISO11783_TaskData VersionMajor='4' VersionMinor='3' DataTransferOrigin='1'>",
                    "<CTR A='CTR1' B='Cliente A'/>",
                    "<CTR A='CTR2' B='Cliente B'/>",
                    "<FRM A='FRM1' B='Fazenda Boa' I='CTR1'/>",
                    "<PFD A='PFD1' C='Talhao <1' D='1000' E='CTR1' F='FRM1'>",
                    "<PLN A='1' B='Borda'><LSG A='1'>" + square + "</LSG><LSG A='2'>" + hole + "</LSG></PLN>",
                    "<GGP A='GGP1'><GPN A='GPN0' B='AB 1' C='1'><LSG A='5'>" + Pnt(0, 0, 6) + Pnt(0, 0, 7) + "</LSG></GPN>",
                    "<GPN A='GPN1' B='AB 1' C='1'><LSG A='5'>" + Pnt(-23.499, -51.199, 6) + Pnt(-23.491, -51.199, 7) + "</LSG></GPN></GGP>",
                    "</PFD>",
                    "<PFD A='PFD2' C='Talhao 2' D='1000' E='CTR2'><PLN A='1'><LSG A='1'>" + square + "</LSG></PLN></PFD>",
                    "</ISO11783_TaskData>"
                });

                // Repeats listing and import under four brand keys, each reading the TASKDATA
                // folder.
                foreach (string brand in new[] { "VALTRA", "ISOXML", "AGCO", "CNH" })
                {
                    var tree = w.Open(brand, folder);
                    // The corrupt '<' must not stop the listing; both clients come back by their B
                    // names.
                    Assert.Equal(new[] { "Cliente A", "Cliente B" }, Texts(tree.Nodes));
                    // Cliente B's field has no F attribute, so its farm is listed as "NoName".
                    Assert.Equal(new[] { "Fazenda Boa", "NoName" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Nodes[0].Text));
                    var field = tree.Nodes[0].Nodes[0].Nodes[0];
                    // The stray '<' is removed from the field name, "Talhao <1" becoming "Talhao
                    // 1".
                    Assert.Equal("Talhao 1", field.Text);
                    // Only one AB line is listed although two GPN are named "AB 1"; the one at 0,0
                    // is dropped.
                    Assert.Equal(new[] { "@Adapt_obj_Boundary", "(@Adapt_obj_AbLine) AB 1" }, Texts(field.Nodes));

                    var sets = Import(w, tree);
                    // Field 1's outer and inner rings share the first polygon set, its AB line is
                    // the line set, and field 2's boundary is a third polygon set.
                    Assert.Equal(new[] { GeometryType.Polygon, GeometryType.Line, GeometryType.Polygon }, sets.Select(s => s.GeometryType).ToArray());
                    // The named ring takes the PLN's B name "Borda"; the hole is tagged BIN with a
                    // generic name and the "NP" suffix.
                    Assert.Equal(new[] { "Cliente A|Fazenda Boa|Talhao 1|00|BEX|Borda", "Cliente A|Fazenda Boa|Talhao 1|00|BIN|@Adapt_obj_BoundaryInt|NP" }, sets[0].Features.Select(f => Att(f, "AGKID")));
                    Assert.Equal("Cliente A|Fazenda Boa|Talhao 1|00|LAB|AB 1", Att(sets[1].Features[0], "AGKID"));
                    // Y is latitude; -23.491 is the second point of GPN1, proving the kept line is
                    // the valid one and not the zero line.
                    Assert.Equal(-23.491, ((Teltano.GeoAPI.Line)sets[1].Features[0]).Points[1].Y, 6);
                    // Field 2's PLN has no B name, so the generic exterior name stands in AGKID,
                    // under the "NoName" farm.
                    Assert.Equal("Cliente B|NoName|Talhao 2|00|BEX|@Adapt_obj_BoundaryExt", Att(sets[2].Features[0], "AGKID"));
                    // Shapefile names join the layer name and the bracketed client, farm and
                    // field.
                    Assert.True(File.Exists(Path.Combine(Data, "@Adapt_obj_Boundary_[Cliente A]-[Fazenda Boa]-[Talhao 1].shp")));
                }
                // After the loop the card itself holds the repaired name, and the unrepaired
                // original is kept beside it as "TASKDATA - Copy.xml".
                Assert.Contains("C='Talhao 1'", File.ReadAllText(Path.Combine(folder, "TASKDATA.XML")));
                Assert.Contains("C='Talhao <1'", File.ReadAllText(Path.Combine(folder, "TASKDATA - Copy.xml")));

                // A second card with three stray '<' is repaired as the first one was.
                string file = Path.Combine(folder, "TASKDATA.XML");
                // Puts a stray '<' into both client names and the farm name of the already
                // repaired file, so three bad values must be repaired at once.
                File.WriteAllText(file, File.ReadAllText(file).Replace("'Cliente A'", "'Cliente <A'").Replace("'Cliente B'", "'Cliente <B'").Replace("'Fazenda Boa'", "'Fazenda <Boa'"));
                Assert.Equal(new[] { "Cliente A", "Cliente B" }, Texts(w.Open("ISOXML", folder).Nodes));
            }
        }

        [Fact]
        public void JohnDeerePrecisionPlantingAndFieldView_FoldersProfilesAndPlugins()
        {
            // All folders sit under one card folder, and each step below adds to the same
            // w.Messages, so the counts are running totals.
            using (var w = new ImportWindow())
            {
                PluginFolder();
                string card = Path.Combine(w.Dir, "card");
                // Folder names decide the reader; "Outra" matches no known layout and is used for
                // the invalid case.
                foreach (string dir in new[] { "GS3_2630/Perfil A", "GS3_2630/Perfil B", "JD-Data/Doc", "RCD", "GS2_1800/Perfil", "Command_Center/Perfil", "Outra", "PP", "FV" })
                    Directory.CreateDirectory(Path.Combine(card, dir));
                // The empty .2020 and .shp files make PP match both a Precision Planting card and
                // a shapefile folder; the check below expects the first to win.
                File.WriteAllText(Path.Combine(card, "PP", "plantio.2020"), "");
                File.WriteAllText(Path.Combine(card, "PP", "limite.shp"), "");
                File.WriteAllText(Path.Combine(card, "FV", "plantio.dat"), "");

                // With a profile asked for, the card's profiles are offered and nothing is read until
                // one is chosen; the John Deere plugin stand-ins then refuse every card.
                w.Get<CheckBox>("ckbPerfil").Checked = true;
                // Opening with a profile asked for only fills cbPerfil from the card's subfolders.
                w.Open("JOHN_DEERE", Path.Combine(card, "GS3_2630"));
                var perfil = w.Get<ComboBox>("cbPerfil");
                Assert.Equal(new[] { "Perfil A", "Perfil B" }, perfil.Items.Cast<string>());
                Assert.Empty(w.Messages);
                // Choosing "Perfil B" starts the read, and the plugin's refusal shows as one
                // @Adapt_ERRO_STREAM box.
                perfil.SelectedIndex = 1;
                Assert.Equal(new[] { "@Adapt_ERRO_STREAM" }, w.Messages);

                w.Get<CheckBox>("ckbPerfil").Checked = false;
                // Without profiles each of these four folders is read at once; together they bring
                // the total from 1 to 5 messages.
                foreach (string dir in new[] { "JD-Data", "RCD", "GS2_1800", "Command_Center" })
                    Pick(w, Path.Combine(card, dir));
                Assert.Equal(5, w.Messages.Count);
                Pick(w, Path.Combine(card, "Outra"));
                // A folder no reader accepts is reported in the status bar, not in a box.
                Assert.Equal("@InvalidFolder", w.Get<ToolStripStatusLabel>("lbStatus").Text);

                // A .2020 folder is a Precision Planting card, not also a shapefile folder; a .dat
                // folder is a FieldView card, read again when the brand is switched to FieldView.
                Assert.Empty(w.Open("PRECISION_PLANTING", Path.Combine(card, "PP")).Nodes);
                // Picking FV and then switching the brand to FIELDVIEW reads the same folder
                // again; PP and these two steps add three boxes, giving 8.
                Pick(w, Path.Combine(card, "FV"));
                w.Open("FIELDVIEW");
                Assert.Equal(8, w.Messages.Count(m => m == "@Adapt_ERRO_STREAM"));
            }
        }

        // A card plugin holding the test's model; like the John Deere plugins, it fails on a
        // corrupted .fdl of the card.
        private class CardPlugin : IPlugin
        {
            private readonly DataModel _model;
            internal CardPlugin(DataModel model) { _model = model; }
            public void Initialize(string args = null) { }
            /// <summary>
            /// Accepts any folder that exists, so the test's card folders always pass the support
            /// check.
            /// </summary>
            public bool IsDataCardSupported(string path, object props = null) { return Directory.Exists(path); }

            public IList<DataModel> Import(string path, object props = null)
            {
                // XDocument.Load throws an XmlException on a malformed .fdl, and then no model is
                // returned; a well-formed one is loaded and discarded.
                foreach (string fdl in Directory.GetFiles(path, "*.fdl", SearchOption.AllDirectories))
                    XDocument.Load(fdl);
                return new List<DataModel> { _model };
            }
        }

        /// <summary>
        /// SpatialRecord keeps its readings in a private dictionary; writing it directly sets the
        /// value the import reads for that WorkingData, replacing any earlier one.
        /// </summary>
        private static void Meter(SpatialRecord r, WorkingData w, RepresentationValue v)
        {
            ((Dictionary<WorkingData, RepresentationValue>)typeof(SpatialRecord).GetField("MeterValues", Any).GetValue(r))[w] = v;
        }

        // One field planted in one log holding two operations of the same seed, logged in lb/ac, with
        // a 30 ft planter; the second point of the first operation was logged off work and the
        // third one's rate has no unit. Rocks are flagged as points, weeds as an area.
        private static DataModel PlantingCard()
        {
            // Growers, farms and fields are linked by their Id.ReferenceId values, so each object
            // is built before the ones that point to it.
            var m = new DataModel();
            var c = m.Catalog;
            var grower = new Grower { Name = "Cliente" };
            var farm = new Farm { Description = "Fazenda", GrowerId = grower.Id.ReferenceId };
            var field = new Field { Description = "Talhao", FarmId = farm.Id.ReferenceId, GrowerId = grower.Id.ReferenceId };
            var crop = new Crop { Name = "Soja" };
            var seed = new CropVarietyProduct { Description = "Soja X", ProductType = ProductTypeEnum.Variety, CropId = crop.Id.ReferenceId };
            var tractor = new DeviceElement { Description = "Trator 8R", DeviceElementType = DeviceElementTypeEnum.Machine };
            var planter = new DeviceElement { Description = "Plantadeira", DeviceElementType = DeviceElementTypeEnum.Implement };
            var tractorConfig = new DeviceElementConfiguration { DeviceElementId = tractor.Id.ReferenceId };
            // 30 ft is expected back as a width of 9.144, as 30 × 0.3048 m.
            var width = new NumericRepresentationValue { Representation = new NumericRepresentation { Code = "vrImplementWidth" }, Value = new NumericValue { UnitOfMeasure = new UnitOfMeasure { Code = "ft" }, Value = 30 } };
            var planterConfig = new ImplementConfiguration { DeviceElementId = planter.Id.ReferenceId, Width = width, PhysicalWidth = width };
            // Two connectors join the tractor's and the planter's configurations; the equipment
            // configuration below links the two.
            var connectors = new[] { new Connector { DeviceElementConfigurationId = tractorConfig.Id.ReferenceId }, new Connector { DeviceElementConfigurationId = planterConfig.Id.ReferenceId } };
            c.Growers.Add(grower); c.Farms.Add(farm); c.Fields.Add(field); c.Crops.Add(crop); c.Products.Add(seed);
            c.DeviceElements.AddRange(new[] { tractor, planter });
            c.DeviceElementConfigurations.AddRange(new[] { tractorConfig, planterConfig });
            c.Connectors.AddRange(connectors);

            var rate = new WorkingData { Representation = new NumericRepresentation { Code = "vrSeedRateMassActual" } };
            var status = new EnumeratedWorkingData { Representation = new EnumeratedRepresentation { Code = "dtRecordingStatus", Description = "In Work" } };
            // The planter's use gives both the rate and the work status, so each record is read
            // for both.
            var use = new DeviceElementUse { DeviceConfigurationId = planterConfig.Id.ReferenceId, GetWorkingDatas = () => new WorkingData[] { rate, status } };
            var date = new DateTime(2024, 10, 5, 13, 0, 0, DateTimeKind.Utc);
            // Builds an operation of count records numbered from first; the number sets X (0.0001
            // degree steps), Z (500 + i) and the timestamp (date + i seconds).
            Func<int, int, OperationData> op = (first, count) =>
            {
                var records = Enumerable.Range(first, count).Select(i =>
                {
                    var r = new SpatialRecord { Geometry = new Point { X = -51.2 + i * 0.0001, Y = -23.5, Z = 500 + i }, Timestamp = date.AddSeconds(i) };
                    // Every rate is 100 lb1ac-1 except record 2, which has no unit.
                    Meter(r, rate, new NumericRepresentationValue { Value = new NumericValue { UnitOfMeasure = i == 2 ? null : new UnitOfMeasure { Code = "lb1ac-1" }, Value = 100 } });
                    // Only record 1 is off work (code 5004, "Off"); all others are on (5003,
                    // "On").
                    bool on = i != 1;
                    Meter(r, status, new EnumeratedValue { Value = new EnumerationMember { Code = on ? 5003 : 5004, Value = on ? "On" : "Off" } });
                    return r;
                }).ToList();
                // SpatialRecordCount matches the list's length, and the closures hand back the
                // same list and use on every call.
                return new OperationData { OperationType = OperationTypeEnum.SowingAndPlanting, ProductIds = { seed.Id.ReferenceId }, SpatialRecordCount = count, GetSpatialRecords = () => records, GetDeviceElementUses = d => new[] { use } };
            };
            var order = new WorkOrder { Description = "Plantio" };
            var item = new WorkItem { WorkOrderIds = { order.Id.ReferenceId } };
            var log = new LoggedData
            {
                Description = "Plantio", GrowerId = grower.Id.ReferenceId, FarmId = farm.Id.ReferenceId, FieldId = field.Id.ReferenceId,
                TimeScopes = { new TimeScope { TimeStamp1 = date }, new TimeScope { TimeStamp1 = date } }, WorkItemIds = { item.Id.ReferenceId },
                EquipmentConfigurationGroup = new EquipmentConfigurationGroup { EquipmentConfigurations = { new EquipmentConfiguration { Connector1Id = connectors[0].Id.ReferenceId, Connector2Id = connectors[1].Id.ReferenceId } } },
                OperationData = new[] { op(0, 4), op(10, 2) }
            };
            m.Documents.LoggedData = new[] { log };
            m.Documents.WorkItems = new[] { item };
            m.Documents.WorkOrders = new[] { order };
            // The flag's name goes in the third context item; the first two are left empty.
            Func<string, Shape, ShapeReferenceLayer> flag = (name, shape) => new ShapeReferenceLayer
            {
                FieldIds = { field.Id.ReferenceId }, ContextItems = { new ContextItem(), new ContextItem(), new ContextItem { Value = name } },
                TimeScopes = { new TimeScope { TimeStamp1 = date } }, ShapeLookups = new[] { new ShapeLookup { Shape = shape } }
            };
            // A closed triangle of four points, the last repeating the first.
            var weeds = new Polygon { ExteriorRing = new LinearRing { Points = { new Point { X = -51.2, Y = -23.5 }, new Point { X = -51.199, Y = -23.5 }, new Point { X = -51.199, Y = -23.499 }, new Point { X = -51.2, Y = -23.5 } } } };
            m.ReferenceLayers = new ReferenceLayer[]
            {
                flag("Rocks", new MultiPoint { Points = { new Point { X = -51.2, Y = -23.5 }, new Point { X = -51.201, Y = -23.501 } } }),
                flag("Weeds", new MultiPolygon { Polygons = { weeds } })
            };
            return m;
        }

        // Answers Yes to the boxes that ask to repair a card, No to the others, keeping their texts.
        private static Timer Answer(List<string> messages)
        {
            // A Windows Forms timer ticks on the UI thread while a modal message box runs its
            // loop, so it can find and close that box.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                {
                    // A form is taken as a message box when it has a private msgbox_text field;
                    // other forms give null and are skipped.
                    var text = (string)f.GetType().GetField("msgbox_text", Any)?.GetValue(f);
                    if (text != null)
                    {
                        messages.Add(text);
                        // Only the corrupt-card question is answered Yes, which lets the window
                        // drop the bad folder; every other box gets No.
                        f.DialogResult = text == "@Adapt_ERRO_CORRUPT" ? DialogResult.Yes : DialogResult.No;
                        f.Close();
                        // Stops after one box per tick; any further box is handled on a later
                        // tick.
                        return;
                    }
                }
            };
            timer.Start();
            return timer;
        }

        [Fact]
        public void LoggedOperations_AreExtractedBehindTheJohnDeereAndIsoPlugins()
        {
            // The same planting model is read behind both brands; only the JOHN_DEERE card gets a
            // malformed .fdl.
            foreach (var (brand, folder) in new[] { ("JOHN_DEERE", "GS3_2630"), ("ISOXML", "TASKDATA") })
            {
                using (var w = new ImportWindow())
                {
                    // Disposed so that the Answer timer below handles the boxes and records their
                    // texts in messages.
                    w.Boxes.Dispose();
                    var messages = new List<string>();
                    using (Answer(messages))
                    {
                        PluginFolder();
                        string dir = Path.Combine(w.Dir, "card", folder);
                        string task = Path.Combine(dir, "Perfil", "Documentation", "Task");
                        Directory.CreateDirectory(task + "1");
                        Directory.CreateDirectory(task + "2");
                        // Task2's .fdl is well formed and must survive; the one written to Task1
                        // for JOHN_DEERE leaves its Task element unclosed.
                        File.WriteAllText(Path.Combine(task + "2", "b.fdl"), "<Doc><Task Name=\"Plantio\"/></Doc>");
                        if (brand == "JOHN_DEERE")
                            File.WriteAllText(Path.Combine(task + "1", "a.fdl"), "<Doc><Task Name=\"Plantio\"></Doc>");
                        else
                            File.WriteAllText(Path.Combine(dir, "TASKDATA.XML"), "<ISO11783_TaskData/>");

                        w.Open(brand);
                        // A reader built here, not the window's own, so its plugin can be swapped
                        // before it reads the card.
                        var cards = new ADAPT(dir, 4326);
                        Assert.True(brand == "ISOXML" ? cards.IsISOFolder(dir) : cards.IsJDFolder(dir));
                        // The private plugin is replaced with CardPlugin, so ImportStream returns
                        // PlantingCard's model after the .fdl check.
                        typeof(ADAPT).GetField("_Plugin", Any).SetValue(cards, new CardPlugin(PlantingCard()));
                        cards.ImportStream(0);
                        var tree = List(w, cards, cards._CardContents);

                        // A corrupted .fdl of a John Deere card is found and its folder dropped.
                        Assert.Equal(brand == "JOHN_DEERE", !Directory.Exists(task + "1"));
                        Assert.True(File.Exists(Path.Combine(task + "2", "b.fdl")));
                        Assert.Equal(brand == "JOHN_DEERE" ? 1 : 0, messages.Count(m => m == "@Adapt_ERRO_CORRUPT"));

                        var field = tree.Nodes[0].Nodes[0].Nodes[0];
                        Assert.Equal("Talhao", field.Text);
                        // The label shows 13:00 UTC in the machine's local time, formatted as the
                        // program formats dates, so the check holds in any time zone.
                        string date = new DateTime(2024, 10, 5, 13, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString(Program._dateFormatInfo);
                        // Flags are listed by their names and before the planting, whose label
                        // joins the log description, the crop name and the date.
                        Assert.Equal(new[] { "(@Adapt_obj_Flags) @Adapt_obj_Rocks", "(@Adapt_obj_Flags) @Adapt_obj_Weeds", "(@Adapt_obj_Planting) Plantio - Soja (" + date + ")" }, Texts(field.Nodes));
                        var sets = Import(w, tree);

                        // Rocks as points, weeds as a polygon, then the operation's records as
                        // points.
                        Assert.Equal(new[] { GeometryType.Point, GeometryType.Polygon, GeometryType.Point }, sets.Select(s => s.GeometryType).ToArray());
                        // The MultiPoint with two points gives two features, each with the flag
                        // name "Rocks".
                        Assert.Equal(new[] { "Cliente|Fazenda|Talhao|00|FLG|Rocks", "Cliente|Fazenda|Talhao|00|FLG|Rocks" }, sets[0].Features.Select(f => Att(f, "AGKID")));
                        // The weeds area is exported as an inner boundary (BIN) under the field.
                        Assert.Equal("Cliente|Fazenda|Talhao|00|BIN|@Adapt_obj_Weeds", Att(sets[1].Features[0], "AGKID"));
                        // Both operations of the log, without the point logged off work and the one
                        // whose rate has no unit; seed rates in kg/ha.
                        var points = sets[2].Features;
                        // Of 500 to 503, record 501 (off work) and record 502 (no rate unit) are
                        // dropped; 510 and 511 of the second operation stay.
                        Assert.Equal(new[] { 500.0, 503, 510, 511 }, points.Select(p => ((Teltano.GeoAPI.Point)p).point.Z.Value));
                        // 100 lb/ac is 100 × 0.45359237 kg over 0.40468564 ha, or about 112.085
                        // kg/ha.
                        Assert.All(points, p => Assert.Contains(p.Attributes, a => a.Name.StartsWith("vr") && a.Value is double d && Math.Abs(d - 112.085) < 0.001));
                        Assert.All(points, p => Assert.Equal(9.144, Num(p, "vrWidth"), 6));
                        Assert.All(points, p => Assert.Equal("Soja", Att(p, "PRODUCT")));
                        // The CSV written beside the shapefile lists the rate's unit as kg/ha.
                        Assert.Contains(";kg/ha", File.ReadAllText(Directory.GetFiles(Data, "*.csv").Single()));
                    }
                }
            }
        }

        [Fact]
        public void CnhCard_IsListedAndImported()
        {
            using (var w = new ImportWindow())
            {
                // An empty .cn1 folder cannot be read, and opening it raises @CONVERTER_MSG_CVT2.
                string folder = Path.Combine(w.Dir, "card.cn1");
                Directory.CreateDirectory(folder);
                w.Open("CNH", folder);
                Assert.Equal(new[] { "@CONVERTER_MSG_CVT2" }, w.Messages);

                // The card as the Voyager2 library would open it.
                var cnh = new CNH(folder, 4326);
                // The card object must exist before the private m_Card can be read and filled
                // below.
                Assert.True(cnh.InstanciaCartao());
                var card = (CNHV2Card)typeof(CNH).GetField("m_Card", Any).GetValue(cnh);
                // Reads the array as latitude, longitude pairs, so four numbers give two points.
                Func<double[], CNHV2SpatialPointColl> ring = c =>
                {
                    var pts = new CNHV2SpatialPointColl();
                    for (int i = 0; i < c.Length; i += 2)
                        pts.Add(new CNHV2SpatialPoint { Latitude = c[i], Longitude = c[i + 1] });
                    return pts;
                };
                Func<string, CNHV2PolygonType, double[], CNHV2BoundaryPolygon> polygon = (name, type, c) => new CNHV2BoundaryPolygon { Name = name, SpatialPolygon = new CNHV2SpatialPolygon { Type = type, SpatialPointCollection = ring(c) } };
                var farm = new CNHV2Farm { SUID = "F1", Name = "Fazenda", GrowerSUID = "G1", GrowerName = "Cliente" };
                var field = new CNHV2Field
                {
                    SUID = "T1", Name = "Talhao", Farm = farm,
                    Boundary = new CNHV2Boundary { BoundaryPolygonCollection = new CNHV2BoundaryPolygonColl
                    {
                        polygon("Borda", CNHV2PolygonType.PolgyonTypeBoundary, new[] { -23.5, -51.2, -23.5, -51.19, -23.49, -51.19, -23.5, -51.2 }),
                        polygon("Lago", CNHV2PolygonType.PolgyonTypeObstacle, new[] { -23.497, -51.197, -23.497, -51.195, -23.495, -51.195, -23.497, -51.197 })
                    } },
                    GuidanceCollection = new CNHV2GuidanceColl { new CNHV2Guidance { SUID = "L1", Name = "AB 1", SwathGroup = "S1", SwathType = CNHV2SwathType.SwathTypeABLine, SpatialPointCollection = ring(new[] { -23.499, -51.199, -23.491, -51.199 }) } }
                };
                // Farm and field point to each other, and the card holds the farm, so
                // AnalisaCartao can walk from card to farm to field.
                farm.FieldCollection = new CNHV2FieldColl { field };
                card.FarmCollection = new CNHV2FarmColl { farm };
                var samples = new CNHV2DatasetSampleColl();
                // Three harvest samples at 0.0001 degree steps, each with CleanGrnFlw 0.0005.
                for (int i = 0; i < 3; i++)
                {
                    samples.Add(new CNHV2DatasetSample
                    {
                        ID = i, Latitude = -23.5, Longitude = -51.2 + i * 0.0001, Elevation = 500, Distance = 2, GPSFixStatus = "CNHV2GPSFixStatusRTK", Timestamp = new DateTime(2024, 3, 1, 12, 0, i),
                        WorkStatus = CNHV2WorkStatusType.WSHarvesting, AttributeCollection = new CNHV2AttributeColl { new CNHV2Attribute { Type = CNHV2AttributeType.CleanGrnFlw, Value = 0.0005 } }
                    });
                }
                var task = new CNHV2Task
                {
                    SUID = "K1", Name = "Colheita", OperationName = "Soja", OperationType = CNHV2OperationType.OperationTypeHarvest, HasSpatialData = true, Field = field,
                    DatasetCollection = new CNHV2DatasetColl { new CNHV2Dataset { DatasetSampleCollection = samples } }
                };
                card.TaskCollection = new CNHV2TaskColl { task };
                // Analyses the filled card to build LCFTG and LCFTT, which List turns into nodes.
                cnh.AnalisaCartao();
                var tree = List(w, cnh, cnh.LCFTG, cnh.LCFTT);

                // Boundary, obstacle and AB line are listed first, then the task as its operation
                // name with the task name in brackets.
                Assert.Equal(new[] { "(@BOUNDARIES)", "(@OBSTACLES)", "(@ABLINES) AB 1", "(@Adapt_obj_Harvesting) Soja [Colheita]" }, Texts(tree.Nodes[0].Nodes[0].Nodes[0].Nodes));
                var sets = Import(w, tree);
                Assert.Equal(new[] { GeometryType.Polygon, GeometryType.Polygon, GeometryType.Line, GeometryType.Point }, sets.Select(s => s.GeometryType).ToArray());
                // The obstacle "Lago" is tagged BIN with the suffix "P", unlike the ISOXML hole's
                // "NP".
                Assert.Equal(new[] { "Cliente|Fazenda|Talhao|00|BEX|Borda", "Cliente|Fazenda|Talhao|00|BIN|Lago|P", "Cliente|Fazenda|Talhao|00|LAB|AB 1" }, sets.Take(3).Select(s => Att(s.Features[0], "AGKID")));
                Assert.Equal(3, sets[3].Features.Count);
                // 0.0005 is expected back as 5.0, a factor of 10,000.
                Assert.Equal(5.0, Num(sets[3].Features[0], "CleanGrnFlw"), 6);
                Assert.Equal("WSHarvesting", Att(sets[3].Features[0], "WorkStatus"));
                // One shapefile per featureset, four in all.
                Assert.Equal(4, Directory.GetFiles(Data, "*.shp").Length);
            }
        }

        [Fact]
        public void TrimbleAgData_IsListedAndImported()
        {
            using (var w = new ImportWindow())
            {
                string folder = Path.Combine(w.Dir, "AgData");
                Directory.CreateDirectory(folder);
                // An empty AgData folder lists nothing, but the window still keeps its TRIMBLE
                // reader, which the test then fills.
                Assert.Empty(w.Open("TRIMBLE", folder).Nodes);

                // A display's field without client or farm, as the AgData reader would give it.
                var trimble = (TRIMBLE)typeof(IMPORT).GetField("_impInstance", Any).GetValue(w.Form);
                Func<double[], Tr.Spatial.Line> line = c =>
                {
                    var l = new Tr.Spatial.Line();
                    for (int i = 0; i < c.Length; i += 2)
                        l.Add(new Tr.Spatial.Point { Latitude = c[i], Longitude = c[i + 1] });
                    return l;
                };
                var square = new Tr.Spatial.Polygon { line(new[] { -23.5, -51.2, -23.5, -51.19, -23.49, -51.19, -23.5, -51.2 }) };
                var date = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc);
                // The field has no client or farm; CreateMissingCFFInLoggedData supplies them, and
                // the top node is expected as @NotDefinedName.
                var field = new Tr.Field("t1") { Name = "Talhao", Boundary = new Tr.Spatial.MultiPolygon { square }, BoundaryUpdatedUTC = date };
                var ab = line(new[] { -23.499, -51.199, -23.491, -51.199 });
                field.GuidanceGroups.Add(new Tr.Guidance.GuidanceGroup { Patterns = { new Tr.Guidance.ABLine { Name = "AB 1", A = ab[0], B = ab[1] } } });
                // A point landmark of type DoNotApply, expected back as a flag (FLG).
                field.Landmarks.Add(new Tr.Landmark { Name = "Pedra", Type = Tr.LandmarkType.DoNotApply, Geometry = ab[0] });
                // A polygon landmark of type 48, expected back as an obstacle (BIN).
                field.Landmarks.Add(new Tr.Landmark { Name = "Lago", Type = (Tr.LandmarkType)48, Geometry = new Tr.Spatial.Polygon { line(new[] { -23.497, -51.197, -23.497, -51.195, -23.495, -51.195, -23.497, -51.197 }) } });
                var sample = new Tr.Sample { CreatedUTC = date, Geometry = square };
                // One applied rate of 100 PoundsPerAcre for the sample, whose geometry is the
                // field square.
                sample.SampleValues.Add(new Tr.SampleValue { SensorUseValue = new Tr.SensorUseValue { Value = 100, SensorUse = new Tr.SensorUse { Sensor = new Tr.Sensor { Key = "applied_rate", Units = "PoundsPerAcre" } } } });
                var session = new Tr.Session { Products = { new Tr.ProductUse { Product = new Tr.Product { Name = "Ureia" } } } };
                session.DataSets.Add(new Tr.DataSet { Samples = { sample } });
                trimble.summaryR.Fields.Add(field);
                trimble.summaryR.Tasks.Add(new Tr.Task { Name = "Adubacao", Type = Tr.TaskType.Spreading, Field = field, Sessions = { session } });
                trimble.CreateMissingCFFInLoggedData();
                w.Call("PopulateTrimble", trimble.summaryR);
                var tree = w.Get<TreeView>("tree");

                Assert.Equal("@NotDefinedName", tree.Nodes[0].Text);
                // Keeps only each label's first word, with the brackets and the names after it
                // dropped.
                Assert.Equal(new[] { "@Trimble_obj_Boundary", "@Trimble_obj_ABLine", "@OBSTACLES", "@FLAGS", "@Trimble_obj_Spreading" }, Texts(tree.Nodes[0].Nodes[0].Nodes[0].Nodes).Select(t => t.Trim('(').Split(')', ' ')[0]));
                var sets = Import(w, tree);
                // The boundary and the spreading sample keep their MultiPolygon form; the landmark
                // polygon is a Polygon.
                Assert.Equal(new[] { GeometryType.MultiPolygon, GeometryType.Line, GeometryType.Polygon, GeometryType.Point, GeometryType.MultiPolygon }, sets.Select(s => s.GeometryType).ToArray());
                // The fifth part of AGKID is the layer code, checked for the first four sets.
                Assert.Equal(new[] { "BEX", "LAB", "BIN", "FLG" }, sets.Take(4).Select(s => Att(s.Features[0], "AGKID").Split('|')[4]));
                // 100 lb/ac becomes 112.085 kg/ha, as in the planting test.
                Assert.Equal(112.085, Num(sets[4].Features[0], "@Adapt_ATT_TAXA_APLI"), 3);
                Assert.Contains("@Adapt_ATT_TAXA_APLI;kg/ha", File.ReadAllText(Directory.GetFiles(Data, "*.csv").Single()));
            }
        }
    }
}
