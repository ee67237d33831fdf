/*
 * Makes the application single-instance through WindowsFormsApplicationBase. The first launch
 * creates Form1 as the main form. Later launches raise StartupNextInstance, which passes the
 * argument at index 1 of the new command line to the running form's doubleClick.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualBasic.ApplicationServices;

namespace IxlaBex

{
    public class SingleInstanceController : WindowsFormsApplicationBase
    {
        public SingleInstanceController()
        {
            IsSingleInstance = true;

            StartupNextInstance += this_StartupNextInstance;
        }

        void this_StartupNextInstance(object sender, StartupNextInstanceEventArgs e)
        {
            try
            {
                Form1 form = MainForm as Form1;
                // Nothing is forwarded unless the main form is a Form1 and the new command line
                // has more than one entry.
                if (form != null && e.CommandLine.Count > 1)
                    form.doubleClick(e.CommandLine[1], true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        protected override void OnCreateMainForm()
        {
            MainForm = new Form1();
        }
    }
}
