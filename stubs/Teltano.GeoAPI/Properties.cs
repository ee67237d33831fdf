// Lets the other Teltano stand-ins (shapefile, GeoJSON) use this library's internal helpers.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Teltano.Shapefile")]
[assembly: InternalsVisibleTo("Teltano.GeoJson")]
