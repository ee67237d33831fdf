/*
 * Declares, inside the partial ADAPT class, a nested enumeration of plugin formats whose members
 * count up from zero and end with Invalid and Any entries.
 */
using System.Windows.Forms;

#region INTERFACES
using AgGateway.ADAPT.ApplicationDataModel.ADM;
using AgGateway.ADAPT.ApplicationDataModel.Common;
using AgGateway.ADAPT.ApplicationDataModel.Documents;
using AgGateway.ADAPT.ApplicationDataModel.Equipment;
using AgGateway.ADAPT.ApplicationDataModel.FieldBoundaries;
using AgGateway.ADAPT.ApplicationDataModel.Guidance;
using AgGateway.ADAPT.ApplicationDataModel.Logistics;
using AgGateway.ADAPT.ApplicationDataModel.LoggedData;
using AgGateway.ADAPT.ApplicationDataModel.Products;
using AgGateway.ADAPT.ApplicationDataModel.ReferenceLayers;
using AgGateway.ADAPT.ApplicationDataModel.Representations;
using AgGateway.ADAPT.ApplicationDataModel.Shapes;
using AgGateway.ADAPT.Representation;
using Teltano.FieldData;
#endregion

namespace AGInterfaces.Models
{
    internal partial class ADAPT
    {
        public enum PluginFormat
        {
            /// <summary>
            /// CNH is 0, and each following member is one more, so Precision_Planting is 8.
            /// </summary>
            CNH,
            FieldView,
            GS4_4600,
            GS3_2630,
            GS2_2600,
            GS2_1800,
            GS2_CommandCenter,
            ISOXML,
            Precision_Planting,
            /// <summary>
            /// Invalid and Any are pinned to 9 and 10, so a new member placed before Invalid would
            /// also get 9 and share that value with it.
            /// </summary>
            Invalid = 9,
            Any = 10
        }
    }
}
