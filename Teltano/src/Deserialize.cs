/*
 * Turns an encoded session string into a LicenseInfo: decodes it with COD.Decodifica, patches the
 * CHILDLICENSES fragment of the decoded text, then parses the result with Json.NET. Null or empty
 * input and any parse failure yield null.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using static Teltano.LicenseSystem;

namespace Teltano
{
    internal class Deserialize
    {
        internal static LicenseInfo DeserializeSessionFile(string session)
        {
            if (session is null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(session))
            {
                return null;
            }
            string conteudo = COD.Decodifica(session);
            // Decoded text is upper-case, so the fragments are matched in upper case. When a list
            // ending in ":]" is found, "{" is prefixed and the fragment becomes "}", dropping the
            // child list; otherwise a NULL child list becomes an empty array.
            if (conteudo.Contains(",\"CHILDLICENSES\":]"))
            {
                conteudo = "{" + conteudo.Replace(",\"CHILDLICENSES\":]", "}");
            }
            else
            {
                conteudo = conteudo.Replace(",\"CHILDLICENSES\":NULL", ",\"CHILDLICENSES\":[]");
            }

            LicenseInfo info = new LicenseInfo();
            // Every exception is turned into null, so callers only have to test for null.
            try
            {
                info = JsonConvert.DeserializeObject<LicenseInfo>(conteudo);
            }
            catch (Exception)
            {
                return null;
            }

            return info;
        }
    }
}
