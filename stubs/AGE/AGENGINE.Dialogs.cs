// Stand-in for the maker's AGE dialogs (AGENGINE's part): the static records through which each
// dialog hands back its values (see Dialogs.cs, Results.cs), and the start-up splash, here a plain
// borderless window that closes itself after three seconds.
using System.Drawing;
using System.Windows.Forms;

namespace AGE
{
    public static partial class AGENGINE
    {
        public static ADHERE_RET _adhereRet = new ADHERE_RET();
        public static AEC_RET _aecRet = new AEC_RET();
        public static ANIMATION_RET _animationRet = new ANIMATION_RET();
        public static BEZIER_RET _bezierRet = new BEZIER_RET();
        public static BOUNDARIES_RET _boundariesRet = new BOUNDARIES_RET();
        public static BREAK_RET _breakRet = new BREAK_RET();
        public static BREAXTEND_RET _breaxtendRet = new BREAXTEND_RET();
        public static BRUSHES_RET _brushesRet = new BRUSHES_RET();
        public static BUFFER_RET _bufferRet = new BUFFER_RET();
        public static COORDINATES_RET _coordinatesRet = new COORDINATES_RET();
        public static CROSSINGANG_RET _crossingangRet = new CROSSINGANG_RET();
        public static CVTCOORDS_RET _cvtcoordsRet = new CVTCOORDS_RET();
        public static DVC_RET _dvcRet = new DVC_RET();
        public static FURROWS_RET _furrowsRet = new FURROWS_RET();
        public static GOCVX_RET _gocvxRet = new GOCVX_RET();
        public static GRID_RET _gridRet = new GRID_RET();
        public static HELP_RET _helpRet = new HELP_RET();
        public static LIGAPTS_RET _ligaptsRet = new LIGAPTS_RET();
        public static MANAGER_RET _managerRet = new MANAGER_RET();
        public static MAPGRID_RET _mapgridRet = new MAPGRID_RET();
        public static MEMORIAL_RET _memorialRet = new MEMORIAL_RET();
        public static MIDLINES_RET _midlinesRet = new MIDLINES_RET();
        public static NUMBERING_RET _numberingRet = new NUMBERING_RET();
        public static OBSTACLES_RET _obstaclesRet = new OBSTACLES_RET();
        public static OPTIMIZATION_RET _optimizationRet = new OPTIMIZATION_RET();
        public static PARALLELISM_RET _parallelismRet = new PARALLELISM_RET();
        public static PIVOT_RET _pivotRet = new PIVOT_RET();
        public static PUBLISH_RET _publishRet = new PUBLISH_RET();
        public static RESAREAS_RET _resareasRet = new RESAREAS_RET();
        public static SCALES_RET _scalesRet = new SCALES_RET();
        public static SIMPLIFY_RET _simplifyRet = new SIMPLIFY_RET();
        public static SMOOTHING_RET _smoothingRet = new SMOOTHING_RET();
        public static SOBREP_RET _sobrepRet = new SOBREP_RET();
        public static SPACING_RET _spacingRet = new SPACING_RET();
        public static SPLIT_RET _splitRet = new SPLIT_RET();
        public static STATISTICS_RET _statisticsRet = new STATISTICS_RET();
        public static SURFACE_RET _surfaceRet = new SURFACE_RET();
        public static TEMACONT_RET _temacontRet = new TEMACONT_RET();
        public static TOOCLOSE_RET _toocloseRet = new TOOCLOSE_RET();
        public static TRIM_RET _trimRet = new TRIM_RET();
        public static TURNS_RET _turnsRet = new TURNS_RET();
        public static XJOIN_RET _xjoinRet = new XJOIN_RET();

        public static void AGE_SPLASH()
        {
            var f = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.CenterScreen, Size = new Size(360, 140), TopMost = true, ShowInTaskbar = false, BackColor = Color.FromArgb(0, 90, 40) };
            f.Controls.Add(new Label { Text = "AgEngine", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, ForeColor = Color.White, Font = new Font(FontFamily.GenericSansSerif, 20) });
            var t = new Timer { Interval = 3000 };
            t.Tick += (s, e) => { t.Dispose(); f.Close(); };
            t.Start();
            f.Show();
        }
    }
}
