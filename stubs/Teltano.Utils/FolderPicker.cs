// Stand-in for Teltano.Utils.FolderPicker, a folder chooser; it hands on to FolderBrowserDialog.
using System;
using System.Windows.Forms;

namespace Teltano.Utils
{
    public class FolderPicker
    {
        public string Title;
        public string InputPath;
        public string ResultPath;

        // true when a folder was chosen (then in ResultPath), null when cancelled.
        public bool? ShowDialog(IntPtr owner, bool throwOnError)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog { Description = Title ?? "", SelectedPath = InputPath ?? "" })
            {
                if (dialog.ShowDialog(owner == IntPtr.Zero ? null : Control.FromHandle(owner)) != DialogResult.OK)
                {
                    return null;
                }
                ResultPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
