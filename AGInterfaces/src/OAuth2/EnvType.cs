/*
 * Three environment names as an enum: PROD, DEV and STG.
 */
namespace AGInterfaces.OAuth2
{
    public enum EnvType
    {
        PROD,
        DEV,
        STG
    }
}
