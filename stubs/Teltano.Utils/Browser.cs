// Stand-in for Teltano.Utils.Browser, the sign-in window that shows a web page in WebView2, which
// can't be had here. Nothing is shown to sign in with: when the window opens it requests `url`
// (HTTP GET) and follows the Location headers of redirects itself until it reaches an address that
// carries "code=" (an OAuth authorisation code); it then keeps the code in `cod` and closes with OK.
// A page that asks for input, an error or too many redirects close it with UserClosed = true.
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Teltano.Utils
{
    public class Browser : Form
    {
        public string url;
        public string cod;
        public bool UserClosed;
        // Kept between windows, as the browser profile would be.
        private static CookieContainer _cookies = new CookieContainer();

        public Browser(string appName, string webView2Dir, object options, string lang)
        {
            Text = appName;
            StartPosition = FormStartPosition.CenterScreen;
        }

        public void ClearAutofillData()
        {
            _cookies = new CookieContainer();
        }

        protected override async void OnShown(EventArgs e)
        {
            base.OnShown(e);
            string code = null;
            try
            {
                code = await Task.Run(() => Follow(url));
            }
            catch (Exception) { }
            if (!Visible)
            {
                return;
            }
            cod = code;
            DialogResult = code == null ? DialogResult.Cancel : DialogResult.OK;
            Close();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            UserClosed = cod == null;
            base.OnFormClosing(e);
        }

        private string Follow(string address)
        {
            Uri current = new Uri(address);
            for (int i = 0; i < 20; i++)
            {
                Match m = Regex.Match(current.Query + current.Fragment, "[?&#]code=([^&#]*)");
                if (m.Success)
                {
                    return Uri.UnescapeDataString(m.Groups[1].Value);
                }
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(current);
                request.AllowAutoRedirect = false;
                request.CookieContainer = _cookies;
                string location;
                try
                {
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        location = response.Headers[HttpResponseHeader.Location];
                    }
                }
                catch (WebException ex) when (ex.Response is HttpWebResponse response)
                {
                    location = response.Headers[HttpResponseHeader.Location];
                    response.Dispose();
                }
                if (string.IsNullOrEmpty(location))
                {
                    return null;
                }
                current = new Uri(current, location);
            }
            return null;
        }
    }
}
