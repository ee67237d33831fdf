// Stand-in for Teltano.Shapefile's reader and writer windows: plain empty forms (the callers only
// create them); reading and writing is done by Reader and Writer.
using System.Windows.Forms;

namespace Teltano.Shapefile
{
    public class Reader_UI : Form
    {
        public Reader_UI() { Text = "Shapefile reader"; }
    }

    public class Writer_UI : Form
    {
        public Writer_UI() { Text = "Shapefile writer"; }
    }
}
