/*
 * Finds and removes corrupted .fdl files in GS3 documentation folders. SearchCorruptedFdlFiles
 * walks every folder named Documentation below the selected folder and checks the .fdl files in
 * each of its direct subfolders with IsXmlOk. DeleteFoldersWithFiles then takes the rejected paths
 * and deletes the whole folder holding each one.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Generic;

namespace AGInterfaces.Models
{
    internal static class JD_Fix_Corrupted_GS3
    {
        internal static List<string> SearchCorruptedFdlFiles(string selectedFolder)
        {
            List<string> corruptedFiles = new List<string>();

            // Documentation folders are found at any depth, but .fdl files are read only from
            // their direct subfolders.
            foreach (var sDoc in Directory.GetDirectories(selectedFolder, "Documentation", SearchOption.AllDirectories))
            {
                foreach (var sTaskdata in Directory.GetDirectories(sDoc))
                {
                    foreach (var sFdlFile in Directory.GetFiles(sTaskdata, "*.fdl"))
                    {
                        if (!IsXmlOk(sFdlFile))
                        {
                            corruptedFiles.Add(sFdlFile);
                        }
                    }
                }
            }

            return corruptedFiles;
        }

        internal static bool IsXmlOk(string file)
        {
            XmlTextReader reader = null;
            try
            {
                reader = new XmlTextReader(file);
                reader.XmlResolver = null;
                reader.WhitespaceHandling = WhitespaceHandling.None;
                //go for each node and action
                while (reader.Read())
                {
                    // Pass through each element and check if all data is availble, if not, throw exception
                    if (!reader.CanResolveEntity)
                    {
                        return false;
                    }
                }
            }
            catch (System.Xml.XmlException)
            {
                // Malformed XML raises an XmlException during Read, and any other failure, such as
                // an unreadable file, also counts as corrupted.
                return false;
            }
            catch (Exception e)
            {
                return false;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            return true;
        }

        internal static void DeleteFoldersWithFiles(List<string> LFiles)
        {
            foreach (var file in LFiles)
            {
                FileInfo fileInfo = new FileInfo(file);
                DirectoryInfo folder = fileInfo.Directory;
                if (folder.Exists)
                {
                    // The recursive delete removes every other file in that folder too, and a
                    // later path in the same folder finds it gone and is skipped.
                    folder.Delete(true);
                }
            }
        }
    }
}
