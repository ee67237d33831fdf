using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using IxlaBex;
using VectorDraw.Professional.vdObjects;

namespace Tests
{
    // The CAD editor's main window as the program opens it, in a working folder of its own where
    // the fixed C:\Teltano\... files are laid out as start.sh does. Commands are typed into its
    // command line and their inputs come from the drawing's answer queue.
    internal class EditorWindow : IDisposable
    {
        internal readonly Form1 Form;
        internal readonly string Dir = Path.Combine(Path.GetTempPath(), "ed" + Guid.NewGuid().ToString("N"));
        internal readonly MessageBoxes Boxes;
        private readonly string _old = Directory.GetCurrentDirectory();

        internal static string Repo(string path)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../..", path);
        }

        internal EditorWindow()
        {
            Directory.CreateDirectory(Dir);
            Directory.SetCurrentDirectory(Dir);
            File.Copy(Repo("AGInterfaces/CONFIG/COORDINATE_SYSTEMS.txt"), @"C:\Teltano\AGENGINE\CONFIG\COORDINATE_SYSTEMS.txt");
            File.Copy(Repo("IxlaBex/DWG/area_de_talhao.dwg"), @"C:\Teltano\AgroCAD\DWG\area_de_talhao.dwg");
            foreach (string image in new[] { "LOGIN.png", "LOGOUT.png", @"MENU\maximize-white-32-48.png", @"MENU\window-restore-white-32-48.png" })
                File.Copy(Repo("IxlaBex/IMAGES/" + image.Replace('\\', '/')), @"C:\Teltano\AgEngine\IMAGES\" + image);
            Boxes = new MessageBoxes();
            Form = new Form1();
            Form.Show();
            Application.DoEvents();
        }

        internal vdDocument Doc => Form.activeVdControl.ActiveDocument;

        internal T Get<T>(string name)
        {
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).GetValue(Form);
        }

        // Types a command line, its inputs answered from the queue.
        internal void Type(string line, params object[] answers)
        {
            foreach (object answer in answers) Doc.ActionUtility.Answers.Enqueue(answer);
            var text = Form.activeVdControl.FrameControl.CommandLine.UserText;
            text.Text = line;
            typeof(vdCommandLine.vdCommandLine).GetMethod("UserTextKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Form.activeVdControl.FrameControl.CommandLine, new object[] { text, new KeyEventArgs(Keys.Enter) });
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
}
