	/*
	 * Runs toolbar commands on the open CAD drawing: simplifying polylines, breaking and extending
	 * headland lines, exporting block attributes to CSV, tagging figures with a RATE extended
	 * property, and drawing a parallelism analysis with a legend table. Each click handler follows
	 * the same sequence: login check, help link, commandInit, an options dialog whose choice is
	 * read back from a static result object on AGENGINE, the work inside try, an error box in
	 * catch, and commandEnd in finally. Geometry moves between vdPolyline vertex lists and
	 * NetTopologySuite coordinate lists. Classification records in AGENGINE._CLA_DATA are keyed by
	 * figure handle strings, so a replaced figure needs its record copied by
	 * setObjectClassification.
	 */
	#region Using directives
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Windows.Forms;
	using System.IO;
	using AGK_Translation_Loader;
	using System.Linq;
	using VectorDraw.Professional.vdObjects;
	using VectorDraw.Professional.vdFigures;
	using VectorDraw.Professional.vdPrimaries;
	using VectorDraw.Geometry;
	using VectorDraw.Actions;
	using Teltano.FieldData;
	using VectorDraw.Professional.vdCollections;
	using AGInterfaces;
	using AGE;
	using VDOPEN = VectorDraw.Professional.Constants.VdConstPlineFlag;
	using ACTION = VectorDraw.Actions.VdConstAction;
	using Teltano.Shapefile;
	using APObject = AGInterfaces.Models.CLASSIFICATION_DATA.APObject;

	#endregion 

	namespace IxlaBex
	{
		/// ///////////////////////////////////////////////// ///
		/// GUI CONTROLLER                                      ///
		/// SISTEMA DE CONTROLE DE INTERFACE E OPERAÇÕES CAD    ///
		/// ///////////////////////////////////////////////// ///

		#region Start

		public partial class Form1 : System.Windows.Forms.Form
		{			

        #endregion
        #region [STMP] SIMPLIFY POLYLINES

        /// <summary>
        /// Simplify command: RETURN 1 uses the tolerance from the dialog, RETURN 2 first lets the
        /// user measure a distance in the drawing. Any other value does nothing, but commandEnd
        /// still runs from finally.
        /// </summary>
        private void simplify_polylines_Click(object sender, EventArgs e)
		 {
			// VERIFICA SE O USUARIO ESTA LOGADO
            if (verifyLogin(true) == false) return;
			// ABRE TEXTO DE AJUDA
            buttonHelpLink("GOSMP");
			// INICIA COMANDO
            commandInit("GOSMP", true, true, false, true, sender);
            try
            {
				//		FORMULARIO COM OPÇÕES		================================ //
				SIMPLIFY sp = new SIMPLIFY();
				// The dialog is modal; its choice is not taken from DialogResult but read
				// afterwards from the shared AGENGINE._simplifyRet object.
				sp.ShowDialog();
				int ret = AGENGINE._simplifyRet.RETURN;
				// TOL is copied before the switch so that simplify() already sees the dialog value
				// in case 1.
				SIMPLIFY.TOL = AGENGINE._simplifyRet.TOL;
				switch (ret)
				{	
					case 1:
						//selecionar poligonais
						// ============ SIMPIFICAR CURVAS ========================================= //
						simplify();
						break;
					case 2:
						// SELECIONAR DISTANCIA        
						SIMPLIFY.TOL = getSelectedDistance(SIMPLIFY.TOL, "0.001");
						AGENGINE._simplifyRet.TOL = SIMPLIFY.TOL;
						simplify();                        
						break;
				}	

            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
            finally
            {
				// TERMINA COMANDO
				commandEnd(stack_Return_Code.HELP_GOSMP, true, true, true, true, sender);
            }
        }
		/// <summary>
		/// Asks for a selection, and for each polyline builds a coordinate list, simplifies it with
		/// SIMPLIFY.TOL, draws the result on the same layer and colour, and moves the
		/// classification record to the new figure.
		/// </summary>
		private void simplify()
		{
			// ======================================================================================== //
			SIMPLIFY.KEEP = AGENGINE._simplifyRet.KEEP;
			// Substring(1) drops the first character of the translated prompt before it is shown.
			vdSelection pol = cmdSelection(I18n.TXT("@GOFARM_string4").Substring(1), "USER");
			// A cancelled or empty selection ends here without touching the classification file.
			if (pol == null || pol.Count<1) return;
			for (int i = 0; i < pol.Count; i++)
			{
				// The exact type-name test skips every other figure type, including classes
				// derived from vdPolyline.
				if (pol[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
				{
					vdPolyline pLine = pol[i] as vdPolyline;
                    int fl = 0;
                    // Any flag other than PlFlagOPEN gives fl = 1, but only PlFlagCLOSE gets the
                    // closing vertex appended below.
                    if (pLine.Flag == VDOPEN.PlFlagOPEN) fl = 0; else fl = 1;
                    List<NetTopologySuite.Geometries.Coordinate> linha = new List<NetTopologySuite.Geometries.Coordinate>();
					for (int n = 0; n < pLine.VertexList.Count; n++)
					{
                        linha.Add(new NetTopologySuite.Geometries.Coordinate(pLine.VertexList[n].x, pLine.VertexList[n].y));
                    }
					// For a closed line A,B,C,D the list becomes A,B,C,D,A, so the closing segment
					// is also simplified.
					if (pLine.Flag == VDOPEN.PlFlagCLOSE) linha.Add(linha[0]); // adiciona primeiro vertice no final

					linha = AGENGINE.AGE_SIMPLIFY_CURVE(linha, SIMPLIFY.TOL);
                    // A result of zero or one coordinate is dropped, and the original polyline
                    // stays in place.
                    if (linha.Count > 1) {
                        vdPolyline figSimpl = addPolyline(linha, pLine.Layer, fl, pLine.PenColor.SystemColor);
                        // The whole PenColor object is copied after creation, not only the system
                        // colour passed to addPolyline.
                        figSimpl.PenColor = pLine.PenColor;
                        // copyCoords is false so the new record stores the simplified vertices,
                        // not the old ones.
                        setObjectClassification(pLine, figSimpl, false);

						// With KEEP set, both original and simplified lines remain; the old
						// classification record is not removed in either case.
						if (!SIMPLIFY.KEEP) pLine.Deleted = true;
                    }
                }
			}
            // The classification file is rewritten once after the loop, and only if it already
            // exists on disk.
            if(File.Exists(AGENGINE.AGE_CLA_FILENAME)) AGENGINE.AGE_WRITE_CLASSIFICATION();
        }
        /// <summary>
        /// Looks up the record whose Code equals the old figure's handle; without one it does
        /// nothing. Otherwise it adds a record for the new handle carrying client, farm, field,
        /// group, type and rate. With copyCoords true the old Coords are reused; with false the new
        /// polyline's vertices (x, y, z) are used, and a non-polyline gets an empty list.
        /// </summary>
        private void setObjectClassification(vdFigure prevVdFigure, vdFigure newVdFigure, bool copyCoords = true)
        {

            APObject appObj = ((List<APObject>)AGENGINE._CLA_DATA.APObjects).Find(ob => ob.Code == prevVdFigure.Handle.ToString());

            if (appObj != null)
            {
                List<Teltano.FieldData.Point> points = new List<Teltano.FieldData.Point>();
                if (!copyCoords && newVdFigure is vdPolyline)
                {
                    var polyline = newVdFigure as vdPolyline;
                    for(int v = 0; v< polyline.VertexList.Count; v ++)
                    {
                        points.Add(new Teltano.FieldData.Point()
                        {
                            X = polyline.VertexList[v][0],
                            Y = polyline.VertexList[v][1],
                            Z = polyline.VertexList[v][2]
                        });
                    }
                }
                var newAppObj = new APObject();
                newAppObj.Code = newVdFigure.Handle.ToString();
                if(copyCoords) newAppObj.Coords = appObj.Coords;
                else newAppObj.Coords = points;
                newAppObj.Client = appObj.Client;
                newAppObj.Farm = appObj.Farm;
                newAppObj.Field = appObj.Field;
                newAppObj.Group = appObj.Group;
                newAppObj.Type = appObj.Type;
                newAppObj.Rate = appObj.Rate;

                // Each flag is true when the field is not the empty string; a null Farm therefore
                // also gives true.
                bool FAZENDAX = (newAppObj.Farm == "" ? false : true);
                bool GLEBAX = (newAppObj.Type == "" ? false : true);
                bool GRUPOX = (newAppObj.Group == "" ? false : true);
                AGENGINE.AGE_ADD_CLASSIFICATION( newAppObj, FAZENDAX, GLEBAX, GRUPOX, newAppObj.Type);
            }
        }
        #endregion

        #region [BRK] BREACK & EXTEND

        /// <summary>
        /// Break-and-extend command: RETURN 1 processes a selection automatically, RETURN 2 extends
        /// one picked polyline at user-clicked points.
        /// </summary>
        private void break_and_extend_Click(object sender, EventArgs e)
        {
		
			if (verifyLogin(true) == false) return;

			// ABRE TEXTO DE AJUDA ATRAVÉS DA CHAVE
			buttonHelpLink("GOBRX");
			
			// INICIA COMANDO
			commandInit("GOBRX", true, true, false, true, sender);

			try
			{
				BREAXTEND br = new BREAXTEND();
				br.ShowDialog();
				int ret = AGENGINE._breaxtendRet.RETURN;
				if (ret == 1)//breaxtend
				{
					// The returned layers are compared by reference below; only polylines on lay1
					// or lay2 are processed.
					vdLayer lay1 = criaLayer(AGENGINE.LAY_GUIDELINES, false, AGENGINE.RGB_GUIDELINES);
					vdLayer lay2 = criaLayer(AGENGINE.LAY_CROPLINES, false, AGENGINE.RGB_CROPLINES);
					vdLayer lay3 = criaLayer(AGENGINE.LAY_FIELDS, false, AGENGINE.RGB_FIELDS);
					double MINANG = AGENGINE._breaxtendRet.MINANG;
					double MINLEN = AGENGINE._breaxtendRet.MINLEN;
					double MEDEXT = AGENGINE._breaxtendRet.MEDEXT;
                    vdSelection plins =  cmdSelection(I18n.TXT("@BREAXTEND_string1").Substring(1),"USER"); //("Escolha as cabeceiras")
                    // A return inside try skips RegenAll but still runs commandEnd from finally.
                    if (plins == null || plins.Count < 1) return;
					List<List<NetTopologySuite.Geometries.Coordinate>> lines = new List<List<NetTopologySuite.Geometries.Coordinate>>();
					List<string> codes = new List<string>();
					for (int n = 0; n < plins.Count; n++)
					{
						if (plins[n].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
						{
							vdPolyline pLine = plins[n] as vdPolyline;
							if (pLine.Layer == lay1 || pLine.Layer == lay2)
							{
								List<NetTopologySuite.Geometries.Coordinate> ln = new List<NetTopologySuite.Geometries.Coordinate>();
								for (int i = 0; i < pLine.VertexList.Count; i++)
									ln.Add(new NetTopologySuite.Geometries.Coordinate(pLine.VertexList[i].x, pLine.VertexList[i].y));
								// The original is replaced only when the engine returns two or
								// more pieces; a single piece leaves it unchanged.
								List<List<NetTopologySuite.Geometries.Coordinate>> eCabecs = AGENGINE.AGE_EXTEND_HEADLANDS(ln, MINANG, MINLEN, MEDEXT);
								if (eCabecs.Count > 1)
								{
									foreach (var eln in eCabecs)
										if (eln.Count > 1)
											addPolyline(eln, pLine.Layer, 0);
									pLine.Deleted = true;
								}
							}
						}
					}
				}
				else if (ret == 2)
				{
					double MEDEXT = AGENGINE._breaxtendRet.MEDEXT;
					vdPolyline pLine = new vdPolyline();
					// Repeats until a polyline is picked; picking another figure type just prompts
					// again.
					while (true)
					{
						doc.Prompt(I18n.TXT("@0095_$001").Substring(1));
						doc.ToolTipText = I18n.TXT("@0095_$001").Substring(1);
						StatusCode st = doc.ActionUtility.getUserEntity(out vdFigure fig, out gPoint pt);

                        doc.Prompt(I18n.TXT("@GOFARM_string23"));
                        doc.ToolTipText = "";

						// Cancel, no point or no figure leaves the whole command, after the prompt
						// and tooltip have been reset above.
						if (pt == null || st == StatusCode.Cancel || fig == null) return;
						if (fig.GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
						{
							pLine = fig as vdPolyline;
							break;
						}
					}
					List<NetTopologySuite.Geometries.Coordinate> coordPoints = new List<NetTopologySuite.Geometries.Coordinate>();
					List<vdPoint> marks = new List<vdPoint>();
					// Markers for clicked points go on layer "0" as visual feedback and are
					// deleted after the extension.
					vdLayer lay = doc.Layers.FindName("0");
					while (true)
					{
						doc.Prompt(I18n.TXT("@AGENGINE_041").Substring(1)); // ("Escolha os pontos no poligonal")
						doc.ToolTipText = I18n.TXT("@AGENGINE_041").Substring(1);
						StatusCode st = doc.ActionUtility.getUserPoint(out gPoint pt);
                        doc.Prompt(I18n.TXT("@GOFARM_string23"));
                        doc.ToolTipText = "";
						// Cancel or an empty click ends point collection, not the command.
						if (pt == null || st == StatusCode.Cancel) break;
						NetTopologySuite.Geometries.Coordinate cPt = new NetTopologySuite.Geometries.Coordinate(pt.x, pt.y);
						coordPoints.Add(cPt);
						vdPoint drMark = addPoint(new List<double> { cPt.X, cPt.Y, 0 }, lay); // adiciona um ponto na janela
						if (drMark != null) marks.Add(drMark);
						doc.Redraw(true);
					}

					if (coordPoints.Count > 0)
					{
						List<NetTopologySuite.Geometries.Coordinate> linha = new List<NetTopologySuite.Geometries.Coordinate>();
						for (int i = 0; i < pLine.VertexList.Count; i++)
							linha.Add(new NetTopologySuite.Geometries.Coordinate(pLine.VertexList[i].x, pLine.VertexList[i].y));
						// Unlike the automatic mode, a single returned piece is enough to replace
						// the original here.
						List<List<NetTopologySuite.Geometries.Coordinate>> eCabecs = AGENGINE.AGE_EXTEND_HEADLANDS_AT_POINTS(linha, coordPoints, MEDEXT);
						if (eCabecs.Count > 0)
						{
							foreach (var eln in eCabecs)
								if (eln.Count > 1)
									addPolyline(eln, pLine.Layer, 0);
							pLine.Deleted = true;
						}
						// Markers exist only when points were added, so this runs whenever any
						// marker was drawn.
						foreach (var m in marks) m.Deleted = true;
					}
				}
				//		REDESENHA COMPLETO		================================ //
				doc.CommandAction.RegenAll();
				
			}
			catch (System.Exception ex)
			{
				MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				// TERMINA COMANDO
				commandEnd(stack_Return_Code.HELP_GOBRX, true, true, true, true, sender);
			}
        }
		#endregion

		#region [GOXAT] EXPORT ATTRIB
		/// <summary>
		/// Builds a table whose header row is X, Y, Z plus the tag names of the first selected
		/// figure if it is a vdInsert, then one row per selected insert with its insertion point
		/// and attribute texts, and saves it as CSV. If the first figure is not an insert, the
		/// header has only X, Y, Z.
		/// </summary>
		private void exportAttributes_Click(object sender, EventArgs e)
        {

			if (verifyLogin(true) == false) return;

			// ABRE TEXTO DE AJUDA ATRAVÉS DA CHAVE
			buttonHelpLink("GOXAT");
			
			// INICIA COMANDO
			commandInit("GOXAT", true, true, false, true, sender);

			try
			{
				vdSelection plins =  cmdSelection(I18n.TXT("@GOFARM_string4").Substring(1),"USER"); //("Escolha os objetos válidos")
                if (plins == null || plins.Count == 0) return;
				List<List<string>> attribs = new List<List<string>>();
				List<string> atriAux = new List<string>();
					atriAux.Add("X");atriAux.Add("Y");atriAux.Add("Z");
				// ===== COLETA OS NOMES DOS ATRIBUTOS =====================
				if(plins[0].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdInsert"){
					vdInsert ins = plins[0] as vdInsert;
					vdAttribs atribs = ins.Attributes;
					for(int a = 0; a< atribs.Count; a ++){
						vdAttrib att = atribs[a];
						try{
							// A failure reading a tag writes "Null" so later columns keep their
							// position.
							atriAux.Add(att.TagString);
						}catch{
							atriAux.Add("Null");
						}
					}
				}
                attribs.Add(atriAux);
                // ===== COLETA VALORES DOS ATRIBUTOS =====================
				for (int i = 0; i < plins.Count; i++)
				{
					if (plins[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdInsert")
					{
						vdInsert ins = plins[i] as vdInsert;
						List<string> atriPlins = new List<string>();
						// The custom numeric format uses the current culture, so the decimal
						// separator follows the system settings.
						atriPlins.Add(ins.InsertionPoint.x.ToString("0.0000000000"));
						atriPlins.Add(ins.InsertionPoint.y.ToString("0.0000000000"));atriPlins.Add(ins.InsertionPoint.z.ToString("0.0000000000"));
						vdAttribs atribs = ins.Attributes;
						for(int a = 0; a< atribs.Count; a ++){
							vdAttrib att = atribs[a];
							try{
								// A failed cast or read gives "Null" in that column.
								atriPlins.Add(((vdText)att).TextString);
							}catch{
								atriPlins.Add("Null");
							}
						}
						attribs.Add(atriPlins);
					}
				}
				 // ======= SALVA ARQUIVO =========================================
                SaveFileDialog saveAgenda = new SaveFileDialog();
                saveAgenda.Filter = "CSV Files (*.CSV)|*.CSV";
                saveAgenda.FilterIndex = 2;
                saveAgenda.RestoreDirectory = true;
                saveAgenda.InitialDirectory = "c:\\fieldsoft\\agrocad\\data\\";
                if (saveAgenda.ShowDialog() == DialogResult.OK)
                {
					// The file is written only when the user confirms the dialog; cancelling
					// discards the collected rows.
					AGENGINE.AGE_SAVE_CSV(attribs, saveAgenda.FileName);
				}
			}
			catch (System.Exception ex)
			{
				MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
			finally
			{	
				// TERMINA COMANDO
				commandEnd(stack_Return_Code.HELP_GOXAT, true, true, true, true, sender);
			}
        }
        #endregion
        #region [GORAT] INSERT RATE

        /// <summary>
        /// Rate command: highlights every figure that already has a numeric RATE, then loops asking
        /// for a value and a selection. -1 removes RATE, a value of 0 or more adds or updates it;
        /// an empty answer or empty selection ends the loop.
        /// </summary>
        private void insertRate_Click(object sender, EventArgs e)
        {
			//	VERIFICA LOGIN DO USUÁRIO			=================================== //
			if (verifyLogin(true) == false) return;
			
			// ABRE TEXTO DE AJUDA ATRAVÉS DA CHAVE
			buttonHelpLink("GORAT");
			
			// INICIA COMANDO
			commandInit("GORAT", true, true, false, true, sender);
			
			try
			{	
				// CmdSelect fills the named previous-selection set; its contents are copied so the
				// list used to clear highlights at the end does not depend on later selection
				// calls.
				bool sel = doc.CommandAction.CmdSelect("ALL"); // ("Escolha objetos");
				if (sel == false) return;
				vdSelection prevS = doc.Selections.FindName("VDRAW_PREVIOUS_SELSET");
				vdSelection selectedPlins = new vdSelection(prevS.Name);
				selectedPlins.AddRange(prevS);

				for (int i = 0; i < selectedPlins.Count; i++)
				{
					vdXProperty dPRT = selectedPlins[i].XProperties.FindName("RATE");
					if (dPRT != null)
					{
						// Only values that parse as double cause a highlight.
						bool bO = Double.TryParse(dPRT.PropValue.ToString(), out double rate);
						if (bO) selectedPlins[i].HighLight = true;
					}
				}
                bool flag = true;
				while (flag)
				{
					string rate = AGENGINE.AGE_PROMPT("S", I18n.TXT("@GOFARM_string80"), I18n.TXT("@0351_$004").Substring(1), 2, -1, 100000, 0, false);
                    // A null or empty answer ends the loop normally, still reaching the cleanup
                    // below.
                    if(rate == null || rate == "")
                    {
                        break;
                    }
					
                    vdSelection plins = cmdSelection(I18n.TXT("@GOFARM_string4").Substring(1), "USER"); //("Escolha os objetos válidos")
                    if (plins == null || plins.Count == 0)
                    {
                        break;
                    }
					Cursor.Current = Cursors.WaitCursor;					
					// If the text does not parse, newRate stays 0 and 0 is applied as the rate.
					Double.TryParse(rate, out double newRate);

					// -1 removes RATE. Other negative values such as -5 neither add nor update,
					// because both branches below require newRate >= 0.
					if (newRate == -1)
					{
						for (int i = 0; i < plins.Count; i++)
						{
							vdXProperty dPRT = plins[i].XProperties.FindName("RATE");
							if (dPRT != null)
							{
								plins[i].XProperties.RemoveItem(dPRT);
								plins[i].HighLight = false;
							}
						}
					}
					else
					{
						for (int i = 0; i < plins.Count; i++)
						{
							vdXProperty dPRT = plins[i].XProperties.FindName("RATE");
							// Newly tagged figures are highlighted; updating an existing RATE
							// leaves the highlight as it is.
							if (dPRT == null && newRate >= 0)
							{
								dPRT = new vdXProperty();
								dPRT.Name = "RATE";
								dPRT.PropValue = newRate;
								plins[i].XProperties.AddItem(dPRT);
								plins[i].HighLight = true;
							}
							else
							{
								if (newRate >= 0) dPRT.PropValue = newRate;
							}

						}
					}
					doc.CommandAction.RegenAll();
					Cursor.Current = Cursors.Default;
				}
				// Highlights are cleared only on figures from the initial select-all set.
				for (int i = 0; i < selectedPlins.Count; i++) selectedPlins[i].HighLight = false;
				doc.CommandAction.RegenAll();
				Cursor.Current = Cursors.Default;

				//============= ATUALIZA ARQUIVO DE CLASSIFICACAO
				string claPointer = Path.ChangeExtension(AGENGINE.AGE_CLA_FILENAME, ".AGM");
				// ChangeExtension returns an empty path unchanged, so aePurgeClass runs whenever
				// AGE_CLA_FILENAME is not empty; claPointer is used only for this test.
				if (claPointer != "") aePurgeClass(); // deixa mais leve 
			}
			catch (System.Exception ex)
			{
				MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				// ==== TERMINA PROCESSO
				commandEnd(stack_Return_Code.HELP_GORAT, true, true, true, true, sender);
            }
        }
		#endregion

		#region listboxDialog
		/// <summary>
		/// Returns the chosen item on OK and "" on any other result, so callers cannot tell cancel
		/// from an empty item.
		/// </summary>
		private string listboxDialog(List<string> items, string text, string defaultSelection)
		{
			string returnSelection = "";
			Form1.dialogSelection longo = new Form1.dialogSelection(items, text, defaultSelection);
			if (longo.ShowDialog() == DialogResult.OK)
			{
				string aux = longo.ItemSelecionado;
				returnSelection = aux;
			}
			return returnSelection;
		}
        #endregion        

        #region [GOPLL] PARALLELISM

        /// <summary>
        /// Parallelism command: collects the selected polylines as coordinate lists, passes them
        /// with MIN and MAX to AGE_PARALLELISM, draws the two returned groups in cyan and red on
        /// layer "0", and inserts a legend with the area figures.
        /// </summary>
        private void parallelismStripButton_Click(object sender, EventArgs e)
		 {
			// VERIFICA SE O USUARIO ESTA LOGADO
            if (verifyLogin(true) == false) return;
			// ABRE TEXTO DE AJUDA
            buttonHelpLink("GOPLL");
			// INICIA COMANDO
            commandInit("GOPLL", true, true, false, true, sender);
            try
            {
				//		FORMULARIO COM OPÇÕES		================================ //
				PARALLELISM p = new PARALLELISM();
				p.ShowDialog();
				int ret = AGENGINE._parallelismRet.RETURN;
				if (ret == 1)
				{
					vdSelection polys =  cmdSelection(I18n.TXT("@GOFARM_string4").Substring(1),"USER"); //("Escolha os objetos válidos")
                    if (polys == null || polys.Count == 0) return;

					Cursor.Current = Cursors.WaitCursor;
					List<List<NetTopologySuite.Geometries.Coordinate>> coordPedacos = new List<List<NetTopologySuite.Geometries.Coordinate>>();
					for (int n = 0; n < polys.Count; n++)
					{
						if (polys[n].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
						{
							vdPolyline pLine = polys[n] as vdPolyline;
							if (pLine != null)
							{
								List<NetTopologySuite.Geometries.Coordinate> linha = new List<NetTopologySuite.Geometries.Coordinate>();
								for (int i = 0; i < pLine.VertexList.Count; i++)
									linha.Add(new NetTopologySuite.Geometries.Coordinate(pLine.VertexList[i].x, pLine.VertexList[i].y));
								// Closed polylines get their first vertex appended, as in
								// simplify, so the closing segment is included.
								if (pLine.Flag == VDOPEN.PlFlagCLOSE) linha.Add(linha[0]);// adiciona primeiro vertice no final

								// Lists with fewer than two coordinates are not sent to the
								// engine.
								if (linha.Count > 1) coordPedacos.Add(linha);
							}
						}
					}
					//		CHAMA AGENGINE			================================ //
					 (List<List<NetTopologySuite.Geometries.Coordinate>> dentro, List<List<NetTopologySuite.Geometries.Coordinate>> fora, double areaTotal, double areaNaoPar, double areaLongePar) retTupla = AGENGINE.AGE_PARALLELISM(coordPedacos, AGENGINE._parallelismRet.MIN, AGENGINE._parallelismRet.MAX);
					List<List<NetTopologySuite.Geometries.Coordinate>> retIn = retTupla.dentro;
					List<List<NetTopologySuite.Geometries.Coordinate>> retOut = retTupla.fora;
					double areaTOT = retTupla.areaTotal;
					double areaNPAR = retTupla.areaNaoPar;
					double areaLPAR = retTupla.areaLongePar;
					
					//	MONTA SAIDA E DESENHA
					//		layer			================================ //
					vdLayer parLay = doc.Layers.FindName("0");
					// With no output in either group a warning is shown, but the legend is still
					// inserted below.
					if (retOut.Count == 0 && retIn.Count == 0) System.Windows.Forms.MessageBox.Show(I18n.TXT("@GOFARM_string58"), I18n.TXT("@GOFARM_string68"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning );
					else
					{
						foreach (var v in retIn)
						{
                            int fL = 0;
							// Ends closer than 0.01 units count as closed: the repeated end point
							// is removed and flag 1 is passed, the reverse of what was done at
							// input.
							if (v.First().Distance(v.Last()) < 0.01)
							{
								v.RemoveAt(v.Count - 1);
                                fL = 1; // FECHADA
                            }

							// The RGB values here and in the red loop match the two colours in
							// rgbLegend of the legend table.
							vdPolyline plOut = addPolyline(v, parLay,fL,System.Drawing.Color.FromArgb(0, 0, 255, 255));
							plOut.PenWidth = 0.5;
						}
						foreach (var v in retOut)
						{
                            int fL = 0;
                            if (v.First().Distance(v.Last()) < 0.01)
                            {
                                v.RemoveAt(v.Count - 1);
                                fL = 1; // FECHADA
                            }
                            vdPolyline plOut = addPolyline(v, parLay, fL, System.Drawing.Color.FromArgb(0, 255, 0, 0));
							plOut.PenWidth = 0.5;
						}

					}
					InsereLegendaParalelismo(AGENGINE._parallelismRet.MIN, AGENGINE._parallelismRet.MAX, areaTOT, areaNPAR, areaLPAR);
					
					Cursor.Current = Cursors.Default;
				}

            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
            finally
            {
				// TERMINA COMANDO
				commandEnd(stack_Return_Code.HELP_GOPLL, true, true, true, true,sender);
            }
        }
		/// <summary>
		/// Builds the two legend tables and hands them to generateTable. Percentages are shares of
		/// TOTALEN: with TOTALEN 200, PERTOLEN 30 and LONGELEN 50 the rows read 25.00 and 15.00,
		/// and the remainder row 120.00 with 60.00. A TOTALEN of 0 makes the divisions give NaN or
		/// infinity in the text.
		/// </summary>
		private void InsereLegendaParalelismo(double MIN, double MAX, double TOTALEN, double PERTOLEN, double LONGELEN)
		{
			List<List<string>> tb1 = new List<List<string>>
			{
				new List<string> {"", I18n.TXT("@GOPLL_string5")+ MAX.ToString("0.00")+" m", LONGELEN.ToString("0.00"), ((LONGELEN / TOTALEN) * 100).ToString("0.00") },
				new List<string> {"", I18n.TXT("@GOPLL_string6")+ MIN.ToString("0.00")+" m", PERTOLEN.ToString("0.00"), ((PERTOLEN / TOTALEN) * 100).ToString("0.00") }
			};

			// The first row holds the area left after removing both bands; the second row is the
			// total, fixed at 100.00 percent.
			List<List<string>> tb2 = new List<List<string>>
			{
				new List<string> {I18n.TXT("@GOPLL_string7"), (TOTALEN - (PERTOLEN + LONGELEN)).ToString("0.00"), (((TOTALEN - (PERTOLEN + LONGELEN)) / TOTALEN) * 100).ToString("0.00")},
				new List<string> { I18n.TXT("@GOPLL_string8"), TOTALEN.ToString("0.00"), "100.00" }
			};
			doc.Redraw(true);

			// table1TitleWidth has four widths for the four header titles and tb1's four cells;
			// table2Columns has three for tb2's three cells.
			generateTable(
				plt: null,
				tableTitle: I18n.TXT("@GOPLL_string1"),
				textHeight: 160,
				defColumnWidth: 10,
				borderWidth: 3,
				table1Title: new List<string> {I18n.TXT("@GOPLL_string2"), I18n.TXT("@GOPLL_string3"), I18n.TXT("@GOPLL_string4"), "%" },
				table1TitleWidth: new List<double> { 20, 60, 40, 40 },
				table1TitleHeight: 40,
				table1TextHeight: 10,
				table1Roof: tb1,
				table1Margin: 10,
				table1DegradeHeight: 3,
				table2Roof: tb2,
				table2Margin: 10,
				table2DegradeHeight: 3,
				table2Columns: new List<double> { 80, 40, 40 },
				rgbLegend: new List<System.Drawing.Color> { System.Drawing.Color.FromArgb(0, 255, 255), System.Drawing.Color.FromArgb(255, 0, 0) },
				generateImage: true,
				code: "GOPLL"
			);
		}
        #endregion
    
	}
    /// ///////////////////////////////////////////////// ///
    /// FIM											        ///
    /// SISTEMA DE CONTROLE DE INTERFACE E OPERAÇÕES CAD ///
    /// ///////////////////////////////////////////////// ///
}
