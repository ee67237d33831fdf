using System.Windows.Forms;
using Microsoft.Win32;
using NetTopologySuite;
using NetTopologySuite.Geometries;
using NetTopologySuite.Index.Strtree;
using Teltano.LicenseSystem;
using VectorDraw.Actions;
using VectorDraw.Geometry;
using VectorDraw.Generics;
using VectorDraw.Professional.CommandLine;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.MathUtilities;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdTools;
using AGK_Translation_Loader;

using AGC;
using AGE;
using AGI;
using System.Data.SqlClient;
using VectorDraw.Professional.vdObjects;
using VdPro;
using VdLGC;
using VdControls;
using Teltano.Shapefile;
using Teltano.FieldData;
using AGD;
using Teltano.Utils;

namespace IxlaBex
{
 	partial class Form1
 	{

 		/// <summary>
 		/// Runs on every mouse move over the form, so anything added here must stay cheap.
 		/// </summary>
 		private void Form1_MouseMove(object sender, MouseEventArgs e) 
 		{
 		}
 	}
}
