// Plain stand-in for the CAD component VectorDraw (namespaces VectorDraw.Professional.Constants, VDrawI5):
// the constants the editor names. Several spellings of one value share that value; success/closed
// spellings never share a value with cancel/open ones.
namespace VectorDraw.Professional.Constants
{
    public enum VdConstDimType { Aligned }
    public enum VdConstFileVer { DefaultVersion }
    public enum VdConstFill { VdFillModeSolid = 1, SolidFill = VdFillModeSolid }
    public enum VdConstHorJust { VdTextHorLeft = 0, VdTextHorCenter = 1, HorCenter = VdTextHorCenter, HorSetCenter = VdTextHorCenter }
    public enum VdConstVerJust { VerBottom = 1, VerSetMiddle = 2, VdTextVerTop = 3 }
    public enum VdConstImg { }
    public enum VdConstInters { VdIntOnBothOperands }
    public enum VdConstLayoutPrint { }
    public enum VdConstLineWeight { LW_5 = 5, lnWt050 = 50 }
    public enum VdConstPhysicalModelUnit { }
    public enum VdConstSplineFlag { SFlagNONE = 0, isNone = SFlagNONE }

    public enum VdConstPlineFlag
    {
        PlFlagOPEN = 0, Opened = PlFlagOPEN, OpenPline = PlFlagOPEN, PlineOpen = PlFlagOPEN, isNone = PlFlagOPEN,
        PlFlagCLOSE = 1, Closed = PlFlagCLOSE, ClosedPline = PlFlagCLOSE, FLAG_CLOSED = PlFlagCLOSE, PlineClose = PlFlagCLOSE,
        PlineFlagCLOSE = PlFlagCLOSE, isClosed = PlFlagCLOSE, vdPLineFlagClosed = PlFlagCLOSE
    }
}

namespace VDrawI5
{
    public enum VdConstMouse { VDIDC_DEFAULT }
    public enum VdConstPenCaps { PENCAPS_OFF }
    public enum VdConstUCSIcon { UCSICON_Hide }
}
