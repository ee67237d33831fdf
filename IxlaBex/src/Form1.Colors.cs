using System.Windows.Forms;


using VectorDraw.Professional.vdObjects;
using VectorDraw.Geometry;


namespace IxlaBex
{
	public partial class Form1 : Form
	{
		/// <summary>
		/// Colours shared by the commands: fields for outlines, guidelines for dividers and
		/// extended lines.
		/// </summary>
		public static System.Drawing.Color GUIDELINES_COLOR;
		public static System.Drawing.Color FIELDS_COLOR;
	}
}
