/*
 * Tests for the license system, each run inside a fresh temporary folder made the process's
 * current directory and then restored and deleted on dispose. Private static fields are read by
 * reflection to check which configuration file and language startup picked. The tests cover
 * startup by product name, language-file parsing, the logout message in three languages,
 * session-file decoding with malformed child lists, and the connectivity check against a local TCP
 * listener. Several tests write to fixed absolute paths under C:\, so that folder must exist.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Teltano;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The current directory is process-wide, so classes sharing this collection name are not run
    /// in parallel by xUnit.
    /// </summary>
    [Collection("cwd")]
    public class LicenseSystemTests : IDisposable
    {
        /// <summary>
        /// Captured before the constructor changes directory so Dispose can restore it.
        /// </summary>
        private readonly string _old = Directory.GetCurrentDirectory();
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, making each test's folder name
        /// unique.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "lic" + Guid.NewGuid().ToString("N"));

        public LicenseSystemTests()
        {
            Directory.CreateDirectory(_dir);
            Directory.SetCurrentDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(_old);
            // The folder is deleted recursively, and only after leaving it, because Windows will
            // not remove a directory that is the current one.
            Directory.Delete(_dir, true);
        }

        private static object Private(string name)
        {
            // GetField returns null for an unknown name, so a misspelled field name fails here
            // with a NullReferenceException.
            return typeof(LicenseSystem).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        [Fact]
        public void StartLicenseSystem_PicksConfigurationAndLanguageByName()
        {
            // The assertions expect the first product name to ignore this file and use "pt", while
            // the second one takes "es" from it.
            File.WriteAllText(@"C:\Teltano\AgroCAD\Config\LANGUAGE.txt", "ES");
            LicenseSystem.StartLicenseSystem("4Agri");
            Assert.Equal(@"C:\Teltano\4Agri\Config\4agri.cfg", Private("configFile"));
            Assert.Equal("pt", Private("lang"));

            LicenseSystem.StartLicenseSystem("GoFarm");
            Assert.Equal(@"C:\Teltano\AgEngine\Config\gofarm.cfg", Private("configFile"));
            Assert.Equal("es", Private("lang"));

            // The assertions expect this empty marker file to redirect the second product to the
            // shared configuration, and an unknown name to fall back to that same one.
            File.WriteAllText(@"C:\Teltano\AgroCAD\Config\agrocad+gf.txt", "");
            LicenseSystem.StartLicenseSystem("GoFarm");
            Assert.Equal(@"C:\Teltano\AgroCAD\Config\agrocad.cfg", Private("configFile"));

            LicenseSystem.StartLicenseSystem("Other");
            Assert.Equal(@"C:\Teltano\AgroCAD\Config\agrocad.cfg", Private("configFile"));
        }

        [Fact]
        public void GetLanguage_ReadsTheFileOrDefaults()
        {
            // A missing file, a single letter and a region-tagged code all give ("pt", 0); only
            // "en" and "es" map to 1 and 2, matched regardless of case.
            Assert.Equal(("pt", 0), LicenseSystem.GetLanguage("missing.txt"));
            File.WriteAllText("l.txt", "E");
            Assert.Equal(("pt", 0), LicenseSystem.GetLanguage("l.txt"));
            File.WriteAllText("l.txt", "pt-BR");
            Assert.Equal(("pt", 0), LicenseSystem.GetLanguage("l.txt"));
            File.WriteAllText("l.txt", "en");
            Assert.Equal(("en", 1), LicenseSystem.GetLanguage("l.txt"));
            File.WriteAllText("l.txt", "Es");
            Assert.Equal(("es", 2), LicenseSystem.GetLanguage("l.txt"));
        }

        [Theory]
        [InlineData("EN", "Your license is already released.")]
        [InlineData("ES", "Su licencia ya está liberada.")]
        [InlineData("PT", "Sua licença já está liberada.")]
        public void Logout_WithNoSession_TellsItIsReleased(string language, string expected)
        {
            File.WriteAllText(@"C:\Teltano\AgroCAD\Config\LANGUAGE.txt", language);
            LicenseSystem.StartLicenseSystem("AgroCAD");
            using (var boxes = new MessageBoxes())
            {
                LicenseSystem.Logout("title");
                // Comparing with a one-element array requires Logout to show exactly one message.
                Assert.Equal(new[] { expected }, boxes.Messages);
            }
        }

        [Fact]
        public void SessionFile_IsDecodedAndRepaired()
        {
            // The fresh working directory holds no session, so no license info is expected.
            Assert.Null(LicenseSystem.GetLicenseInfo());
            Assert.Null(Deserialize.DeserializeSessionFile(null));
            Assert.Null(Deserialize.DeserializeSessionFile(COD.Codifica("NOT JSON")));

            string body = "\"SUBACCOUNTKEY\":7,\"PRODUCTNAME\":\"AGROCAD\",\"DUEDATE\":\"2027-01-31\"";
            var plain = Deserialize.DeserializeSessionFile(COD.Codifica("{" + body + ",\"CHILDLICENSES\":[{\"PRODUCTNAME\":\"GOFARM\"}]}"));
            Assert.Equal(7, plain.SUBACCOUNTKEY);
            Assert.Equal("AGROCAD", plain.PRODUCTNAME);
            Assert.Equal(new DateTime(2027, 1, 31), plain.DUEDATE);
            Assert.Equal("GOFARM", plain.CHILDLICENSES[0].PRODUCTNAME);

            // This input lacks braces and has a broken array, yet the expected result keeps the
            // top-level fields and leaves CHILDLICENSES null.
            var empty = Deserialize.DeserializeSessionFile(COD.Codifica(body + ",\"CHILDLICENSES\":]"));
            Assert.Equal("AGROCAD", empty.PRODUCTNAME);
            Assert.Null(empty.CHILDLICENSES);

            var nul = Deserialize.DeserializeSessionFile(COD.Codifica("{" + body + ",\"CHILDLICENSES\":NULL}"));
            // Uppercase NULL is expected to give an empty list rather than null.
            Assert.Empty(nul.CHILDLICENSES);
        }

        [Fact]
        public void CheckForInternetConnection_AnswersByReachability()
        {
            // Port 0 lets the OS choose a free port, which is read back on the next line.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var server = new Thread(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    // The request is read once before replying, so the client's send completes
                    // before the 204 arrives.
                    stream.Read(new byte[4096], 0, 4096);
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 204 No Content\r\nConnection: close\r\n\r\n");
                    stream.Write(answer, 0, answer.Length);
                }
            });
            server.Start();
            Assert.True(LicenseSystem.CheckForInternetConnection(5000, "http://127.0.0.1:" + port + "/generate_204"));
            // The thread accepts only one client; once the listener stops, the same port refuses
            // connections and the check must return false.
            server.Join();
            listener.Stop();
            Assert.False(LicenseSystem.CheckForInternetConnection(5000, "http://127.0.0.1:" + port + "/"));
        }
    }
}
