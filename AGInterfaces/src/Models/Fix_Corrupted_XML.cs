using System;
using System.IO;
using System.Xml;

namespace AGInterfaces.Models
{
    /// <summary>
    /// Web Chat ingles da NT:
    /// Node.Value='bt_ man'' (ERROR)
    /// <br />
    /// It should be : 
    /// Node.Value='bt_ man'' (FIXED)
    /// </summary>
    internal static class Fix_Corrupted_XML
    {
        /// <summary>
        /// Reset by the caller before each file, so it counts the errors of that file and limits
        /// the recursive retry below.
        /// </summary>
        internal static int errorCounter = 0;
        internal static bool hasError = false;

        /// <summary>
        /// Check if a fdl file is well formatted and fix it if not
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        internal static bool IsXmlOk(string file)
        {
            // Get source and backup directories
            var fileDirectory = Path.GetDirectoryName(file);
            var source = file;
            // The backup name is fixed inside the file's folder, so it only depends on the folder,
            // not on the file being checked.
            var backup = Path.Combine(fileDirectory, "TASKDATA - Copy.xml");

            //Get file content
            string[] lines = File.ReadAllLines(source, System.Text.Encoding.Default);

            XmlTextReader reader = null;
            try
            {
                reader = new XmlTextReader(file);
                reader.XmlResolver = null;
                reader.WhitespaceHandling = WhitespaceHandling.None;
                //Go for each node and action
                while (reader.Read())
                {
                    // Pass through each element and check if all data is available, if not, throw exception
                    if (!reader.CanResolveEntity)
                    {
                        // Returns before hasError is set, so the finally block can still rewrite
                        // the file using the flag left by an earlier call.
                        return false;
                    }
                }
                hasError = false;
                return true;
            }
            catch (XmlException xmlEx)
            {
                hasError = true;
                errorCounter++;

                //Find out where the error is
                int lineNumber = xmlEx.LineNumber - 1;
                int linePosition = xmlEx.LinePosition - 1;
                string lineError = lines[lineNumber];
                string lineFixed = "";

                // Inglês da NT:
                // Node.Value='bt_ man'' (ERROR)
                //
                // It should be :
                // Node.Value='bt_ man'' (FIXED)
                if (!xmlEx.Message.Contains("'@'"))
                    lineFixed = lineError.Substring(0, linePosition) + lineError.Substring(linePosition + 1);
                else { lineFixed = lineError.Replace("@", "A"); }

                lines[lineNumber] = lineFixed;

                // The original is copied only once, so a later pass cannot overwrite it with an
                // already patched file.
                if (!File.Exists(backup))
                {
                    File.Copy(source, backup, true);
                }
            }
            catch (Exception e)
            {
                hasError = true;
                errorCounter++;
                return false;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }

                //Only rewrite the file if there's an error
                if (hasError == true)
                {
                    File.WriteAllLines(source, lines, System.Text.Encoding.Default);

                    // Allows one re-check after a repair of each file, as the caller resets
                    // errorCounter before checking it.
                    if (errorCounter <= 1)
                    {
                        // The result of this call is ignored. Its outcome only shows up through
                        // the shared hasError flag returned below.
                        IsXmlOk(source);
                    }
                }
            }
            return !hasError;
        }

    }
}
