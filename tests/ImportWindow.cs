using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using AGInterfaces;

namespace Tests
{
    // The import window as a user drives it, in a working folder of its own (the program's fixed
    // C:\Teltano\... paths are file names there). The licence check refuses: a test that reads
    // begins behind it by setting the authorisation itself.
    internal class ImportWindow : IDisposable
    {
        internal readonly IMPORT Form;
        internal readonly string Dir = Path.Combine(Path.GetTempPath(), "imp" + Guid.NewGuid().ToString("N"));
        internal readonly MessageBoxes Boxes = new MessageBoxes();
        internal List<string> Messages => Boxes.Messages;
        private readonly string _old = Directory.GetCurrentDirectory();

        internal ImportWindow()
        {
            Directory.CreateDirectory(Dir);
            Directory.SetCurrentDirectory(Dir);
            Form = new IMPORT(null, 4326);
            Form.Show();
        }

        internal static void Authorize()
        {
            typeof(IMPORT).Assembly.GetType("AGInterfaces.Licensing").GetProperty("authorized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
        }

        internal T Get<T>(string name)
        {
            return (T)typeof(IMPORT).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(Form);
        }

        internal object Call(string name, params object[] args)
        {
            return typeof(IMPORT).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance, null, Array.ConvertAll(args, a => a.GetType()), null).Invoke(Form, args);
        }

        // A click on a brand, then the folder the picker hands back.
        internal TreeView Open(string brand, string folder = "")
        {
            var brands = Get<TreeView>("treeBrands");
            brands.SelectedNode = brands.Nodes[brand];
            Call("treeBrands_AfterSelect", Form, new TreeViewEventArgs(brands.SelectedNode, TreeViewAction.ByMouse));
            if (folder != "")
            {
                Call("MapDriveIfNeeded", folder);
                Call("PopulateContents", folder);
            }
            return Get<TreeView>("tree");
        }

        internal void Click(string button)
        {
            Get<Button>(button).PerformClick();
            Application.DoEvents();
        }

        public void Dispose()
        {
            Boxes.Dispose();
            Form.Dispose();
            Directory.SetCurrentDirectory(_old);
            Directory.Delete(Dir, true);
        }
    }

    // Message boxes are answered No (or closed), or as Answer says, and their text kept.
    internal class MessageBoxes : IDisposable
    {
        internal readonly List<string> Messages = new List<string>();
        internal DialogResult Answer = DialogResult.No;
        private readonly Timer _timer = new Timer { Interval = 50 };

        internal MessageBoxes()
        {
            _timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                {
                    var text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text != null)
                    {
                        Messages.Add((string)text.GetValue(f));
                        f.DialogResult = Answer;
                        f.Close();
                        return;
                    }
                }
            };
            _timer.Start();
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
