/*
 * Toolbar commands that read picked CAD polylines or points, run a geometry routine from AGENGINE
 * on them, and write the results back into the drawing. Every handler follows the same frame: a
 * login check, then buttonHelpLink and commandInit, then the work inside a try block. Any
 * exception is shown in a message box, and commandEnd runs in the finally block. Polyline vertices
 * become NetTopologySuite coordinates, and a closed polyline gets its first vertex repeated at the
 * end. The handlers share doc, activeVdControl and the layer constants. getSelectedDistance lets
 * the short-line command take its threshold from two picked points.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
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
using System.Data;
using System.Data.SqlClient;
using VectorDraw.Professional.vdObjects;
using Teltano.Shapefile;
using Teltano.FieldData;
using Teltano.Utils;

namespace IxlaBex
{
	public partial class Form1 : Form
	{
		// projeto OBDEFEN: sum button
		void sumStripButton_Click(object sender, EventArgs e)
		{
			// A failed login returns before commandInit, so commandEnd is not called for that
			// click.
			if (!verifyLogin(true))
				return;
			
			buttonHelpLink("GOSUM");
			commandInit("GOSUM", true, true, false, true, sender);
			// Early returns inside this try still pass through finally, so commandEnd balances
			// commandInit on every path after it.
			try {
				vdLayer LAY_REF = criaLayer(LAY_FIELDS, false, FIELDS_COLOR);
				
				// Substring(1) drops the first character of the translated prompt text before it
				// is shown.
				vdSelection SEL_POL_LINES = cmdSelection(I18n.TXT("@AGENGINE_039").Substring(1), "USER");
				if (SEL_POL_LINES == null || SEL_POL_LINES.Count < 1)
					return;
				List<List<NetTopologySuite.Geometries.Coordinate>> LISTFECHA = new List<List<NetTopologySuite.Geometries.Coordinate>>();
				
				for (int i = 0; i < SEL_POL_LINES.Count; i++) {
					// The exact runtime type name is compared, so other entity types, and any type
					// derived from vdPolyline, are skipped.
					if (SEL_POL_LINES[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline") {
						vdPolyline tmp_pl = SEL_POL_LINES[i] as vdPolyline;
						List<NetTopologySuite.Geometries.Coordinate> tmp_l = new List<NetTopologySuite.Geometries.Coordinate>();
						for (int j = 0; j < tmp_pl.VertexList.Count; j++) tmp_l.Add(new NetTopologySuite.Geometries.Coordinate(tmp_pl.VertexList[j].x, tmp_pl.VertexList[j].y));
						// Repeating the first vertex closes the ring for closed polylines; open
						// polylines are passed with their vertices as they are.
						if (tmp_pl.Flag == VdConstPlineFlag.vdPLineFlagClosed) tmp_l.Add(tmp_l[0]);
						LISTFECHA.Add(tmp_l);
					}
				}
				
				// Only the last value of the returned list is shown. For example, 25000 m² becomes
				// 25000 / 10000 = 2.5, formatted as "2.50".
				List<double> AREA = AGENGINE.AGE_SUM_AREAS(LISTFECHA);
				string AREA_HA = (AREA.Last() / 10000.0).ToString("0.00");	// converte de m2 para ha (10.000m2 = 1ha)

				// The table gets a single row with one cell: the hectare figure followed by " ha".
				List<List<string>> LIST_INFO = new List<List<string>>
				{
				    new List<string> { AREA_HA + " ha" }
				};
				
				generateTable(null, I18n.TXT("@AGENGINE_040"), 30, 10, 3.0, new List<string>(), new List<double> { 30 }, 30, 0.0, LIST_INFO, 10.0, 3.0, new List<List<string>>(), 0.0, 0.0, new List<double> { 30 }, new List<Color>(), true, "GOSUM");
			} catch (Exception ex) {
				MessageBox.Show(ex.ToString(), I18n.TXT("@OBDEFEN_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			} finally {
				commandEnd(74, true, true, true, true, sender);
			}
		}
		
		// projeto OBDEFEN: centroide button
		void centroidStripButton_Click(object sender, EventArgs e)
		{
			if (!verifyLogin(true))
				return;
			
			buttonHelpLink("GOCEN");
			commandInit("GOCEN", true, true, false, true, sender);
			try {
				vdLayer LAY_REF = criaLayer(LAY_FIELDS, false, FIELDS_COLOR);
				
				vdSelection SEL_POL_LINES = cmdSelection(I18n.TXT("@AGENGINE_039").Substring(1), "USER");
				if (SEL_POL_LINES == null || SEL_POL_LINES.Count < 1)
					return;
				for (int i = 0; i < SEL_POL_LINES.Count; i++) {
					if (SEL_POL_LINES[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline") {
						vdPolyline tmp_pl = SEL_POL_LINES[i] as vdPolyline;
						List<NetTopologySuite.Geometries.Coordinate> tmp_l = new List<NetTopologySuite.Geometries.Coordinate>();
						for (int j = 0; j < tmp_pl.VertexList.Count; j++) tmp_l.Add(new NetTopologySuite.Geometries.Coordinate(tmp_pl.VertexList[j].x, tmp_pl.VertexList[j].y));
						if (tmp_pl.Flag == VdConstPlineFlag.vdPLineFlagClosed) tmp_l.Add(tmp_l[0]);
						// Unlike the sum command, each polyline is handled on its own, giving one
						// centroid per polyline.
						NetTopologySuite.Geometries.Coordinate CENTROID = AGENGINE.AGE_CENTROID(tmp_l);
						
						vdPoint tmp_pt = new vdPoint();
						// The new point is tied to the active document without registering it and
						// takes the document's defaults before it is added to the active layout.
						tmp_pt.SetUnRegisterDocument(activeVdControl.FrameControl.BaseControl.ActiveDocument);
						tmp_pt.setDocumentDefaults();
						tmp_pt.InsertionPoint.x = CENTROID.X;
						tmp_pt.InsertionPoint.y = CENTROID.Y;
						tmp_pt.InsertionPoint.z = 0;
						activeVdControl.FrameControl.BaseControl.ActiveDocument.ActiveLayOut.Entities.AddItem(tmp_pt);
					}
				}
				// One regen after the loop redraws all new points at once.
				doc.CommandAction.RegenAll();
			} catch (Exception ex) {
				MessageBox.Show(ex.ToString(), I18n.TXT("@OBDEFEN_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			} finally {
				commandEnd(75, true, true, true, true, sender);
			}
		}
		
		// projeto OBDEFEN: amostragemStripButton button
		void amostragemStripButton_Click(object sender, EventArgs e)
		{
			if (!verifyLogin(true))
				return;
			
			buttonHelpLink("GOAMO");
			commandInit("GOAMO", true, true, false, true, sender);
			try {
				vdSelection sel = cmdSelection(I18n.TXT("@AGENGINE_044").Substring(1), "USER");
				if (sel == null || sel.Count < 1)
					return;

				int DIST = 10;
				// The reply must parse as an integer. Text such as "2.5" fails TryParse and the
				// command stops.
				string tmp_p = AGENGINE.AGE_PROMPT("N", I18n.TXT("@SURFACE_btnCriar"), I18n.TXT("@AGENGINE_045"), 0, 1.0, 100000000, 10, false);
				bool SUCC = int.TryParse(tmp_p, out DIST);

				// The prompt and tooltip are cleared before the validity check, so they are reset
				// even when the command stops here.
				doc.ToolTipText = "";
				doc.Prompt(I18n.TXT("@OBDEFEN_string23"));
				if (!SUCC || DIST < 1)
					return;

				Cursor.Current = Cursors.WaitCursor;
				for (int i = 0; i < sel.Count; i++) {
					// i counts every selected item, including non-point entities, so those still
					// move the sampling position forward.
					if (sel[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPoint") {
						int RESTO = 0;
						// Only items whose 1-based position divides evenly by DIST are kept. With
						// DIST = 3 and six points, positions 3 and 6 survive and the other four
						// are marked deleted.
						int QUOC = Math.DivRem(i + 1, DIST, out RESTO);
						if (RESTO != 0) {
							vdPoint tmp_vx = sel[i] as vdPoint;
							if (tmp_vx != null) {
								tmp_vx.Deleted = true;
							}
						}
					}
				}
				Cursor.Current = Cursors.Default;
				doc.CommandAction.RegenAll();
			} catch (Exception ex) {
				MessageBox.Show(ex.ToString(), I18n.TXT("@OBDEFEN_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			} finally {
				commandEnd(76, true, true, true, true, sender);
			}
		}
		
		// projeto OBDEFEN: delsmall button
		void delsmallStripButton_Click(object sender, EventArgs e)
		{
			if (!verifyLogin(true))
				return;
			
			buttonHelpLink("GOSMA");
			commandInit("GOSMA", true, true, false, true, sender);
			try {
				vdSelection sel = cmdSelection(I18n.TXT("@OBDEFEN_string4").Substring(1), "USER");
				if (sel == null || sel.Count < 1)
					return;
				
				double DIST = 10.0;
				string tmp_p = AGENGINE.AGE_PROMPT("N", I18n.TXT("@AGENGINE_043").Substring(1), I18n.TXT("@OBDEFEN_string53"), 4, 10.0, 100000000, 10.0, true);
				// An empty reply ends the command with nothing changed.
				if (tmp_p == "") {
					return;
				} else if (tmp_p == "VOLTAR") {
					// A "VOLTAR" reply takes the distance from two picked points, and any result
					// at or below 10 is raised to 10. For example, a picked length of 6 becomes
					// 10.
					DIST = getSelectedDistance(DIST, "10.0000");
					if (DIST <= 10) DIST = 10;
				} else {
					DIST = Convert.ToDouble(tmp_p);
					bool SUCC = Double.TryParse(tmp_p, out DIST);
					// The typed distance is kept to four decimals, so 12.345678 becomes 12.3457.
					DIST = Math.Round(DIST, 4);
				}

				Cursor.Current = Cursors.WaitCursor;
				List<int> TMP_DEL = new List<int>();
				// The document's current grip selection is read before the loop, and the short
				// lines found are added to it afterwards.
				vdSelection GRIPSEL = doc.GetGripSelection();
				vdSelection SHORT_SEL = new vdSelection();
				for (int i = 0; i < sel.Count; i++) {
					if (sel[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline") {
						vdPolyline tmp_pl = sel[i] as vdPolyline;
						if (tmp_pl != null) { // segurança
							List<NetTopologySuite.Geometries.Coordinate> tmp_l = new List<NetTopologySuite.Geometries.Coordinate>();
							for (int j = 0; j < tmp_pl.VertexList.Count; j++)
								tmp_l.Add(new NetTopologySuite.Geometries.Coordinate(tmp_pl.VertexList[j].x, tmp_pl.VertexList[j].y));
							if (tmp_pl.Flag == VdConstPlineFlag.vdPLineFlagClosed) tmp_l.Add(tmp_l[0]);
							// Short polylines show grips and are collected. All other picked
							// polylines have their grips hidden, so only the short ones stand out.
							if (AGENGINE.AGE_IS_LINE_SHORT(tmp_l, DIST)) {
								tmp_pl.ShowGrips = true;
								SHORT_SEL.Add(tmp_pl);
							} else {
								tmp_pl.ShowGrips = false;
							}
						}
					}
				}

				activeVdControl.FrameControl.vdGrid.SelectedObject = activeVdControl.ActiveDocument;
				// The grid's change handler is attached only while the short lines are added to
				// the grip selection, then detached.
				activeVdControl.FrameControl.vdGrid.SelectedObjectChange += VdGrid_SelectedObjectChange;
				GRIPSEL.AddRange(SHORT_SEL);
				activeVdControl.FrameControl.vdGrid.SelectedObjectChange -= VdGrid_SelectedObjectChange;
				GRIPSEL.ShowGrips();
				// The property grid shows the grip selection when it holds anything; otherwise it
				// shows the document.
				if (GRIPSEL != null && GRIPSEL.Count > 0) activeVdControl.FrameControl.vdGrid.SelectedObject = GRIPSEL; else activeVdControl.FrameControl.vdGrid.SelectedObject = activeVdControl.ActiveDocument;
				activeVdControl.FrameControl.vdGrid.RefreshGrid();
				Cursor.Current = Cursors.Default;
				doc.CommandAction.RegenAll();
			} catch (Exception ex) {
				MessageBox.Show(ex.ToString(), I18n.TXT("@OBDEFEN_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			} finally {
				// Unlike the other commands, this one passes false for the first two flags.
				commandEnd(77, false, false, true, true, sender);
			}
		}
		
		// EXTRAI DISTANCIA SELECIONADA
		double getSelectedDistance(double DIST, string MinValue)
		{
  			// The prompt and tooltip show MinValue as the value in angle brackets.
  			doc.Prompt(I18n.TXT("@AGENGINE_043").Substring(1) + " <" + MinValue + ">:");
  			doc.ToolTipText = I18n.TXT("@AGENGINE_043").Substring(1) + " <" + MinValue + ">:";
			gPoint userpoint1;
			// If the first pick is cancelled or gives no point, the DIST passed in is returned
			// unchanged.
			StatusCode statregen1 = doc.ActionUtility.getUserPoint(out userpoint1);
			doc.Prompt(I18n.TXT("@OBDEFEN_string23"));
			doc.ToolTipText = "";
 			if (statregen1 == StatusCode.Cancel || userpoint1 == null) return DIST;
 			// The first point is kept in the userpointOne field before the second pick starts.
 			userpointOne = userpoint1;
  			
 			doc.Prompt(I18n.TXT("@OBDEFEN_string26"));
 			// VdProControl1_ChangeCoord is attached only during the rubber-band pick from the
 			// first point and detached right after.
 			activeVdControl.ChangeCoord += VdProControl1_ChangeCoord;
 			gPoint userpoint2 = (gPoint)doc.ActionUtility.getUserRefPointLine(userpoint1);
 			doc.Prompt(I18n.TXT("@OBDEFEN_string23"));
 			doc.ToolTipText = "";
 			activeVdControl.ChangeCoord -= VdProControl1_ChangeCoord;
 			if (userpoint1 == null || userpoint2 == null) return DIST;
 			// Distance2D ignores z, so picks at (0,0) and (3,4) give 5.
 			DIST = gPoint.Distance2D(userpoint1, userpoint2);
 			return DIST;
		}

		// projeto OBDEFEN: divPolygon button
		void splitPolygonStripButton_Click(object sender, EventArgs e)
		{
			if (!verifyLogin(true))
				return;
			
			buttonHelpLink("GODIV");
			commandInit("GODIV", true, true, false, true, sender);
			try {
				// projeto OBDEFEN: divisor gleba
				bool RET_OU_INT = true;	// RET_OU_INT = RETANGULO OU INTERPOLACAO
				bool DEL_LIN = false;	// DEL_LIN = DELETA LINHA DE REFERENCIA
				double INTERP_RESOLUTION = 0.010;	// SENSIBILIDADE DAS FEATURES EXTRAIDAS DA INTERPOLACAO
				
				vdLayer LAY_ORIGINAL = criaLayer(LAY_FIELDS, false, FIELDS_COLOR);	// altera para a camada preferida
				vdLayer LAY_SPLITTER = criaLayer(LAY_GUIDELINES, false, GUIDELINES_COLOR);	// camada para salvar os divisores de área
				
				// Every layer except the original one is locked during the first pick, so the
				// polygons come from that layer. All layers are then unlocked before the splitter
				// pick.
				for (int i=0;i<doc.Layers.Count;i++) doc.Layers[i].Lock = true;	// bloqueia todas
				LAY_ORIGINAL.Lock = false;	// desbloqueia a camada original
				doc.Redraw(true);
				vdSelection SEL_POL_ORI = cmdSelection(I18n.TXT("@AGENGINE_039").Substring(1), "USER");
				for (int i=0;i<doc.Layers.Count;i++) doc.Layers[i].Lock = false;	// desbloqueia todas
				doc.Redraw(true);
				if (SEL_POL_ORI == null || SEL_POL_ORI.Count < 1)
					return;
				
				vdSelection SEL_POL_SPL = cmdSelection(I18n.TXT("@OBDEFEN_string3").Substring(1), "USER");
				if (SEL_POL_SPL == null || SEL_POL_SPL.Count < 1)
					return;
				Cursor.Current = Cursors.WaitCursor;
				
				List<NetTopologySuite.Geometries.MultiPolygon> TMP_MAL = new List<NetTopologySuite.Geometries.MultiPolygon>();
				for (int i = 0; i < SEL_POL_ORI.Count; i++) {
					if (SEL_POL_ORI.GetType().ToString() != "VectorDraw.Professional.vdFigures.vdPolyline") {
						vdPolyline tmp_pl = SEL_POL_ORI[i] as vdPolyline;
						List<List<NetTopologySuite.Geometries.Coordinate>> TMP_POL = new List<List<NetTopologySuite.Geometries.Coordinate>>();
						// Only closed polylines become polygons, and each one is wrapped in its
						// own MultiPolygon.
						if (tmp_pl != null && tmp_pl.Flag == VdConstPlineFlag.vdPLineFlagClosed) {
							List<NetTopologySuite.Geometries.Coordinate> TMP_COO = new List<NetTopologySuite.Geometries.Coordinate>();
							for (int j = 0; j < tmp_pl.VertexList.Count; j++) TMP_COO.Add(new NetTopologySuite.Geometries.Coordinate(tmp_pl.VertexList[j].x, tmp_pl.VertexList[j].y));
							TMP_COO.Add(TMP_COO[0]);
							// A ring is added only when the closed list has more than two
							// coordinates; otherwise AGE_MPOLYGON gets an empty list.
							if (TMP_COO.Count > 2) TMP_POL.Add(TMP_COO);
							NetTopologySuite.Geometries.MultiPolygon TMP_MUL = AGENGINE.AGE_MPOLYGON(TMP_POL);
							TMP_MAL.Add(TMP_MUL);
						}
					}
				}
				
				List<NetTopologySuite.Geometries.LineString> TMP_LSS = new List<NetTopologySuite.Geometries.LineString>();
				for (int i = 0; i < SEL_POL_SPL.Count; i++) {
					if (SEL_POL_SPL.GetType().ToString() != "VectorDraw.Professional.vdFigures.vdPolyline") {
						vdPolyline tmp_pl = SEL_POL_SPL[i] as vdPolyline;
						List<List<NetTopologySuite.Geometries.Coordinate>> TMP_POL = new List<List<NetTopologySuite.Geometries.Coordinate>>();
						if (tmp_pl != null) {
							List<NetTopologySuite.Geometries.Coordinate> tmp_l = new List<NetTopologySuite.Geometries.Coordinate>();
							for (int j = 0; j < tmp_pl.VertexList.Count; j++) tmp_l.Add(new NetTopologySuite.Geometries.Coordinate(tmp_pl.VertexList[j].x, tmp_pl.VertexList[j].y));
							// Splitter lines are passed open, with no closing vertex added.
							NetTopologySuite.Geometries.LineString TMP_LIN = AGENGINE.AGE_LINESTRING(tmp_l);
							TMP_LSS.Add(TMP_LIN);
						}
						// DEL_LIN is false, so the picked splitter lines stay in the drawing.
						if (DEL_LIN) tmp_pl.Deleted = true;
					}
				}

				(List<List<NetTopologySuite.Geometries.Coordinate>> PASS_B, List<List<NetTopologySuite.Geometries.Coordinate>> PASS_L) = AGENGINE.AGE_ROAD(TMP_MAL, TMP_LSS, INTERP_RESOLUTION);

				// The question is asked once and its answer applies to every piece in PASS_B. The
				// pieces are added with flag 1, while PASS_L lines go to the splitter layer with
				// flag 0.
				DialogResult dialogResult = MessageBox.Show(I18n.TXT("@GODIV_string1"),I18n.TXT("@GODIV_string2"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				vdLayer LAY_ZERO = doc.Layers.FindName("0");	// evita no cad os poligonos do divisor cortarem o original
				foreach (List<NetTopologySuite.Geometries.Coordinate> WORK_LST in PASS_B) {
					// Because RET_OU_INT is true, where each piece goes depends only on the dialog
					// answer.
					if (RET_OU_INT) {
						if (dialogResult == DialogResult.Yes) addPolyline(WORK_LST, LAY_ZERO, 1); else addPolyline(WORK_LST, LAY_ORIGINAL, 1);
					} else {
						addPolyline(WORK_LST, LAY_ORIGINAL, 1);
						for (int i = 0; i < SEL_POL_ORI.Count; i++) {
							if (SEL_POL_ORI.GetType().ToString() != "VectorDraw.Professional.vdFigures.vdPolyline") {
								vdPolyline tmp_pl = SEL_POL_ORI[i] as vdPolyline;
								if (tmp_pl != null) tmp_pl.Deleted = true;
							}
						}
					}
				}
				
				foreach (List<NetTopologySuite.Geometries.Coordinate> WORK_LIN in PASS_L) {
					addPolyline(WORK_LIN, LAY_SPLITTER, 0);
				}
				
				Cursor.Current = Cursors.Default;				
				doc.CommandAction.RegenAll();
			} catch (Exception ex) {
				MessageBox.Show(ex.ToString(), I18n.TXT("@OBDEFEN_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			} finally {
				commandEnd(78, true, true, true, true, sender);
			}
		}

		// projeto OBDEFEN: extendLines button
		void extendLinesStripButton_Click(object sender, EventArgs e)
		{
			if (!verifyLogin(true))
				return;
			
			buttonHelpLink("GOEXT");
			commandInit("GOEXT", true, true, false, true, sender);
			try {
				vdLayer LAY_EXT = criaLayer(LAY_GUIDELINES, false, GUIDELINES_COLOR);
				
				// Only the guideline layer stays unlocked during the pick, so the selection works
				// on guideline entities.
				for (int i=0;i<doc.Layers.Count;i++) doc.Layers[i].Lock = true;	// bloqueia todas
				LAY_EXT.Lock = false;	// desbloqueia a camada das linhas guia
				vdSelection sel = cmdSelection(I18n.TXT("@AGENGINE_037").Substring(1), "USER");
				for (int i=0;i<doc.Layers.Count;i++) doc.Layers[i].Lock = false;	// desbloqueia todas
				if (sel == null || sel.Count < 1)
					return;
				
				// recuperar os valores armazenados em cache local
				const string PATH_REG = @"SOFTWARE\Teltano\AgEngine";
				// The default of 10.0 is used when the key or the value is missing.
				double ULT_25 = 10.0;
				try {
					using (RegistryKey key = Registry.CurrentUser.OpenSubKey(PATH_REG)) {
						if (key != null) {
							object o25 = key.GetValue(@"EXT_01");
							// Only string values are parsed. A stored string that fails to parse
							// leaves ULT_25 at 0, because TryParse sets its out value to 0 on
							// failure.
							if (o25 != null && o25 is string) {
								bool teste25 = Double.TryParse(o25.ToString(), out ULT_25);
							}
						}
					}
				} catch (Exception ex) {
					// A registry error is reported but does not stop the command.
					MessageBox.Show(ex.ToString(), I18n.TXT("@OBDEFEN_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				
				double DIST = 10.0;
				// Substring(1, Length - 3) drops the first character and the last two characters
				// of the translated text. The last stored extension is offered as the default.
				string tmp_p = AGENGINE.AGE_PROMPT("N", I18n.TXT("@AGENGINE_046").Substring(1, I18n.TXT("@AGENGINE_046").Length - 3), I18n.TXT("@0176_$003"), 2, 0.01, 100000000, ULT_25, false);
				bool SUCC = Double.TryParse(tmp_p, out DIST);

				doc.ToolTipText = "";
				doc.Prompt(I18n.TXT("@OBDEFEN_string23"));
				doc.CommandAction.RegenAll();
				// The reply must be a number of at least 0.010; otherwise the command stops with
				// the lines untouched.
				if (!SUCC || DIST < 0.010)
					return;
				
				// salvar o ultimo valor de extensao
				try {
					if (tmp_p != "") {
						// OpenSubKey with write access does not create a missing key, so the value
						// is saved only when the key already exists. The raw reply text is stored,
						// not the parsed number.
						using (RegistryKey key = Registry.CurrentUser.OpenSubKey(PATH_REG, true)) {
							if (key != null) {
								key.SetValue(@"EXT_01", tmp_p);
							}
						}
					}
				} catch (Exception ex) {
					MessageBox.Show(ex.ToString(), I18n.TXT("@OBDEFEN_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				
				doc.Prompt(I18n.TXT("@AGENGINE_047").Substring(1));
				doc.ToolTipText = I18n.TXT("@AGENGINE_047").Substring(1);
				gPoint userpoint1;
				// The picked point is passed to AGE_EXTEND_CURVE for every line. Cancelling here
				// leaves all lines unchanged.
				StatusCode statregen1 = doc.ActionUtility.getUserPoint(out userpoint1);
				doc.Prompt(I18n.TXT("@OBDEFEN_string23"));
				doc.ToolTipText = "";
				if (statregen1 == StatusCode.Cancel || userpoint1 == null) return;
				
				Cursor.Current = Cursors.WaitCursor;
				for (int i = 0; i < sel.Count; i++) {
					if (sel[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline") {
						vdPolyline tmp_pl = sel[i] as vdPolyline;
						if (tmp_pl != null) { // segurança
							// The layer is read before deletion so the extended line replaces the
							// original on the same layer.
							vdLayer tmp_la = tmp_pl.Layer;
							List<NetTopologySuite.Geometries.Coordinate> tmp_l = new List<NetTopologySuite.Geometries.Coordinate>();
							for (int j = 0; j < tmp_pl.VertexList.Count; j++)
								tmp_l.Add(new NetTopologySuite.Geometries.Coordinate(tmp_pl.VertexList[j].x, tmp_pl.VertexList[j].y));
							// At least two vertices are needed for the curve to have an end
							// segment. Vertices are taken as stored, with no closing vertex added
							// even for closed polylines.
							if (tmp_l.Count > 1) {
								List<NetTopologySuite.Geometries.Coordinate> tmp_r = AGE.AGENGINE.AGE_EXTEND_CURVE(tmp_l, DIST, new NetTopologySuite.Geometries.Coordinate(userpoint1.x, userpoint1.y));
								// Each original polyline is marked deleted and a new one is built
								// from the returned coordinates.
								tmp_pl.Deleted = true;	// deleta a linha original
								addPolyline(tmp_r, tmp_la, 0);	// inclui a linha extendida
							}
						}
					}
				}
				Cursor.Current = Cursors.Default;
				doc.CommandAction.RegenAll();
			} catch (Exception ex) {
				MessageBox.Show(ex.ToString(), I18n.TXT("@OBDEFEN_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			} finally {
				commandEnd(79, true, true, true, true, sender);
			}
		}
	}
}
