/*
 * Part of Form1 holding its mouse-move handler, whose body is empty, so moving the mouse over the
 * form runs no code here.
 */
using System.Windows.Forms;
using Microsoft.Win32;
using NetTopologySuite;
using NetTopologySuite.Geometries;
using NetTopologySuite.Index.Strtree;
using VectorDraw.Actions;
using VectorDraw.Geometry;
using VectorDraw.Generics;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;
using AGK_Translation_Loader;

using AGE;
using System.Data.SqlClient;
using VectorDraw.Professional.vdObjects;
using Teltano.Shapefile;
using Teltano.FieldData;
using Teltano.Utils;

namespace IxlaBex
{
 	partial class Form1
 	{

 		private void Form1_MouseMove(object sender, MouseEventArgs e) 
 		{
 		}
 	}
}
