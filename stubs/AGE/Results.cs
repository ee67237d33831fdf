// Stand-in for the result records of the maker's AGE dialogs: the values each dialog hands back
// through AGENGINE._xxxRet, with plain defaults. RETURN is a field (so the dialog's grid does not
// show it): 0 = cancelled, otherwise the action chosen (1, 2, ... as the callers test it).
using System;
using System.Collections.Generic;
using System.Drawing;

namespace AGE
{
    public class ADHERE_RET { public int RETURN; public double DMAX { get; set; } = 5; }
    public class AEC_RET { public int RETURN; public double HText { get; set; } = 5; public bool CriarPol { get; set; } }
    public class ANIMATION_RET
    {
        public int RETURN;
        public string VEHICLE { get; set; } = "---";
        public double WIDTH { get; set; } = 12;
        public double STEP { get; set; } = 1;
        public int SPEED { get; set; } = 20;
        public bool GAPS { get; set; }
        public bool NOANIMATION { get; set; }
        public bool FILL { get; set; } = true;
        public bool FILLGAPS { get; set; }
        public bool TRACKS { get; set; } = true;
    }
    public class BEZIER_RET
    {
        public int RETURN;
        public string OPERATION { get; set; } = "b";
        public double BEZIER { get; set; } = 0.5;
        public double DENSIFY { get; set; } = 1;
        public double SIMPLIFY { get; set; } = 0.05;
        public bool DELETE { get; set; }
        public bool METHOD { get; set; }
        public bool CONTROLSPC { get; set; }
        public double VTXSPC { get; set; } = 1;
    }
    public class BOUNDARIES_RET { public int RETURN; public bool HOLES { get; set; } public double MAXD { get; set; } = 1; }
    public class BREAK_RET
    {
        public int RETURN;
        public string Criterio { get; set; } = "Distancia";
        public double Distancia { get; set; } = 100;
        public int Vertices { get; set; } = 10;
        public double Angulo { get; set; } = 45;
        public string Round { get; set; } = "";
    }
    public class BREAXTEND_RET { public int RETURN; public double MINANG { get; set; } = 30; public double MINLEN { get; set; } = 10; public double MEDEXT { get; set; } = 10; }
    public class BRUSHES_RET { public int RETURN; public string NAME { get; set; } = "0"; public Color COLOR { get; set; } = Color.White; public bool CLOSEDONLY { get; set; } }
    public class BUFFER_RET { public int RETURN; public double MedBuffer { get; set; } = 10; public bool Unir { get; set; } = true; }
    public class CLASSIFICATION_RET
    {
        public string Client { get; set; } = "";
        public string Farm { get; set; } = "";
        public string Field { get; set; } = "";
        public string Group { get; set; } = "";
        public bool b_CFT { get; set; }
        public bool b_Type { get; set; }
        public bool b_Group { get; set; }
    }
    public class COORDINATES_RET { public int RETURN; public string CoordKMLFile { get; set; } = ""; }
    public class CROSSINGANG_RET
    {
        public int RETURN;
        public double IDEANG { get; set; } = 90;
        public double TOL { get; set; } = 10;
        public double TOLHIG { get; set; } = 5;
        public double TOLLOW { get; set; } = 5;
        public bool ISSUES { get; set; } = true;
        public bool REFERENCE { get; set; }
    }
    public class CVTCOORDS_RET { public int RETURN; public int CSYS_ORI { get; set; } = 4326; public int CSYS_NEW { get; set; } = 4326; }
    public class DVC_RET { public int RETURN; public bool MANUAL { get; set; } public double AREALVO { get; set; } = 10; }
    public class FURROWS_RET
    {
        public int RETURN;
        public double FurrowsSpc { get; set; } = 1.5;
        public bool CropIncluded { get; set; }
        public int CropQtdLin { get; set; } = 2;
        public double CropSpc { get; set; } = 0.5;
        public double MinVertSpc { get; set; } = 1;
        public double CarrSpc { get; set; } = 3;
        public bool Round { get; set; }
        public bool Confirm { get; set; }
        public int Alignment { get; set; }
        public bool AdjOnly { get; set; }
        public double CrossRoadWidth { get; set; } = 6;
        public bool Indent { get; set; }
        public int HeadLandsQtdLin { get; set; } = 2;
    }
    public class GOCVX_RET { public int RETURN; public double WIDTH { get; set; } = 12; }
    public class GRID_RET { public int RETURN; public bool CUT { get; set; } = true; public double D { get; set; } = 100; public string OQDES { get; set; } = "0"; }
    public class HELP_RET { }
    public class LIGAPTS_RET
    {
        public int RETURN;
        public bool DESLINHA { get; set; } = true;
        public bool DESCOTA { get; set; }
        public string CRITERIO { get; set; } = "P";
        public double MAXDIS { get; set; } = 50;
        public double MINANG { get; set; } = 30;
    }
    public class MANAGER_RET { public int RETURN; public string SAFRA { get; set; } = DateTime.Now.Year.ToString(); public List<string> FILES { get; set; } = new List<string>(); }
    public class MAPGRID_RET { public int RETURN; public double DX { get; set; } = 100; public double DY { get; set; } = 100; public double HT { get; set; } = 5; }
    public class MEMORIAL_RET { public int RETURN; public List<List<string>> DADOS { get; set; } = new List<List<string>>(); public List<double> ORIGEM { get; set; } = new List<double> { 0, 0 }; }
    public class MIDLINES_RET { public int RETURN; public double DIST { get; set; } = 10; }
    public class NUMBERING_RET { public int RETURN; public int NroInicial { get; set; } = 1; public string UniArea { get; set; } = "ha"; }
    public class OBSTACLES_RET
    {
        public int RETURN;
        public double AFA { get; set; } = 5;
        public double RAIO { get; set; } = 6;
        public bool INTER { get; set; }
        public bool VOLTA { get; set; } = true;
        public bool LADO { get; set; }
        public bool SELECIONAR { get; set; }
    }
    public class OPTIMIZATION_RET { public int RETURN; public double ESP { get; set; } = 12; public double DV { get; set; } = 1; }
    public class PARALLELISM_RET { public int RETURN; public double MIN { get; set; } = 1.4; public double MAX { get; set; } = 1.6; }
    public class PIVOT_RET { public int RETURN; public string RODADOS { get; set; } = "50,100,150"; }
    public class PUBLISH_RET { public int RETURN; public bool SIMPLIFICAR { get; set; } = true; }
    public class RESAREAS_RET { public int RETURN; public bool TOTAL { get; set; } = true; public string TITULO { get; set; } = "Areas"; }
    public class SCALES_RET { public int RETURN; public double Scale { get; set; } = 1000; }
    public class SIMPLIFY_RET { public int RETURN; public double TOL { get; set; } = 0.1; public bool KEEP { get; set; } }
    public class SMOOTHING_RET
    {
        public int RETURN;
        public double SpaceSamples { get; set; } = 5;
        public double MinSpace { get; set; } = 1;
        public double MaxSpace { get; set; } = 10;
        public double IncludedAng { get; set; } = 160;
        public double TurningRadius { get; set; } = 6;
        public bool DeleteLines { get; set; }
        public bool SmoothRegions { get; set; }
    }
    public class SOBREP_RET { public int RETURN; public bool MULTI { get; set; } }
    public class SPACING_RET { public int RETURN; public double SpacingMin { get; set; } = 1; public double SpacingMax { get; set; } = 2; }
    public class SPLIT_RET { public int RETURN; public double AREA { get; set; } public bool HASROAD { get; set; } public double ROADW { get; set; } = 6; }
    public class STATISTICS_RET { public int RETURN; }
    public class SURFACE_RET { public int RETURN; public double DV { get; set; } = 1; public double MAXSZ { get; set; } = 50; }
    public class TEMACONT_RET
    {
        public int RETURN;
        public string FAIXAS { get; set; } = "100,200,500";
        public List<List<int>> CORES { get; set; } = new List<List<int>> { new List<int> { 0, 255, 0 }, new List<int> { 255, 255, 0 }, new List<int> { 255, 128, 0 }, new List<int> { 255, 0, 0 } };
    }
    public class TOOCLOSE_RET { public int RETURN; public double DISTANCE { get; set; } = 1; public bool CUTSEGMENTS { get; set; } }
    public class TRIM_RET { public int RETURN; public int TIPO { get; set; } public double MAXDIST { get; set; } = 10; public bool JUSTCLOSED { get; set; } = true; }
    public class TURNS_RET
    {
        public int RETURN;
        public double RG { get; set; } = 6;
        public double AFA { get; set; } = 3;
        public double ESPV { get; set; } = 1;
        public int STEP { get; set; } = 1;
        public bool JOIN { get; set; } = true;
        public bool DEL { get; set; }
        public int PAT { get; set; }
        public bool SNA { get; set; }
        public bool M135 { get; set; }
    }
    public class XJOIN_RET
    {
        public int RETURN;
        public bool ENDPS { get; set; } = true;
        public bool CROSS { get; set; }
        public double E_DIS { get; set; } = 10;
        public double E_ANG { get; set; } = 30;
        public double C_DIS { get; set; } = 10;
    }
}
