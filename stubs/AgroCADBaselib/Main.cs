// Stand-in for AgroCADBaselib, the client of the maker's licence server, which can't be had here.
// It always refuses: it holds no session (ReadSessionFile gives null), makes no key, logs nobody in
// and sends nothing over the network. It only keeps the configuration it is given.
using System.Windows.Forms;
using AgroCADBaselib.Configuration;

namespace AgroCADBaselib
{
    public static class Main
    {
        private static Configuration.Configuration.LocalConfig _local;
        private static Configuration.Configuration.ServerConfig _server;
        private static Configuration.Configuration.LogConfig _log;
        private static string _language;
        private static int _sessionLevel;

        public static void ConfigureLocal(Configuration.Configuration.LocalConfig config) { _local = config; }
        public static void ConfigureServer(Configuration.Configuration.ServerConfig config) { _server = config; }
        public static void ConfigureRemoteLog(Configuration.Configuration.LogConfig config) { _log = config; }
        public static void SetLanguage(string language) { _language = language; }
        public static void SetSessionLevel(int level) { _sessionLevel = level; }

        // No licence server: the service starts with no session and never gets one.
        public static void StartService() { }
        public static void EnableLogin() { }
        public static string ReadSessionFile() { return null; }
        public static int GetLicenseType() { return LicenseType.NONE; }
        public static void SessionLogout() { }
        public static void SessionReleaseLicense() { }
        public static void OnClose() { }

        public static Form LogoutDialog()
        {
            Form dialog = new Form { Text = "Logout", StartPosition = FormStartPosition.CenterScreen };
            Button yes = new Button { Text = "Yes", DialogResult = DialogResult.Yes, Dock = DockStyle.Left };
            Button no = new Button { Text = "No", DialogResult = DialogResult.No, Dock = DockStyle.Right };
            dialog.Controls.Add(yes);
            dialog.Controls.Add(no);
            dialog.AcceptButton = yes;
            dialog.CancelButton = no;
            return dialog;
        }
    }

    public class LicenseType
    {
        public const int NONE = 0;
        public const int ONLINE = 1;
        public const int OFFLINE = 2;

        public static string GetName(int type)
        {
            switch (type)
            {
                case ONLINE: return "ONLINE";
                case OFFLINE: return "OFFLINE";
                default: return "NONE";
            }
        }
    }
}
