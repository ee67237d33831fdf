// Stand-in for Trimble.Ag.FarmModel.TMX.TMXReader, the reader of a Trimble AgData card, and for
// Trimble.Ag.FarmModel.Extensions. The card format can't be had here, so this is a plain stand-in
// that opens no card: ValidateFolder only refuses a folder that does not exist, and ReadFiles adds
// nothing to the summary.
using System.Collections.Generic;
using System.IO;

namespace Trimble.Ag.FarmModel.TMX
{
    public class TMXReader
    {
        public void ValidateFolder(string folder)
        {
            if (!Directory.Exists(folder))
                throw new DirectoryNotFoundException("AgData folder not found: " + folder);
        }

        public void ReadFiles(Summary summary)
        {
        }
    }
}

namespace Trimble.Ag.FarmModel.Extensions
{
    public static class FieldExtensions
    {
        // The model holds one landmark list per field; the two flags choose nothing here.
        public static IEnumerable<Landmark> GetLandmarks(this Field field, bool a, bool b)
        {
            return field.Landmarks;
        }
    }
}
