using System.Windows.Forms;


using VectorDraw.Professional.vdObjects;
using VectorDraw.Geometry;


namespace IxlaBex
{
	public partial class Form1 : Form
	{
		vdDocument doc;
		/// <summary>
		/// Holds the first point picked in getSelectedDistance, so the ChangeCoord handler can see
		/// it while the second point is picked.
		/// </summary>
		gPoint userpointOne;
		
		Button GOAMO;
		Button GODIV;
		Button GOSMA;
		Button GOEXT;
		Button GOSUM;
		Button GOCEN;
			
		/// <summary>
		/// Layer names and colours shared by the commands: fields for outlines, guidelines for
		/// dividers and extended lines.
		/// </summary>
		public static string LAY_GUIDELINES;
		public static string LAY_FIELDS;
		
		public static System.Drawing.Color GUIDELINES_COLOR;
		public static System.Drawing.Color FIELDS_COLOR;
	}
}
