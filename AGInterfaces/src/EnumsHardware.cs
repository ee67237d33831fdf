/// <summary>
/// Declares a delegate whose fourth argument is by reference, and two export formats.
/// </summary>
internal delegate void RefAction<T1, T2, T3, T4>(T1 arg1, T2 arg2, T3 arg3, ref T4 arg4);

namespace AGInterfaces
{
    internal enum exportFormat
    {
        SHP,
        GJSON
    }
}
