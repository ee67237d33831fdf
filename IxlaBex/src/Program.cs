/*
 * Main loads the translation loader assembly from a fixed path, launches the updater and waits
 * briefly. It then checks the running processes for updater-named ones. If any are found, it exits
 * without opening a window. Otherwise it loads UTF-8 translations and starts the app through
 * SingleInstanceController, which creates Form1. Any startup exception is shown in a message box.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualBasic.ApplicationServices;
using AGK_Translation_Loader;
using Teltano.Utils;


namespace IxlaBex
{
    static class Program
    {
        private class MyWindowsApplicationBase : WindowsFormsApplicationBase
        {
            internal MyWindowsApplicationBase()
            {
                this.IsSingleInstance = true;
                this.MainForm = new Form1();
                MessageBox.Show("passou");
            }
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                System.Reflection.Assembly.LoadFrom("C:\\Teltano\\AGENGINE\\DLLs\\AGK-Translation-Loader.dll");
                var Updater = TeltanoIO.OpenEXE(@"C:\Teltano\AgEngine\UPDATER\TELTANO_UPDATER.exe", @"GoFarm", true);
                // The pause gives the updater time to start before the process list is read.
                System.Threading.Thread.Sleep(200);
                Process[] pname = Process.GetProcesses();
                // Names are matched by prefix or exact name; a running updater stops this launch
                // from opening any window.
                if (!pname.Any(x => x.ProcessName.StartsWith("GoFarm_update_") || x.ProcessName == "GoFarm_update_BETA" || x.ProcessName == "GoFarm_Beta_update_RC"))
                {
                    I18n.encoding = System.Text.Encoding.UTF8;
                    I18n.LoadTranslations(@"C:\Teltano\AGROCAD");

                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    string[] commandLineArgs = Environment.GetCommandLineArgs();
                    var sicController = new SingleInstanceController();
                    sicController.Run(commandLineArgs);
                }
                Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Program " + ex.ToString());
            }

        }


    }
}
