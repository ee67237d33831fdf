// Stand-in for Teltano.IO.Subst, which maps a long folder to a drive letter with the Windows
// `subst` command. There are no drive letters here: it maps nothing, MapDrive and UnmapDrive do
// nothing, and GetAvailable only names the last letter no drive uses.
using System.IO;
using System.Linq;

namespace Teltano.IO
{
    public static class Subst
    {
        public static char GetAvailable()
        {
            string used = string.Concat(DriveInfo.GetDrives().Select(d => d.Name.ToUpperInvariant()[0]));
            for (char letter = 'Z'; letter > 'C'; letter--)
            {
                if (used.IndexOf(letter) < 0)
                {
                    return letter;
                }
            }
            return 'Z';
        }

        public static void MapDrive(char letter, string path) { }

        public static void UnmapDrive(char letter) { }
    }
}
