/*
 * Static state shared by every IMPORT form instance: attribute field names, flags, a percent value
 * and attribute lists, plus a result type pairing a return code with featuresets. Licensing keeps
 * one process-wide authorized flag that ValidateFeature sets.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

using Teltano.GeoAPI;

namespace AGInterfaces
{
    public partial class IMPORT : Form
    {
        private static string _lastFolder = "";

        private static DateTimeFormatInfo _dateFormatInfo = Program._dateFormatInfo;

        private static string lang = "en";

        #region Assets Cache
        #region Cache Objects
        internal static string SIGNAL_ATT = "Signal_Type";
        internal static string MACHINE_ATT = "MACHINE";
        internal static string ELEVATION_ATT = "Elevation";
        internal static string RATETARGET_ATT = "Rate_Target";
        internal static string RATEACTUAL_ATT = "Rate_Actual";
        #endregion
        internal static bool _CS_ALLOWED = false;
        internal static bool _CS_CHECKED = false;

        internal static int _percent = 100;
        internal static List<List<string>> _LATTs = new List<List<string>>();
        internal static bool _ATTsShow = true;
        #endregion
    }

    public class IMPORT_RET
    {
        public int RETURN;
        public List<Featureset> Featuresets = new List<Featureset>();
    }

    internal class Licensing
    {
        /// <summary>
        /// The private setter means only ValidateFeature can change this flag.
        /// </summary>
        internal static bool authorized { get; private set; }

        /// <summary>
        /// Once any call succeeds, later calls return true without asking the provider, whatever
        /// feature they name; a false result leaves the provider to be asked again next time.
        /// </summary>
        internal static bool ValidateFeature(string feature)
        {
            if (!authorized)
            {
                authorized = Teltano.Licensing.LicenseProvider.ValidateFeature(feature);
            }
            return authorized;
        }
    }
}
