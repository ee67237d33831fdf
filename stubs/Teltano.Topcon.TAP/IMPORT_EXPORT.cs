// Stand-in for Teltano.Topcon.TAP.IMPORT_EXPORT, an old import window for the Topcon Agriculture
// Platform that no node of the import tree reaches. It is a plain, empty form.
using System.Windows.Forms;

namespace Teltano.Topcon.TAP
{
    public class IMPORT_EXPORT : Form
    {
        public IMPORT_EXPORT()
        {
            Text = "TAP";
        }
    }
}
