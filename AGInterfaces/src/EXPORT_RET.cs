/*
 * Declares a mutable class that carries one public integer field, defaulting to zero.
 */
namespace AGInterfaces
{
    public class EXPORT_RET
    {
        public int RETURN;
    }
}
