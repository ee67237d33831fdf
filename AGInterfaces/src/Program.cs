/*
 * Starts the Windows Forms application: it loads translations from the executable's folder, then
 * runs the IMPORT form until it closes.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Globalization;
using Trimble.Ag.FarmModel.TMX;
using Teltano.Utils;

namespace AGInterfaces
{
    static class Program
    {
        public static System.Globalization.DateTimeFormatInfo _dateFormatInfo = System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat;
        internal static string arch = RuntimeInformation.ProcessArchitecture.ToString();

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Loaded before any form is built, so the first window already shows translated text.
            Utils.LoadTranslations(Utils.basePath);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new IMPORT(null, 4326));
        }
    }
}
