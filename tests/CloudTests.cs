/*
 * Runs the import window's two cloud sources, TRIMBLE_AG and TOPCON_TAP_API, against the server
 * started from tests/CloudData, raising the window's handlers by name rather than through user
 * input. Each test gets a fresh window, and the constructor first points AGROSUITE_CLOUD at the
 * server and clears the saved credentials of both sources and the static TAP client. A test opens
 * a source, walks the tree down to a field and expands it through tree_BeforeExpand. It then
 * either checks the listed items or ticks them all and presses OK to read the imported
 * Featuresets. The credential stores, TAP._apiClient and ApiCredentials._clientId are static and
 * shared, so each is reset or restored before the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AGInterfaces;
using AGInterfaces.Models;
using AGInterfaces.OAuth2;
using Teltano.GeoAPI;
using Xunit;

namespace Tests
{
    // The cloud imports of the import window (Trimble TAS, Topcon TAP) against the local stand-in
    // server on the data of tests/CloudData, with the handlers raised as the window raises them.
    [Collection("cwd")]
    public class CloudTests : IDisposable
    {
        /// <summary>
        /// Static, so the server starts once for the class and every test shares it; the data path
        /// climbs three levels from the build output to tests/CloudData.
        /// </summary>
        private static readonly AgCloudServer.Server Server = AgCloudServer.Server.Start(0, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../CloudData"));
        private readonly ImportWindow _w;

        public CloudTests()
        {
            // Set before Authorize and the window are created, so both are created with
            // AGROSUITE_CLOUD already naming this server.
            Environment.SetEnvironmentVariable("AGROSUITE_CLOUD", Server.Url);
            // Credentials are cleared one store at a time, with the store chosen by UseStore
            // first. The loop ends with TAP's store selected, so tests that read or write
            // TRIMBLE_AG's store select it themselves.
            foreach (string store in new[] { TRIMBLE_AG._regPath, TAP._regPath })
            {
                ApiCredentials.UseStore(store);
                ApiCredentials.Credencial_Limpar();
            }
            // The static TAP client outlives a test instance, so it is dropped here and each test
            // connects anew.
            TAP._apiClient = null;
            ImportWindow.Authorize();
            _w = new ImportWindow();
        }

        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so each test has a
        /// window of its own.
        /// </summary>
        public void Dispose()
        {
            _w.Dispose();
        }

        /// <summary>
        /// Renders nodes as one line of text: siblings are joined by ';' and children go in
        /// brackets, e.g. "Joao Silva[Fazenda Boa Vista[Talhao 01;Talhao 02]]". A node whose first
        /// child's text is "$$$" is written without its children.
        /// </summary>
        private static string Tree(TreeNodeCollection nodes)
        {
            return string.Join(";", nodes.Cast<TreeNode>().Select(n => n.Text + (n.Nodes.Count > 0 && n.Nodes[0].Text != "$$$" ? "[" + Tree(n.Nodes) + "]" : "")));
        }

        /// <summary>
        /// Raises the window's expand handler directly, with the event not cancelled, and returns
        /// the same node so TasField and TapField can chain on it.
        /// </summary>
        private TreeNode Expand(TreeNode field)
        {
            _w.Call("tree_BeforeExpand", field.TreeView, new TreeViewCancelEventArgs(field, false, TreeViewAction.Expand));
            return field;
        }

        /// <summary>
        /// Every item under the field is checked before OK is clicked; the result is the
        /// Featuresets the form stored in _importRet.
        /// </summary>
        private List<Featureset> Ok(TreeNode field)
        {
            foreach (TreeNode item in field.Nodes) item.Checked = true;
            _w.Click("btnOK");
            return _w.Form._importRet.Featuresets;
        }

        /// <summary>
        /// A missing attribute yields null, which Convert.ToString turns into an empty string. The
        /// invariant culture keeps a decimal as "98.5" whatever the machine's culture.
        /// </summary>
        private static string Att(Featureset fs, string name, int feature = 0)
        {
            return Convert.ToString(fs.Features[feature].GetAttribute(name)?.Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The landmarks box is ticked before Open. The indexes pick the first client, its first
        /// farm and that farm's first field, Talhao 01.
        /// </summary>
        private TreeNode TasField()
        {
            _w.Get<CheckBox>("ckbLandmarks").Checked = true;
            return Expand(_w.Open("TRIMBLE_AG").Nodes[0].Nodes[0].Nodes[0]);
        }

        [Fact]
        public void Tas_ConnectListsTheOrganisationsAndTheFirstOnesActiveClients()
        {
            TreeView tree = _w.Open("TRIMBLE_AG");
            // Three organisations are offered, but the tree holds only the first one's clients.
            Assert.Equal(new[] { "Boa Vista Agro", "Sul Sementes", "Lima Agro" }, _w.Get<ComboBox>("cbxOrgs").Items.Cast<string>());
            Assert.Equal("Joao Silva[Fazenda Boa Vista[Talhao 01;Talhao 02]]", Tree(tree.Nodes));
            Assert.NotNull(ApiCredentials.Credencial_Ler());
        }

        [Fact]
        public void Tas_ChoosingAnOrganisationListsItsClientsFarmsAndFields()
        {
            TreeView tree = _w.Open("TRIMBLE_AG");
            // Setting SelectedIndex raises the combo box's change event, so the tree is rebuilt
            // for the second organisation.
            _w.Get<ComboBox>("cbxOrgs").SelectedIndex = 1;
            Assert.Equal("Maria Souza[Sitio Sul[Gleba A]]", Tree(tree.Nodes));

            // An organisation whose farms have no fields lists nothing.
            _w.Get<ComboBox>("cbxOrgs").SelectedIndex = 2;
            Assert.Empty(tree.Nodes);
            Assert.Empty(_w.Messages);
        }

        [Fact]
        public void Tas_ExpandingAFieldListsItsContents()
        {
            // The planting's UTC noon time is converted to local time and formatted with
            // Program._dateFormatInfo, so the expected label holds in any time zone.
            Assert.Equal("(@Trimble_obj_Boundary);(@OBSTACLES);(@Trimble_obj_AdaptiveCurve) Terraco;(@FLAGS);(AB) Curva;(AB) Norte;(@Trimble_obj_Planting) Soja 2024 ("
                + new DateTime(2024, 10, 1, 12, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString(Program._dateFormatInfo) + ")", Tree(TasField().Nodes));
        }

        [Fact]
        public void Tas_OkImportsTheFieldsContentsIntoFeaturesets()
        {
            var sets = Ok(TasField());
            // There is one featureset per listed item, in list order: index 1 is the obstacle
            // named Pedra, index 4 is the AB line Curva, and the planting gives three points.
            Assert.Equal(new[] { (GeometryType.MultiPolygon, 1), (GeometryType.Polygon, 1), (GeometryType.Line, 1), (GeometryType.Point, 1), (GeometryType.Line, 1), (GeometryType.Line, 1), (GeometryType.Point, 3) },
                sets.Select(s => (s.GeometryType, s.Features.Count)));
            Assert.Single(((Teltano.GeoAPI.MultiPolygon)sets[0].Features[0]).Polygons);
            Assert.Equal("Joao Silva", Att(sets[0], "CLIENT"));
            Assert.Equal("Pedra", Att(sets[1], "NAME"));
            Assert.Equal("Curva", Att(sets[4], "NAME"));
            Assert.Equal(3, ((Line)sets[4].Features[0]).Points.Count);
            Assert.Equal("61", Att(sets[6], "@Adapt_ATT_TAXA_APLI", 1));
            // X of the second planting point, compared to six decimal places.
            Assert.Equal(-50.998, ((Teltano.GeoAPI.Point)sets[6].Features[1]).point.X, 6);
            Assert.Empty(_w.Messages);
        }

        [Fact]
        public void Tas_ARefusedTokenShowsTheRefusal()
        {
            ApiCredentials.UseStore(TRIMBLE_AG._regPath);
            // The server answers this saved token's refresh with BadRequest. Opening then lists
            // nothing, shows exactly one message and leaves no TRIMBLE_AG client.
            ApiCredentials.Credencial_Salvar(new Token { AccessToken = "old", RefreshToken = "not-issued", IdToken = "", Expiration = 0 });
            Assert.Empty(_w.Open("TRIMBLE_AG").Nodes);
            Assert.Contains("Request failed with status code BadRequest", Assert.Single(_w.Messages));
            Assert.Null(TRIMBLE_AG._apiClient);
        }

        private TreeNode TapField()
        {
            // Unlike TasField, no landmarks box is ticked; the indexes reach Campo 1.
            return Expand(_w.Open("TOPCON_TAP_API").Nodes[0].Nodes[0].Nodes[0]);
        }

        [Fact]
        public void Tap_ConnectListsCustomersFarmsAndFields()
        {
            Assert.Equal("Cliente Topcon[Fazenda Topcon[Campo 1]]", Tree(_w.Open("TOPCON_TAP_API").Nodes));
            Assert.NotNull(TAP._apiClient);
        }

        [Fact]
        public void Tap_ExpandingAFieldListsItsContents()
        {
            // Same local-time formatting as the TAS test, for the first day of the given month at
            // 12:00 UTC.
            string date(int month) => new DateTime(2024, month, 1, 12, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString(Program._dateFormatInfo);
            Assert.Equal("(@Trimble_obj_Boundary);(@Trimble_obj_ABLine) Linha A (" + date(5) + ");(@Trimble_obj_Spraying) Pulverizacao (" + date(6) + ");(@FLAGS) Pedra", Tree(TapField().Nodes));
        }

        [Fact]
        public void Tap_OkImportsTheFieldsContentsIntoFeaturesets()
        {
            var sets = Ok(TapField());
            // The spraying and the flags each give two points, and the second flag point carries
            // the name Pedra.
            Assert.Equal(new[] { (GeometryType.MultiPolygon, 1), (GeometryType.Line, 1), (GeometryType.Point, 2), (GeometryType.Point, 2) }, sets.Select(s => (s.GeometryType, s.Features.Count)));
            Assert.Equal("Linha A", Att(sets[1], "NAME"));
            Assert.Equal("98.5", Att(sets[2], "@Adapt_ATT_TAXA_APLI", 1));
            Assert.Equal("Pedra", Att(sets[3], "NAME", 1));
        }

        [Fact]
        public void Tap_ClearLoginForgetsOnlyTheTapLogin()
        {
            // Connecting TRIMBLE_AG first stores its credential, so the test can show that
            // clearing TAP leaves it alone. The tree checked is the one from the second TAP Open.
            _w.Open("TRIMBLE_AG");
            _w.Open("TOPCON_TAP_API");
            TreeView tree = _w.Open("TOPCON_TAP_API");
            Assert.True(_w.Get<Button>("btnLimpaLogin").Enabled);
            _w.Call("btnLimpaLogin_Click", _w.Form, EventArgs.Empty);
            Assert.Empty(tree.Nodes);
            Assert.Null(TAP._apiClient);
            // Read from the store last selected; switching to TRIMBLE_AG's store then finds its
            // credential still there.
            Assert.Null(ApiCredentials.Credencial_Ler());
            ApiCredentials.UseStore(TRIMBLE_AG._regPath);
            Assert.NotNull(ApiCredentials.Credencial_Ler());
        }

        [Fact]
        public void Tap_AnApplicationThatIsNoPartnerIsToldSo()
        {
            // _clientId is static, so the original is restored in finally, even when the assertion
            // fails, and later tests run with the normal id.
            string id = ApiCredentials._clientId;
            ApiCredentials._clientId = "OTHER_APP";
            try
            {
                Assert.Empty(_w.Open("TOPCON_TAP_API").Nodes);
            }
            finally
            {
                ApiCredentials._clientId = id;
            }
            string refusal = "The application OTHER_APP is not enabled as a partner of this account.\n\n";
            // Two messages, each made of the server's refusal text, a blank line and a resource
            // key; the partner link is then built on the server's Url.
            Assert.Equal(new[] { refusal + "@TAP_status_EnablePartner", refusal + "@TAP_SEM_PERMISSAO" }, _w.Messages);
            Assert.Equal(Server.Url + "/platform/integrations", ApiURLs._basePlatformUrl + ApiURLs._enablePartner);
        }
    }
}
