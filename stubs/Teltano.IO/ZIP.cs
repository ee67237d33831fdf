// Stand-in for Teltano.IO.ZIP: unpacks an archive under the temporary folder,
// <temp>/<subFolder>/<archive name>, and gives that folder.
using System.IO;
using System.IO.Compression;

namespace Teltano.IO
{
    public static class ZIP
    {
        public static string Unzip(string zipFile, bool overwrite, string subFolder)
        {
            string folder = Path.Combine(Path.GetTempPath(), subFolder ?? "", Path.GetFileNameWithoutExtension(zipFile));
            if (overwrite)
            {
                IO.DeleteFolderRecursively2(folder);
            }
            if (!Directory.Exists(folder))
            {
                ZipFile.ExtractToDirectory(zipFile, folder);
            }
            return folder;
        }
    }
}
