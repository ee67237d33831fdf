// Stand-in for AGAreaManager (the register of named field areas): keeps the areas handed to it in
// memory for the running program (no database).
using System.Collections.Generic;
using System.Linq;

namespace AGAreaManager
{
    public static class AREAS
    {
        private static readonly List<(string name, int epsg, List<Teltano.FieldData.Point> points)> _areas = new List<(string, int, List<Teltano.FieldData.Point>)>();

        // Registers areas[i] under names[i] in EPSG epsgIn (areas of fewer than three points are
        // left out); replace: an area already registered under that name is replaced, else kept.
        // True when at least one area was registered.
        public static bool AddNewArea_CRM(List<List<Teltano.FieldData.Point>> areas, List<string> names, int epsgIn, bool replace)
        {
            int added = 0;
            lock (_areas)
            {
                for (int i = 0; i < (areas?.Count ?? 0) && i < (names?.Count ?? 0); i++)
                {
                    if (areas[i] == null || areas[i].Count < 3) continue;
                    int old = _areas.FindIndex(a => a.name == names[i]);
                    if (old >= 0 && !replace) continue;
                    if (old >= 0) _areas.RemoveAt(old);
                    _areas.Add((names[i], epsgIn, areas[i].ToList()));
                    added++;
                }
            }
            return added > 0;
        }
    }
}
