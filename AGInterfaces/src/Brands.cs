/*
 * Enumerates the brands and file formats that the interfaces refer to.
 */
namespace AGInterfaces
{
    public class Brands
    {
        /// <summary>
        /// None is listed first, so it is the default value 0. The underlying numbers follow
        /// declaration order, so inserting a name mid-list shifts every later value.
        /// </summary>
        public enum Name
        {
            None,
            AGCO,
            AGRES,
            CNH,
            CNH_AFS,
            DJI,
            FENDT,
            FIELDVIEW,
            FJDYNAMICS,
            GEOJSON,
            HEXAGON,
            ISOXML,
            JACTO,
            JOHN_DEERE,
            JD_OPSCENTER,
            LAUNCH_PAD,
            MASSEY,
            PLA,
            PRECISION_PLANTING,
            RAVEN,
            SHP,
            SOLINFTEC,
            STARA,
            TOPCON,
            TOPCON_TAP,
            TOPCON_TAP_API,
            TRIMBLE,
            TRIMBLE_AG,
            VALTRA,
            VERION,
            INTERCROP,
            AMS,
            GSTARAUTOTRAC
        }
    }
}
