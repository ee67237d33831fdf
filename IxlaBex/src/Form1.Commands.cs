/*
 * Implements the Form1 command handlers for configuration, unlocking, CAD drawing and editing,
 * blocks and attributes, classification, layer moves, rates and publishing, together with the
 * helpers they share. Nearly every handler follows one pattern: verifyLogin, then commandInit with
 * the command name, then the work inside try, with any exception shown in a message box and
 * commandEnd with the command's number called in finally. Drawing input comes from
 * doc.ActionUtility prompts, from gripsOrSelection or from cmdSelection, and most edits are handed
 * to doc.CommandAction and followed by RegenAll. Classification state lives in AGENGINE._CLA_DATA,
 * which is read from and written back to the file named by AGE_CLA_FILENAME, and each record's
 * Code is turned back into a figure by figureFromCode. Publishing builds (folder, name,
 * coordinates, closed) tuples through publishShape, reprojected to EPSG 4326 from the first field
 * of _CS, and then writes them as KML or GeoJSON.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;

using AGE;
using AGK_Translation_Loader;
using NetTopologySuite.Geometries;
using Newtonsoft.Json.Linq;
using VectorDraw.Actions;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace IxlaBex
{
    /// <summary>
    /// File, view, CAD drawing and editing, import/export and classification commands of the
    /// command list that had no handler, and the helpers those commands and the other Form1
    /// files call.
    /// </summary>
    public partial class Form1
    {
        /// <summary>
        /// Text height of the last TEXT command, offered again by the next one and used for the
        /// attributes ADDATTRIBUTE adds.
        /// </summary>
        private double alturaTexto = 2.5;

        #region ABO - CONFIG

        /// <summary>
        /// Re-reads the engine options (layer names and colours) and applies them to the drawing,
        /// then shows the program's version, language and coordinate system.
        /// </summary>
        private void configStripButton_Click(object sender, EventArgs e)
        {
            // A refused login returns before commandInit, so neither commandInit nor the
            // commandEnd in finally runs for that click.
            if (!verifyLogin(true)) return;
            buttonHelpLink("configButton");
            // commandInit sits just before the try, so every later exit (an early return, a normal
            // finish or an exception) reaches the matching commandEnd in finally.
            commandInit("GOABO", true, true, false, true, sender);
            try
            {
                // Because this runs before the message text is built, a failure while applying the
                // layers shows the error box instead of the version box.
                defineLayers(true);
                // The separators in _CS are swapped for display only, so a value of the form "A;B"
                // is shown as "A - B". publishShape reads the same string and parses its first
                // field as an EPSG code.
                string sobre = string.Format("{0} {1}\r\n\r\nIdioma: {2}\r\nSistema de coordenadas: {3}",
                    Application.ProductName, Application.ProductVersion, I18n.language, _CS.Replace(";", " - "));
                // The caption and the message texts come from I18n keys, so they follow the active
                // language.
                MessageBox.Show(sobre, I18n.TXT("@GOFARM_string70"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // ex.ToString() includes the exception type and stack trace, not only the message.
                // Every handler in this file reports errors the same way.
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs after a normal finish, an early return inside the try or a caught exception
                // alike.
                commandEnd(33, true, true, true, true, sender);
            }
        }

        #endregion

        #region UNLOCK

        /// <summary>
        /// Asks whether to draw fields inside the registered areas (unlockRegisteredFields) or to
        /// show which registered areas match the fields drawn in the project (unlockProjectFields).
        /// </summary>
        private void unlockButton_Click(object sender, EventArgs e)
        {
            // This handler follows the same login, commandInit and commandEnd pattern as
            // configStripButton_Click.
            if (!verifyLogin(true)) return;
            buttonHelpLink("unlockButton");
            commandInit("GOUNL", true, true, false, true, sender);
            try
            {
                const string REGISTRADAS = "Desenhar talhões nas áreas cadastradas";
                const string PROJETO = "Conferir os talhões do projeto com as áreas cadastradas";
                // Each constant is both the text shown in the list and the value compared against
                // afterwards, so editing a label changes both at once. REGISTRADAS is the option
                // selected by default.
                string escolha = listboxDialog(new List<string> { REGISTRADAS, PROJETO }, "Desbloquear talhões", REGISTRADAS);
                // Any other result, such as an empty string, fails both tests, so nothing runs and
                // the command just ends.
                if (escolha == REGISTRADAS) unlockRegisteredFields();
                else if (escolha == PROJETO) unlockProjectFields();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs even when the chosen routine throws, after its error has been shown.
                commandEnd(35, true, true, true, true, sender);
            }
        }

        #endregion

        #region MATCHPROPERTIES

        /// <summary>
        /// Copies the layer, pen colour and pen width of a picked object to the objects selected
        /// next.
        /// </summary>
        private void toolStripMatchProperties_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            commandInit("MATCHPROPERTIES", true, true, false, true, sender);
            try
            {
                // doc.Prompt writes to the command line and ToolTipText shows the same text beside
                // the cursor. Every interactive prompt in this file sets both.
                doc.Prompt("Selecione o objeto de origem:");
                doc.ToolTipText = "Selecione o objeto de origem:";
                // getUserEntity also returns the picked point, but only the figure is used here.
                StatusCode status = doc.ActionUtility.getUserEntity(out vdFigure origem, out gPoint ponto);
                // Esc, or a pick that hits no object, ends the command. commandEnd still runs in
                // finally.
                if (status != StatusCode.Success || origem == null) return;

                // The targets come from a fresh interactive selection, never from the current
                // grips.
                vdSelection destino = cmdSelection("Selecione os objetos de destino:", "USER");
                foreach (vdFigure figura in destino)
                {
                    // If the source object is caught in the target selection as well, it is
                    // skipped and keeps its own properties.
                    if (figura == origem) continue;
                    figura.Layer = origem.Layer;
                    // Each target receives a newly built vdColor instead of the source's PenColor
                    // object itself.
                    vdColor cor = new vdColor();
                    // Setting SystemColor turns ByLayer off, so a by-layer source is left as the
                    // default by-layer colour.
                    if (!origem.PenColor.ByLayer) cor.SystemColor = origem.PenColor.SystemColor;
                    // Transparency is copied in both cases, so a by-layer source still passes on
                    // its alpha blending.
                    cor.AlphaBlending = origem.PenColor.AlphaBlending;
                    figura.PenColor = cor;
                    figura.PenWidth = origem.PenWidth;
                }
                // Redraws the drawing so the new layers, colours and widths appear.
                doc.CommandAction.RegenAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(4, true, true, true, true, sender);
            }
        }

        #endregion

        #region CAD DRAWING

        /// <summary>
        /// A circle from its centre and a point on it.
        /// </summary>
        private void circleStripButton_Click(object sender, EventArgs e)
        {
            // Same login and commandInit pattern as the other handlers. Only the flags passed to
            // commandEnd differ for the drawing commands.
            if (!verifyLogin(true)) return;
            commandInit("CIRCLE", true, true, false, true, sender);
            try
            {
                doc.Prompt("Centro do círculo:");
                doc.ToolTipText = "Centro do círculo:";
                // A cancelled centre pick ends the command before anything is drawn.
                StatusCode status = doc.ActionUtility.getUserPoint(out gPoint centro);
                if (status != StatusCode.Success || centro == null) return;

                doc.Prompt("Ponto do raio:");
                doc.ToolTipText = "Ponto do raio:";
                // The second point is taken in relation to the centre. A null result means the
                // pick was cancelled.
                gPoint pontoRaio = doc.ActionUtility.getUserRefPointLine(centro);
                // A point on the centre gives radius 0 and is rejected. For example, centre (10,5)
                // with the point (13,9) passes, because the distance is 5.
                if (pontoRaio == null || centro.Distance2D(pontoRaio) <= 0) return;

                // Distance2D ignores z, so the radius is the planar distance between the two
                // picks.
                doc.ActiveLayOut.Entities.AddItem(new vdCircle(doc, centro, centro.Distance2D(pontoRaio)));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(13, false, false, true, true, sender);
            }
        }

        /// <summary>
        /// Adds one point figure at the picked location to the active layout, using the same prompt
        /// and cancel handling as the circle command.
        /// </summary>
        private void pointStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            commandInit("POINT", true, true, false, true, sender);
            try
            {
                doc.Prompt("Ponto:");
                doc.ToolTipText = "Ponto:";
                StatusCode status = doc.ActionUtility.getUserPoint(out gPoint ponto);
                // Esc at the prompt leaves the drawing unchanged.
                if (status != StatusCode.Success || ponto == null) return;

                vdPoint figura = new vdPoint(doc);
                // The point is placed at exactly the picked coordinates.
                figura.InsertionPoint = ponto;
                doc.ActiveLayOut.Entities.AddItem(figura);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(14, false, false, true, true, sender);
            }
        }

        /// <summary>
        /// Opens the drawing's point style dialog and makes no changes of its own.
        /// </summary>
        private void pointStyleStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            // Unlike most handlers, this one calls commandInit with its last flag set to false.
            commandInit("POINTSTYLED", true, true, false, false, sender);
            try
            {
                doc.CommandAction.CmdPointStyleDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(70, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// Fills the selected closed outlines (circles and closed polylines) with a solid hatch.
        /// </summary>
        private void hatchStripButton_Click(object sender, EventArgs e)
        {
            // The hatch can apply to many outlines at once, so commandInit gets the same flags as
            // the other selection-based commands.
            if (!verifyLogin(true)) return;
            commandInit("BHATCH", true, false, false, true, sender);
            try
            {
                // The pattern is looked up once, before the loop, and that one object is shared by
                // every outline hatched in this run.
                vdHatchPattern solido = doc.HatchPatterns.FindName("SOLID");
                // Gripped objects are used first. The user is asked to select only when nothing is
                // gripped.
                foreach (vdFigure figura in gripsOrSelection())
                {
                    vdCurve curva = figura as vdCurve;
                    // Flag is tested for equality, so a polyline counts as closed only when its
                    // flag is exactly PlFlagCLOSE. Other curves (lines, arcs, open polylines) are
                    // skipped.
                    bool fechada = curva is vdCircle || (curva is vdPolyline polyline && polyline.Flag == VdConstPlineFlag.PlFlagCLOSE);
                    if (!fechada) continue;
                    // A new vdHatchProperties replaces any hatch the curve had before.
                    curva.HatchProperties = new vdHatchProperties(VdConstFill.VdFillModeSolid);
                    curva.HatchProperties.HatchPattern = solido;
                }
                // The fills show only after the regeneration.
                doc.CommandAction.RegenAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(15, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// A text at a picked point; Enter at the height prompt keeps the last height.
        /// </summary>
        private void textStripButton_Click(object sender, EventArgs e)
        {
            // The text command asks for three things in order: insertion point, height and text.
            if (!verifyLogin(true)) return;
            commandInit("TEXT", true, true, false, true, sender);
            try
            {
                doc.Prompt("Ponto de inserção do texto:");
                doc.ToolTipText = "Ponto de inserção do texto:";
                StatusCode status = doc.ActionUtility.getUserPoint(out gPoint ponto);
                // Esc at the insertion point ends the command before the height prompt.
                if (status != StatusCode.Success || ponto == null) return;

                // The prompt shows the remembered height in invariant format, for example "<2.5>".
                doc.Prompt("Altura do texto <" + alturaTexto.ToString(CultureInfo.InvariantCulture) + ">:");
                doc.ToolTipText = "Altura do texto";
                // A null answer ends the command. An empty answer (Enter) fails the parse below,
                // so alturaTexto keeps its value.
                string altura = doc.ActionUtility.getUserString();
                if (altura == null) return;
                // The comma is replaced first, so "3,5" is read as 3.5. Zero, negative or
                // non-numeric answers keep the previous height.
                if (double.TryParse(altura.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double valor) && valor > 0)
                    alturaTexto = valor;

                doc.Prompt("Texto:");
                doc.ToolTipText = "Texto:";
                string texto = doc.ActionUtility.getUserString();
                // An empty or null text adds nothing. alturaTexto has already been updated, so a
                // height typed before cancelling here still becomes the next default.
                if (string.IsNullOrEmpty(texto)) return;

                // The figure is created with the height held in alturaTexto, which ADDATTRIBUTE
                // also uses.
                doc.ActiveLayOut.Entities.AddItem(new vdMText(doc, texto, ponto, alturaTexto));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(17, false, false, true, true, sender);
            }
        }

        /// <summary>
        /// Chooses the font of the drawing's Standard text style through the Windows font dialog.
        /// </summary>
        private void textStyleStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            // Like the point style dialog, this command calls commandInit with its last flag set
            // to false.
            commandInit("TEXTSTYLESD", true, true, false, false, sender);
            try
            {
                // The drawing's text style is its font.
                using (FontDialog dialogo = new FontDialog { Font = new Font(doc.TextStyles.Standard.FontFile, 10), ShowEffects = false })
                {
                    // Cancelling the dialog leaves the style unchanged.
                    if (dialogo.ShowDialog() != DialogResult.OK) return;
                    // Only the family name is kept. The size and style chosen in the dialog are
                    // dropped, and the 10 above is only the dialog's starting size.
                    doc.TextStyles.Standard.FontFile = dialogo.Font.Name;
                    // Redraws so texts using the Standard style show the new font.
                    doc.CommandAction.RegenAll();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(16, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// An image file placed at a picked point, then scaled as GOQRC scales its image.
        /// </summary>
        private void imageStripButton_Click(object sender, EventArgs e)
        {
            // The image command runs in order: choose the file, pick the insertion point, then
            // give the scale.
            if (!verifyLogin(true)) return;
            commandInit("IMAGE", true, true, false, true, sender);
            try
            {
                string arquivo;
                using (OpenFileDialog dialogo = new OpenFileDialog { Filter = "Imagens|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff|Todos os arquivos|*.*" })
                {
                    // Cancelling the file dialog ends the command before any drawing prompt.
                    if (dialogo.ShowDialog() != DialogResult.OK) return;
                    arquivo = dialogo.FileName;
                }
                // Read through a copy of the bytes, so the file is not kept locked.
                Image imagem = Image.FromStream(new MemoryStream(File.ReadAllBytes(arquivo)));

                doc.Prompt("Ponto de inserção da imagem:");
                doc.ToolTipText = "Ponto de inserção da imagem:";
                StatusCode status = doc.ActionUtility.getUserPoint(out gPoint ponto);
                if (status != StatusCode.Success || ponto == null) return;

                // A new GUID is appended to the file's base name, so importing the same file twice
                // creates two definitions with different names.
                vdImageDef definicao = new vdImageDef(doc, Path.GetFileNameWithoutExtension(arquivo) + "_" + Guid.NewGuid());
                definicao.Image.Image = imagem;
                // The definition is added to the document's images before the figure that refers
                // to it is created.
                doc.Images.AddItem(definicao);

                // The figure starts at scale 1.0 with rotation 0.0, and the scale step below
                // changes it.
                vdImage figura = new vdImage(doc, definicao, ponto, 1.0, 0.0);
                vdSelection escala = new vdSelection();
                escala.Add(figura);
                doc.Prompt("Escala da imagem:");
                doc.ToolTipText = "Escala da imagem:";
                // The factor is passed as null after the scale prompt, so the user supplies it.
                // The base point is the insertion point, so that point stays fixed while scaling.
                doc.CommandAction.CmdScale(escala, ponto, null);
                // The figure is added to the layout only after scaling, so a failed scale step
                // leaves no image in the drawing.
                doc.ActiveLayOut.Entities.AddItem(figura);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(18, true, true, true, true, sender);
            }
        }

        #endregion

        #region CAD EDITING

        /// <summary>
        /// Moves the gripped objects, or the objects selected when nothing is gripped.
        /// </summary>
        private void moveStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            commandInit("MOVE", true, false, false, true, sender);
            try
            {
                vdSelection selecao = gripsOrSelection();
                // An empty selection (nothing gripped and the selection cancelled) ends the
                // command without calling CmdMove.
                if (selecao.Count == 0) return;
                // Both points are passed as null, so the base and target points are asked by
                // CmdMove.
                doc.CommandAction.CmdMove(selecao, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(19, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// Copies the gripped objects, or the selected ones, using the same flow as MOVE.
        /// </summary>
        private void copyStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            commandInit("COPY", true, false, false, true, sender);
            try
            {
                vdSelection selecao = gripsOrSelection();
                if (selecao.Count == 0) return;
                // As with MOVE, the null points are left for the user to pick.
                doc.CommandAction.CmdCopy(selecao, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(20, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// Deletes the gripped objects, or the objects selected when nothing is gripped (also the
        /// Delete key).
        /// </summary>
        private void eraseStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            commandInit("ERASE", true, false, false, true, sender);
            try
            {
                // Figures are marked Deleted rather than removed from the collection.
                // publishShape, aePurgeClass and TemaClass check this flag.
                foreach (vdFigure figura in gripsOrSelection())
                    figura.Deleted = true;
                // The marked figures vanish from the view after the regeneration.
                doc.CommandAction.RegenAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(21, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// Offsets a curve with CmdOffset.
        /// </summary>
        private void offsetStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            commandInit("OFFSET", true, true, false, true, sender);
            try
            {
                // With every argument null, all inputs of the offset are left to CmdOffset's own
                // prompts.
                doc.CommandAction.CmdOffset(null, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(22, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// Trims objects against cutting edges the user selects first.
        /// </summary>
        private void trimStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            commandInit("TRIM", true, true, false, true, sender);
            try
            {
                vdSelection arestas = cmdSelection("Selecione as arestas de corte:", "USER");
                // With no cutting edges selected, CmdTrim is not called.
                if (arestas.Count == 0) return;
                // The objects to trim are passed as null, so CmdTrim asks for them after the
                // edges.
                doc.CommandAction.CmdTrim(arestas, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(23, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// Extends objects up to boundary edges the user selects first.
        /// </summary>
        private void extendStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            commandInit("EXTEND", true, true, false, true, sender);
            try
            {
                vdSelection limites = cmdSelection("Selecione as arestas de limite:", "USER");
                if (limites.Count == 0) return;
                // The objects to extend are passed as null, so CmdExtend asks for them after the
                // boundaries.
                doc.CommandAction.CmdExtend(limites, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(24, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// Breaks an object with CmdBreak.
        /// </summary>
        private void breakStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            commandInit("BREAK", true, true, false, true, sender);
            try
            {
                // With every argument null, the object and the break points are left to CmdBreak's
                // prompts.
                doc.CommandAction.CmdBreak(null, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(25, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// The fillet of two picked lines is teste_Click (Form1.MatchProps.cs, "FILLET EXAMPLE"). That body
        /// ends with commandEnd(-1), so this command's number is put back for the Space repeat.
        /// </summary>
        private void fillet_Click(object sender, EventArgs e)
        {
            // teste_Click runs its own login check, commandInit and commandEnd. This handler adds
            // nothing before it.
            teste_Click(sender, e);
            // Only the -1 left by that body is replaced. Any other value of lastButton is kept.
            if (lastButton == -1) lastButton = 107;
        }

        /// <summary>
        /// Block inserts become their parts; polylines become one line or arc per segment.
        /// </summary>
        private void explodeStripButton_Click(object sender, EventArgs e)
        {
            // Explodes the gripped or selected objects; figures other than inserts and polylines
            // are left unchanged.
            if (!verifyLogin(true)) return;
            commandInit("EXPLODE", true, false, false, true, sender);
            try
            {
                foreach (vdFigure figura in gripsOrSelection())
                {
                    if (figura is vdInsert insercao)
                    {
                        // Block inserts are handed to CmdExplode.
                        doc.CommandAction.CmdExplode(insercao);
                    }
                    else if (figura is vdPolyline polyline)
                    {
                        int n = 0;
                        // Segments are requested from index 0 upward until null is returned, and
                        // each one is added to the layout. For example, an open polyline with 3
                        // vertices gives segments 0 and 1, and n ends at 2.
                        for (vdCurve parte = polyline.GetFigureAtSegmentIndex(n); parte != null; parte = polyline.GetFigureAtSegmentIndex(++n))
                            doc.ActiveLayOut.Entities.AddItem(parte);
                        // The polyline is deleted only when at least one segment was added, so a
                        // polyline that yields no segment is kept.
                        if (n > 0) polyline.Deleted = true;
                    }
                }
                // A single regeneration at the end shows all the exploded pieces.
                doc.CommandAction.RegenAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(32, true, true, true, true, sender);
            }
        }

        #endregion

        #region BLOCKS AND ATTRIBUTES

        /// <summary>
        /// Inserts a block of the drawing, or a drawing file as a block, at a picked point.
        /// </summary>
        private void insertBlockStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            commandInit("INSERTBLOCK", true, true, false, true, sender);
            try
            {
                const string ARQUIVO = "<Arquivo...>";
                // Blocks named with "*" are the anonymous ones of pastes.
                List<string> nomes = doc.Blocks.Where(b => !b.Deleted && !b.Name.StartsWith("*")).Select(b => b.Name).ToList();
                // The file option is appended last, so it appears even when the drawing has no
                // blocks. That also makes nomes[0] (the default) exist in every case: the first
                // block, or the file option when there are no blocks.
                nomes.Add(ARQUIVO);
                string nome = listboxDialog(nomes, "Inserir bloco", nomes[0]);
                // An empty result means the list dialog was cancelled.
                if (nome == "") return;
                if (nome == ARQUIVO)
                {
                    using (OpenFileDialog dialogo = new OpenFileDialog { Filter = "Desenhos (*.dwg;*.vdml)|*.dwg;*.vdml|Todos os arquivos|*.*" })
                    {
                        if (dialogo.ShowDialog() != DialogResult.OK) return;
                        // The block loaded from the file keeps the name AddFromFile gives it, and
                        // that name is what gets inserted. A null block ends the command.
                        vdBlock bloco = doc.Blocks.AddFromFile(dialogo.FileName, false);
                        if (bloco == null) return;
                        nome = bloco.Name;
                    }
                }

                doc.Prompt("Ponto de inserção:");
                doc.ToolTipText = "Ponto de inserção:";
                // The insertion point is null, so CmdInsert asks for it. The scales are 1 and the
                // rotation is 0.
                doc.CommandAction.CmdInsert(nome, null, 1, 1, 0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(27, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// Writes the selected objects to a drawing file that INSERTBLOCK can insert.
        /// </summary>
        private void writeBlockStripButton_Click(object sender, EventArgs e)
        {
            // Saves the gripped or selected objects to a drawing file.
            if (!verifyLogin(true)) return;
            commandInit("WRITEBLOCK", true, false, false, true, sender);
            try
            {
                vdSelection selecao = gripsOrSelection();
                // Nothing gripped and nothing selected ends the command before the save dialog
                // opens.
                if (selecao.Count == 0) return;
                using (SaveFileDialog dialogo = new SaveFileDialog { Filter = "Desenhos (*.dwg;*.vdml)|*.dwg;*.vdml" })
                {
                    if (dialogo.ShowDialog() != DialogResult.OK) return;
                    // The file name and extension come from the save dialog.
                    doc.CommandAction.CmdWriteBlock(dialogo.FileName, selecao);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(28, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// Turns the selected objects into a named block and puts an insert of it in their place,
        /// as generateTable does with its tables.
        /// </summary>
        private void makeBlockStripButton_Click(object sender, EventArgs e)
        {
            // Works on the gripped objects, or on the selected ones when nothing is gripped.
            if (!verifyLogin(true)) return;
            commandInit("MAKEBLOCK", true, false, false, true, sender);
            try
            {
                vdSelection selecao = gripsOrSelection();
                if (selecao.Count == 0) return;

                // The block name is asked through the engine prompt. An empty or null answer ends
                // the command.
                string nome = AGENGINE.AGE_PROMPT("S", "MAKEBLOCK", "Nome do bloco:", 0, 0d, 0d, 0d, false);
                if (string.IsNullOrEmpty(nome)) return;
                // An existing name is refused, so an existing block is never redefined by this
                // command.
                if (doc.Blocks.FindName(nome) != null)
                {
                    MessageBox.Show("Já existe um bloco com este nome.", I18n.TXT("@GOFARM_string70"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                doc.Prompt("Ponto base do bloco:");
                doc.ToolTipText = "Ponto base do bloco:";
                // The same point serves as the block's base and as the insert's position, so the
                // insert lands where the selected objects were.
                StatusCode status = doc.ActionUtility.getUserPoint(out gPoint pontoBase);
                if (status != StatusCode.Success || pontoBase == null) return;

                // The insert is added only when CmdMakeBlock reports success.
                if (doc.CommandAction.CmdMakeBlock(nome, pontoBase, selecao))
                    doc.CommandAction.CmdInsert(nome, pontoBase, 1, 1, 0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(29, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// Adds an attribute (tag and value) to a picked block insert, or sets the value when the
        /// insert already has that tag. GOXAT exports these attributes.
        /// </summary>
        private void addAttributeStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            commandInit("ADDATTRIBUTE", true, true, false, true, sender);
            try
            {
                // pickInsert has already shown a message when the pick was not a block.
                vdInsert insercao = pickInsert();
                if (insercao == null) return;

                string tag = AGENGINE.AGE_PROMPT("S", "ADDATTRIBUTE", "Nome do atributo:", 0, 0d, 0d, 0d, false);
                if (string.IsNullOrEmpty(tag)) return;
                // The value is not checked, so an empty or null value is passed on as it is.
                string valor = AGENGINE.AGE_PROMPT("S", "ADDATTRIBUTE", "Valor de " + tag + ":", 0, 0d, 0d, 0d, false);
                // When the insert already has the tag, SetAttribValue updates it and its true
                // result ends the command. Only a new tag goes on to the position prompt.
                if (insercao.SetAttribValue(tag, valor)) return;

                doc.Prompt("Posição do atributo:");
                doc.ToolTipText = "Posição do atributo:";
                StatusCode status = doc.ActionUtility.getUserPoint(out gPoint posicao);
                // Cancelling the position prompt does not cancel the command. The attribute is
                // placed on a copy of the insert's insertion point instead.
                if (status != StatusCode.Success || posicao == null) posicao = new gPoint(insercao.InsertionPoint);

                vdAttrib atributo = new vdAttrib();
                // The attribute is first linked to doc without being registered.
                // setDocumentDefaults then gives it the document's current defaults before the
                // tag, value, position and height are set.
                atributo.SetUnRegisterDocument(doc);
                atributo.setDocumentDefaults();
                atributo.TagString = tag;
                atributo.ValueString = valor;
                atributo.InsertionPoint = posicao;
                // The height is the last one typed in the TEXT command (2.5 until then).
                atributo.Height = alturaTexto;
                insercao.Attributes.AddItem(atributo);
                // Update rebuilds the insert so the new attribute is drawn.
                insercao.Update();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(30, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// Asks a new value for each attribute of a picked block insert on the command line;
        /// Enter keeps a value, Esc stops.
        /// </summary>
        private void editAttributeStripButton_Click(object sender, EventArgs e)
        {
            // The attributes are edited one after another, in the order of the insert's Attributes
            // collection.
            if (!verifyLogin(true)) return;
            commandInit("EDITATTRIB", true, true, false, true, sender);
            try
            {
                vdInsert insercao = pickInsert();
                if (insercao == null) return;
                // An insert without attributes only gets a message.
                if (insercao.Attributes.Count == 0)
                {
                    MessageBox.Show("O bloco não tem atributos.", I18n.TXT("@GOFARM_string70"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                foreach (vdAttrib atributo in insercao.Attributes)
                {
                    // The current value is shown in angle brackets, so Enter can keep it.
                    doc.Prompt(atributo.TagString + " <" + atributo.ValueString + ">:");
                    doc.ToolTipText = atributo.TagString;
                    string valor = doc.ActionUtility.getUserString();
                    // A null answer (Esc) stops the loop. Values already changed stay changed, and
                    // Update below still runs.
                    if (valor == null) break;
                    // An empty answer keeps the current value.
                    if (valor != "") atributo.ValueString = valor;
                }
                // Update redraws the insert with its new attribute values.
                insercao.Update();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(31, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// The block insert the user picks; null (after a message) when something else is picked.
        /// </summary>
        private vdInsert pickInsert()
        {
            // Shared by ADDATTRIBUTE and EDITATTRIB.
            doc.Prompt("Selecione o bloco:");
            doc.ToolTipText = "Selecione o bloco:";
            StatusCode status = doc.ActionUtility.getUserEntity(out vdFigure figura, out gPoint ponto);
            // A cancelled pick returns null without any message.
            if (status != StatusCode.Success) return null;
            vdInsert insercao = figura as vdInsert;
            // Any figure that is not a vdInsert, including a null figure, gives the message and a
            // null result.
            if (insercao == null)
                MessageBox.Show("O objeto selecionado não é um bloco.", I18n.TXT("@GOFARM_string70"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return insercao;
        }

        /// <summary>
        /// Inserts the block of this name at the point, with the attribute values in the order of
        /// the block's attributes, and returns the block (null when the drawing has none of that
        /// name).
        /// </summary>
        private vdBlock InsertExistentBlock(string blockName, gPoint insPoint, List<string> attributes)
        {
            // When FindName finds nothing, insertBlockAt receives a null block and returns null
            // without inserting anything.
            return insertBlockAt(doc, doc.Blocks.FindName(blockName), insPoint, attributes);
        }

        /// <summary>
        /// Loads the drawing file as a block of the given name (unless the document already has
        /// it), inserts it at the point and returns the block; null when neither exists.
        /// </summary>
        private vdBlock InsertDrawingAsBlock(vdDocument document, string fileName, string blockName, gPoint insPoint, List<string> attributes)
        {
            // A block that already has this name is reused, and the file is not read again.
            vdBlock bloco = document.Blocks.FindName(blockName);
            if (bloco == null && File.Exists(fileName))
            {
                // The file is loaded only when no block has this name and the file exists. It is
                // then renamed to blockName, so the next call finds it by name.
                bloco = document.Blocks.AddFromFile(fileName, false);
                if (bloco != null) bloco.Name = blockName;
            }
            // insertBlockAt returns the block (or null) and places an insert only when both the
            // block and the point are present.
            return insertBlockAt(document, bloco, insPoint, attributes);
        }

        /// <summary>
        /// Places one insert of bloco at insPoint with its default attributes filled in by
        /// position, and returns bloco unchanged.
        /// </summary>
        private static vdBlock insertBlockAt(vdDocument document, vdBlock bloco, gPoint insPoint, List<string> attributes)
        {
            // A null point returns the block without inserting it. A null block returns null.
            if (bloco == null || insPoint == null) return bloco;
            vdInsert insercao = new vdInsert(document, bloco, insPoint, 0, 1, 1, 1);
            // The attributes are first created from the block definition, then overwritten by
            // position below.
            insercao.CreateDefaultAttributes();
            // The loop stops at the shorter of the two lists. For example, a block with 3
            // attributes and a list of 2 values sets the first two, and the third keeps its
            // default. Extra values are ignored, and a null list sets nothing.
            for (int i = 0; attributes != null && i < attributes.Count && i < insercao.Attributes.Count; i++)
                insercao.Attributes[i].ValueString = attributes[i];
            // The insert goes into the active layout of the given document, which may be other
            // than doc.
            document.ActiveLayOut.Entities.AddItem(insercao);
            return bloco;
        }

        /// <summary>
        /// Moves the insert of the block to the point, turned to face the way it moved. With no
        /// insert given, the last insert of the block is taken (the one InsertExistentBlock or
        /// InsertDrawingAsBlock just made), or a new one is made.
        /// </summary>
        private vdInsert BlockReposition(vdDocument document, vdBlock block, gPoint point, vdInsert insert)
        {
            // With no block or no point, the given insert is returned untouched.
            if (block == null || point == null) return insert;
            if (insert == null || insert.Deleted)
                insert = block.GetReferenceObjects().OfType<vdInsert>().LastOrDefault();
            if (insert == null)
            {
                // A new insert is placed at a new gPoint built from point, with the same arguments
                // insertBlockAt uses, and returned without any rotation.
                insert = new vdInsert(document, block, new gPoint(point), 0, 1, 1, 1);
                document.ActiveLayOut.Entities.AddItem(insert);
                return insert;
            }
            if (insert.InsertionPoint.Distance2D(point) > 0)
                insert.Rotation = Math.Atan2(point.y - insert.InsertionPoint.y, point.x - insert.InsertionPoint.x);
            // The insert gets its own gPoint built from point, rather than the caller's object.
            insert.InsertionPoint = new gPoint(point);
            // Update makes the new position and rotation show.
            insert.Update();
            return insert;
        }

        #endregion

        #region CLA - CLASSIFY

        /// <summary>
        /// Asks client, farm, field and (optional) group, then classifies everything that touches
        /// each field outline (closed polyline) the user picks, until the pick is cancelled. The
        /// classification file sits beside the drawing, so the drawing must have been saved.
        /// </summary>
        private void classifyButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("classifyButton");
            commandInit("GOCLA", true, true, false, true, sender);
            // The list is declared before the try so that finally can clear every highlight, even
            // after an exception.
            List<vdFigure> destacados = new List<vdFigure>();
            try
            {
                // An empty FileName means the drawing has never been saved, so there is no folder
                // to put the classification file in.
                if (doc.FileName == "")
                {
                    MessageBox.Show(I18n.TXT("@GOFARM_string82"), I18n.TXT("@GOFARM_string68"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                // The name is set only when empty. For example, a drawing saved as farm.vdml gets
                // farm.AGM in the same folder. Once set, the name is kept.
                if (string.IsNullOrEmpty(AGENGINE.AGE_CLA_FILENAME)) AGENGINE.AGE_CLA_FILENAME = Path.ChangeExtension(doc.FileName, ".AGM");
                // A new file starts with an empty APObjects array, the list that TemaClass,
                // aePurgeClass and aePublishCFT walk through.
                if (!File.Exists(AGENGINE.AGE_CLA_FILENAME)) File.WriteAllText(AGENGINE.AGE_CLA_FILENAME, @"{""APObjects"":[]}");
                // The data is read before the prompts, so each outline is added to what the file
                // already holds.
                AGENGINE.AGE_READ_CLASSIFICATION();

                // The group flag is set below, only when a group was typed.
                CLASSIFICATION_RET ret = new CLASSIFICATION_RET { b_CFT = true, b_Type = true };
                ret.Client = AGENGINE.AGE_PROMPT("S", "GOCLA", "Cliente:", 0, 0d, 0d, 0d, false);
                // An empty answer for client, farm or field ends the command before anything is
                // written.
                if (string.IsNullOrEmpty(ret.Client)) return;
                ret.Farm = AGENGINE.AGE_PROMPT("S", "GOCLA", "Fazenda:", 0, 0d, 0d, 0d, false);
                if (string.IsNullOrEmpty(ret.Farm)) return;
                ret.Field = AGENGINE.AGE_PROMPT("S", "GOCLA", "Talhão:", 0, 0d, 0d, 0d, false);
                if (string.IsNullOrEmpty(ret.Field)) return;
                // A null group answer becomes "", which turns b_Group off.
                ret.Group = AGENGINE.AGE_PROMPT("S", "GOCLA", "Grupo (opcional):", 0, 0d, 0d, 0d, false) ?? "";
                ret.b_Group = ret.Group != "";

                // Every outline picked in this loop is classified with the same client, farm,
                // field and group.
                while (true)
                {
                    doc.Prompt("Selecione o contorno do talhão:");
                    doc.ToolTipText = "Selecione o contorno do talhão:";
                    StatusCode status = doc.ActionUtility.getUserEntity(out vdFigure contorno, out gPoint ponto);
                    // A cancelled pick leaves the loop and goes on to write the file.
                    if (status != StatusCode.Success || contorno == null) break;
                    // Picks that are not closed polylines, by exact flag, are ignored, and the
                    // prompt repeats.
                    if (!(contorno is vdPolyline polyline) || polyline.Flag != VdConstPlineFlag.PlFlagCLOSE) continue;

                    // The classified objects stay highlighted until the command ends.
                    foreach (int id in Ids_Crossing_Polygon(contorno.Id, ret))
                    {
                        // Ids that are not in the active layout are skipped.
                        vdFigure figura = doc.ActiveLayOut.Entities.FindFromId(id);
                        if (figura == null) continue;
                        figura.HighLight = true;
                        destacados.Add(figura);
                    }
                    // Redrawn after each outline so its highlighted objects show at once.
                    doc.CommandAction.RegenAll();
                }
                // The file is written once, after the loop. An exception inside the loop skips
                // this write.
                AGENGINE.AGE_WRITE_CLASSIFICATION();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Removes the highlights added during the loop, on every exit from the try.
                foreach (vdFigure figura in destacados) figura.HighLight = false;
                commandEnd(48, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// Gives every classified object a colour of its theme: "TYPE"/"TIPO" by type,
        /// "GROUP"/"GRUPO" by group, anything else (e.g. "CFTS") by client, farm and field. With
        /// escurece the other objects are dimmed first, as escureceNaoClassificados does.
        /// </summary>
        private void TemaClass(string tema, bool escurece)
        {
            // The file is re-read when it exists. Otherwise the data already in memory is used.
            if (File.Exists(AGENGINE.AGE_CLA_FILENAME)) AGENGINE.AGE_READ_CLASSIFICATION();
            if (AGENGINE._CLA_DATA == null) return;

            if (escurece)
                foreach (vdFigure figura in doc.ActiveLayOut.Entities)
                    if (!figura.Deleted) figura.PenColor.SystemColor = Color.FromArgb(0, 130, 130, 130);

            // chaves holds the distinct keys in the order they are first seen, and a key's index
            // chooses its colour.
            List<string> chaves = new List<string>();
            foreach (dynamic objeto in AGENGINE._CLA_DATA.APObjects)
            {
                string chave;
                // A null theme counts as "", so it falls to the client, farm and field key.
                switch ((tema ?? "").ToUpperInvariant())
                {
                    case "TYPE":
                    case "TIPO":
                        chave = objeto.Type;
                        break;
                    case "GROUP":
                    case "GRUPO":
                        chave = objeto.Group;
                        break;
                    default:
                        // When client, farm and field are all empty, the key is "||" and the
                        // record is skipped below.
                        chave = objeto.Client + "|" + objeto.Farm + "|" + objeto.Field;
                        break;
                }
                if (string.IsNullOrEmpty(chave) || chave == "||") continue;

                // For example, the keys "A|F|T1", "A|F|T2", "A|F|T1" get indices 0, 1, 0, so the
                // first and third objects share a colour.
                int indice = chaves.IndexOf(chave);
                if (indice < 0)
                {
                    chaves.Add(chave);
                    indice = chaves.Count - 1;
                }
                // The AutoCAD colour index is the key's index plus one, so the first key gets
                // index 1. The result is a "r,g,b" string split into its three parts.
                string[] rgb = Teltano.Utils.AutoCAD.aci2rgb(indice + 1).Split(',');
                string codigo = objeto.Code;
                // A record whose Code matches no figure is passed over inside TrocaCorObj.
                TrocaCorObj(codigo, Color.FromArgb(int.Parse(rgb[0]), int.Parse(rgb[1]), int.Parse(rgb[2])));
            }
            // A single regeneration shows all the colour changes.
            doc.CommandAction.RegenAll();
        }

        /// <summary>
        /// Sets the pen colour of the object whose classification code (handle) is given; with no
        /// colour the object takes its layer's colour again.
        /// </summary>
        private void TrocaCorObj(string code, Color? cor = null)
        {
            // A code that matches no figure leaves everything unchanged.
            vdFigure figura = figureFromCode(code);
            if (figura == null) return;
            // A given colour is written as SystemColor. Without one, ByLayer is switched back on.
            if (cor.HasValue) figura.PenColor.SystemColor = cor.Value;
            else figura.PenColor.ByLayer = true;
        }

        /// <summary>
        /// Drops from the classification the records whose object was deleted or is gone, and
        /// writes the file again when it exists.
        /// </summary>
        private void aePurgeClass()
        {
            // With no classification loaded, nothing is purged.
            if (AGENGINE._CLA_DATA == null) return;
            bool arquivo = File.Exists(AGENGINE.AGE_CLA_FILENAME);
            // The file is re-read first, so the purge works on its current contents.
            if (arquivo) AGENGINE.AGE_READ_CLASSIFICATION();

            dynamic objetos = AGENGINE._CLA_DATA.APObjects;
            // The list is walked backwards so that RemoveAt never shifts an index not yet visited.
            // For example, removing index 3 of 5 still leaves index 2 in place to visit next.
            for (int i = objetos.Count - 1; i >= 0; i--)
            {
                string codigo = objetos[i].Code;
                vdFigure figura = figureFromCode(codigo);
                // A record is dropped when its code matches no figure or matches a deleted one.
                if (figura == null || figura.Deleted) objetos.RemoveAt(i);
            }
            // Without the file, only the records in memory are purged.
            if (arquivo) AGENGINE.AGE_WRITE_CLASSIFICATION();
        }

        /// <summary>
        /// The figure of a classification code: the handle as a decimal string (Handle.ToString()),
        /// or already in hexadecimal.
        /// </summary>
        private vdFigure figureFromCode(string code)
        {
            // Null or empty codes give null without any search.
            if (string.IsNullOrEmpty(code)) return null;
            // A code made only of decimal digits is read as decimal and rewritten in upper-case
            // hex, so "255" becomes "FF" and "10" becomes "A". Any other code, such as "1A", is
            // used as it is.
            string hex = ulong.TryParse(code, out ulong valor) ? valor.ToString("X") : code;
            // A handle that is missing or belongs to something other than a figure gives null.
            return doc.FindFromHandle(new vdHandle(hex), typeof(vdFigure)) as vdFigure;
        }

        #endregion

        #region LAYER CHANGE (FIE, GUI, CRP, OPT, CNT, TER, POI, LNE, POL)

        /// <summary>
        /// Each of these handlers only supplies the command name, its number for commandEnd, the
        /// target layer and colour, and whether only closed outlines are accepted. Here the flag is
        /// true.
        /// </summary>
        private void LayerToFields_Click(object sender, EventArgs e)
        {
            // Fields accept closed outlines only.
            layerToCommand(sender, "GOFIE", 50, LAY_FIELDS, FIELDS_COLOR, true);
        }

        private void LayerToGuidelines_Click(object sender, EventArgs e)
        {
            layerToCommand(sender, "GOGUI", 51, LAY_GUIDELINES, GUIDELINES_COLOR, false);
        }

        private void LayerToCroplines_Click(object sender, EventArgs e)
        {
            layerToCommand(sender, "GOCRP", 52, LAY_CROPLINES, CROPLINES_COLOR, false);
        }

        private void LayerToOptimized_Click(object sender, EventArgs e)
        {
            layerToCommand(sender, "GOOPT", 53, LAY_OPTIMIZED_GUIDELINES, OPTIMIZED_GUIDELINES_COLOR, false);
        }

        private void LayerToContours_Click(object sender, EventArgs e)
        {
            layerToCommand(sender, "GOCNT", 54, LAY_CONTOURS, CONTOURS_COLOR, false);
        }

        private void LayerToTerraces_Click(object sender, EventArgs e)
        {
            layerToCommand(sender, "GOTER", 55, LAY_TERRACES, TERRACES_COLOR, false);
        }

        private void LayerToFieldPoints_Click(object sender, EventArgs e)
        {
            layerToCommand(sender, "GOPOI", 56, LAY_FIELD_POINTS, FIELD_POINTS_COLOR, false);
        }

        private void LayerToFieldLines_Click(object sender, EventArgs e)
        {
            layerToCommand(sender, "GOLNE", 57, LAY_FIELD_LINES, FIELD_LINES_COLOR, false);
        }

        private void LayerToFieldPolygons_Click(object sender, EventArgs e)
        {
            // Field polygons are the other layer that accepts only closed outlines.
            layerToCommand(sender, "GOPOL", 58, LAY_FIELD_POLYGONS, FIELD_POLYGONS_COLOR, true);
        }

        /// <summary>
        /// Moves the gripped objects, then each further selection, to the command's layer
        /// (MatchProps); fields and field polygons take closed outlines only.
        /// </summary>
        private void layerToCommand(object sender, string shortCut, int number, string layerName, Color layerColor, bool closedOnly)
        {
            if (!verifyLogin(true)) return;
            // Every layer command shares this one help link.
            buttonHelpLink("toolStrip1");
            commandInit(shortCut, true, false, false, true, sender);
            try
            {
                // Starts from the grips alone. There is no selection prompt here when nothing is
                // gripped, and MatchProps handles the further selections.
                vdSelection selecao = new vdSelection();
                selecao.AddRange(doc.GetGripSelection());
                // The layer name, colour and closed-only flag are passed through to MatchProps
                // unchanged.
                MatchProps(selecao, layerName, layerColor, closedOnly);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(number, true, true, true, true, sender);
            }
        }

        #endregion

        #region TRT - TO RATE

        /// <summary>
        /// Turns numeric texts into rates: each selected closed polyline takes as RATE the value
        /// of the first selected text that lies inside it (the property GORAT sets by hand).
        /// </summary>
        private void toRate_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("GOTRT");
            commandInit("GOTRT", true, true, false, true, sender);
            try
            {
                // Polygons and texts are picked together in one selection, and each is filtered by
                // type below.
                vdSelection selecao = cmdSelection("Selecione os polígonos e os textos com as taxas:", "USER");
                if (selecao.Count == 0) return;
                // The wait cursor shows while the texts are matched against the polygons.
                Cursor.Current = Cursors.WaitCursor;

                List<(double taxa, Coordinate ponto)> textos = new List<(double, Coordinate)>();
                foreach (vdText texto in selecao.OfType<vdText>())
                    if (double.TryParse((texto.TextString ?? "").Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double valor))
                        textos.Add((valor, new Coordinate(texto.InsertionPoint.x, texto.InsertionPoint.y)));

                int total = 0;
                foreach (vdPolyline polyline in selecao.OfType<vdPolyline>())
                {
                    // Only polylines whose flag is exactly PlFlagCLOSE take a rate.
                    if (polyline.Flag != VdConstPlineFlag.PlFlagCLOSE) continue;
                    // The vertices are passed as they are, without repeating the first one at the
                    // end.
                    List<Coordinate> area = polyline.VertexList.Select(v => new Coordinate(v.x, v.y)).ToList();
                    foreach (var texto in textos)
                    {
                        // AGE_CHECK decides whether the text's insertion point belongs to the
                        // polygon's area.
                        if (!AGENGINE.AGE_CHECK(area, new List<Coordinate> { texto.ponto }, 1.0, 1.0)) continue;
                        // An existing RATE property is overwritten, so running the command again
                        // replaces the old rate.
                        vdXProperty rate = polyline.XProperties.FindName("RATE");
                        if (rate == null)
                        {
                            rate = new vdXProperty();
                            rate.Name = "RATE";
                            polyline.XProperties.AddItem(rate);
                        }
                        rate.PropValue = texto.taxa;
                        // total counts polygons that received a rate, not texts.
                        total++;
                        // The first text in selection order that lies inside wins. Other texts in
                        // the same polygon are ignored.
                        break;
                    }
                }
                doc.CommandAction.RegenAll();
                Cursor.Current = Cursors.Default;
                // The count goes to the command history, for example "RATE: 3".
                AppendToHistory(doc, "", "\r\n  RATE: " + total);

                // The classification is purged only when a classification file name has been set.
                if (!string.IsNullOrEmpty(AGENGINE.AGE_CLA_FILENAME)) aePurgeClass();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(105, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// The RATE of the polyline (set by GORAT or GOTRT), or null when it has none.
        /// </summary>
        private double? getRateValue(vdPolyline polyline)
        {
            // A null polyline, or one without RATE, gives null.
            vdXProperty rate = polyline?.XProperties.FindName("RATE");
            if (rate?.PropValue != null
                && double.TryParse(Convert.ToString(rate.PropValue, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out double valor))
                return valor;
            return null;
        }

        #endregion

        #region PUB - PUBLISH

        /// <summary>
        /// Publish to the web maps: the selected polylines and points in WGS 84 as a GeoJSON file,
        /// written off the interface thread.
        /// </summary>
        private async Task maps_publishAsync(object simplificar)
        {
            // simplificar arrives as an object and is converted to bool.
            var formas = publishSelection(Convert.ToBoolean(simplificar));
            // With nothing selected, no save dialog opens.
            if (formas.Count == 0) return;
            string arquivo = publishFileName("GeoJSON (*.geojson)|*.geojson");
            if (arquivo == null) return;
            // The JSON is built on the calling thread. Only the file write runs in Task.Run.
            string json = toGeoJson(formas);
            await Task.Run(() => File.WriteAllText(arquivo, json));
            // Opens the folder of the written file, passing its name as well.
            Teltano.Utils.TeltanoIO.OpenFileOrFolder(Path.GetDirectoryName(arquivo), Path.GetFileName(arquivo));
        }

        /// <summary>
        /// Publish to Google Earth: the selected polylines and points as a KML file, one folder per
        /// layer, opened when written.
        /// </summary>
        private void PublishGoogle(object simplificar)
        {
            // Same selection and simplification as the web map publish.
            var formas = publishSelection(Convert.ToBoolean(simplificar));
            if (formas.Count == 0) return;
            string arquivo = publishFileName("Google Earth (*.kml)|*.kml");
            if (arquivo == null) return;
            // The layer name becomes the folder name inside the KML.
            writeKml(arquivo, formas);
            Teltano.Utils.TeltanoIO.OpenFileOrFolder(arquivo);
        }

        /// <summary>
        /// Publish the classification: every classified object as a KML file with one folder per
        /// client / farm / field, named by type and group.
        /// </summary>
        private void aePublishCFT(object simplificar)
        {
            // Purging first drops records whose objects are gone or deleted.
            aePurgeClass();
            var formas = new List<(string pasta, string nome, List<Coordinate> coords, bool fechada)>();
            if (AGENGINE._CLA_DATA != null)
            {
                foreach (dynamic objeto in AGENGINE._CLA_DATA.APObjects)
                {
                    string codigo = objeto.Code;
                    string pasta = objeto.Client + " / " + objeto.Farm + " / " + objeto.Field;
                    // When the group is empty, the trailing space is trimmed from the name.
                    string nome = objeto.Type + " " + objeto.Group;
                    // A record whose code matches no figure, or matches a figure that is not a
                    // point or polyline, gives null and is skipped.
                    var forma = publishShape(figureFromCode(codigo), pasta, nome.Trim(), Convert.ToBoolean(simplificar));
                    if (forma != null) formas.Add(forma.Value);
                }
            }
            // The message is shown both when nothing is classified and when no classified object
            // could be turned into a shape.
            if (formas.Count == 0)
            {
                MessageBox.Show("Não há objetos classificados.", I18n.TXT("@GOFARM_string70"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            string arquivo = publishFileName("Google Earth (*.kml)|*.kml");
            if (arquivo == null) return;
            writeKml(arquivo, formas);
            Teltano.Utils.TeltanoIO.OpenFileOrFolder(arquivo);
        }

        /// <summary>
        /// Turns the user's selection into shapes named by handle and grouped by layer, skipping
        /// every figure publishShape rejects.
        /// </summary>
        private List<(string pasta, string nome, List<Coordinate> coords, bool fechada)> publishSelection(bool simplificar)
        {
            var formas = new List<(string pasta, string nome, List<Coordinate> coords, bool fechada)>();
            // The translated prompt is used without its first character, as in gripsOrSelection.
            foreach (vdFigure figura in cmdSelection(I18n.TXT("@GOFARM_string4").Substring(1), "USER"))
            {
                // A figure with no layer is filed under "0".
                var forma = publishShape(figura, figura.Layer?.Name ?? "0", figura.Handle.ToString(), simplificar);
                if (forma != null) formas.Add(forma.Value);
            }
            return formas;
        }

        /// <summary>
        /// A point or polyline in longitude/latitude (from the drawing's coordinate system),
        /// simplified with the SIMPLIFY tolerance when asked; null for other objects.
        /// </summary>
        private (string pasta, string nome, List<Coordinate> coords, bool fechada)? publishShape(vdFigure figura, string pasta, string nome, bool simplificar)
        {
            List<Coordinate> coords;
            bool fechada = false;
            // Null and deleted figures are rejected before the type checks.
            if (figura == null || figura.Deleted) return null;
            if (figura is vdPoint ponto)
            {
                coords = new List<Coordinate> { new Coordinate(ponto.InsertionPoint.x, ponto.InsertionPoint.y) };
            }
            else if (figura is vdPolyline polyline && polyline.VertexList.Count > 1)
            {
                coords = polyline.VertexList.Select(v => new Coordinate(v.x, v.y)).ToList();
                // Closedness uses the same exact flag comparison as the other commands.
                fechada = polyline.Flag == VdConstPlineFlag.PlFlagCLOSE;
                // Simplification runs in drawing units, before reprojection, using the tolerance
                // SIMPLIFY.TOL.
                if (simplificar) coords = AGENGINE.AGE_SIMPLIFY_CURVE(coords, SIMPLIFY.TOL);
            }
            else return null;

            // The EPSG code is the first ";" field of _CS. For example, "4326;..." gives 4326.
            int epsg = Convert.ToInt32(_CS.Split(';')[0]);
            // Coordinates already in EPSG 4326 are passed through unchanged.
            if (epsg != 4326)
            {
                coords = coords.Select(c =>
                {
                    // Each vertex is reprojected on its own, X as longitude and Y as latitude.
                    Teltano.FieldData.Point p = Teltano.GeoAPI.CS_Convertion.Reproject(new Teltano.FieldData.Point(c.X, c.Y), epsg, 4326);
                    return new Coordinate(p.X, p.Y);
                }).ToList();
            }
            return (pasta, nome, coords, fechada);
        }

        /// <summary>
        /// Asks for the output file; null means the save dialog was cancelled.
        /// </summary>
        private string publishFileName(string filter)
        {
            // The suggested name is the drawing's base name, which is empty for a drawing that was
            // never saved.
            using (SaveFileDialog dialogo = new SaveFileDialog { Filter = filter, FileName = Path.GetFileNameWithoutExtension(doc.FileName) })
                return dialogo.ShowDialog() == DialogResult.OK ? dialogo.FileName : null;
        }

        private static void writeKml(string arquivo, List<(string pasta, string nome, List<Coordinate> coords, bool fechada)> formas)
        {
            // The KML 2.2 namespace is applied to every element below.
            XNamespace k = "http://www.opengis.net/kml/2.2";
            XElement geometria((string pasta, string nome, List<Coordinate> coords, bool fechada) f)
            {
                // Closed shapes repeat their first coordinate at the end, because a KML LinearRing
                // must end where it starts.
                List<Coordinate> c = f.fechada ? f.coords.Concat(new[] { f.coords[0] }).ToList() : f.coords;
                // Each coordinate is written as "x,y,0" in invariant culture, so the decimal mark
                // is a dot in any locale and the altitude is 0.
                XElement lista = new XElement(k + "coordinates", string.Join(" ", c.Select(p => p.X.ToString(CultureInfo.InvariantCulture) + "," + p.Y.ToString(CultureInfo.InvariantCulture) + ",0")));
                // A single coordinate is written as a Point, whatever fechada says.
                if (f.coords.Count == 1) return new XElement(k + "Point", lista);
                if (f.fechada) return new XElement(k + "Polygon", new XElement(k + "outerBoundaryIs", new XElement(k + "LinearRing", lista)));
                return new XElement(k + "LineString", lista);
            }
            // GroupBy makes one Folder per distinct folder name, in the order each name first
            // appears. An existing file is overwritten.
            new XDocument(new XElement(k + "kml", new XElement(k + "Document",
                new XElement(k + "name", Path.GetFileNameWithoutExtension(arquivo)),
                formas.GroupBy(f => f.pasta).Select(g => new XElement(k + "Folder",
                    new XElement(k + "name", g.Key),
                    g.Select(f => new XElement(k + "Placemark", new XElement(k + "name", f.nome), geometria(f)))))))).Save(arquivo);
        }

        private static string toGeoJson(List<(string pasta, string nome, List<Coordinate> coords, bool fechada)> formas)
        {
            // Each position is a two-number [x, y] array with no altitude.
            JArray posicoes(IEnumerable<Coordinate> c) => new JArray(c.Select(p => new JArray(p.X, p.Y)));
            JArray features = new JArray();
            foreach (var f in formas)
            {
                JObject geometria;
                if (f.coords.Count == 1) geometria = new JObject { ["type"] = "Point", ["coordinates"] = new JArray(f.coords[0].X, f.coords[0].Y) };
                else if (f.fechada) geometria = new JObject { ["type"] = "Polygon", ["coordinates"] = new JArray { posicoes(f.coords.Concat(new[] { f.coords[0] })) } };
                else geometria = new JObject { ["type"] = "LineString", ["coordinates"] = posicoes(f.coords) };
                // The folder value goes into the "layer" property, and the shape's name into
                // "name".
                features.Add(new JObject
                {
                    ["type"] = "Feature",
                    ["properties"] = new JObject { ["layer"] = f.pasta, ["name"] = f.nome },
                    ["geometry"] = geometria
                });
            }
            // The whole FeatureCollection is returned as one string.
            return new JObject { ["type"] = "FeatureCollection", ["features"] = features }.ToString();
        }

        #endregion

        #region HELPERS

        /// <summary>
        /// The allowed limits: the registered areas of the area register (read once per login, or
        /// again with recarregar, after areas were registered or drawn from the register) and, of
        /// those, the ones matched by the closed polylines of the fields layer
        /// (AGE_ALLOWED_LIMITS_SELECTED).
        /// </summary>
        private void populateAllowedLimits(bool recarregar)
        {
            try
            {
                // The register areas are added on the first call, or on every call when recarregar
                // is true.
                if (recarregar || !AreasJaCarregadas)
                {
                    foreach (List<Teltano.FieldData.Point> area in tela_reg._areaRet.LBoundaries)
                    {
                        // Areas with fewer than 3 points cannot form a polygon and are skipped.
                        if (area == null || area.Count < 3) continue;
                        // Two areas count as the same when they have the same point count and the
                        // same first point. Areas that match on those two but differ elsewhere are
                        // not added again.
                        bool existe = AGENGINE.AGE_ALLOWED_LIMITS.Any(l => l.Count == area.Count && l[0].X == area[0].X && l[0].Y == area[0].Y);
                        if (!existe) AGENGINE.AGE_ALLOWED_LIMITS.Add(area);
                    }
                    // Set after the loop, so an exception part way through leaves the flag false
                    // and the next call tries again.
                    AreasJaCarregadas = true;
                }

                List<List<Teltano.FieldData.Point>> talhoes = new List<List<Teltano.FieldData.Point>>();
                // Without a fields layer, an empty field list is still handed to the engine.
                vdLayer layFields = doc.Layers.FindName(LAY_FIELDS);
                if (layFields != null)
                {
                    foreach (vdFigure figura in layFields.GetReferenceObjects())
                    {
                        vdPolyline polyline = figura as vdPolyline;
                        // Only closed polylines, by exact flag, with at least 3 vertices are used.
                        if (polyline == null || polyline.Flag != VdConstPlineFlag.PlFlagCLOSE || polyline.VertexList.Count < 3) continue;
                        List<Teltano.FieldData.Point> pontos = polyline.VertexList.Select(v => new Teltano.FieldData.Point { X = v.x, Y = v.y }).ToList();
                        // Each field ring is closed by repeating its first point.
                        pontos.Add(pontos[0]);
                        talhoes.Add(pontos);
                    }
                }
                // The closed field rings go to AGE_FILTER_CANDIDATES.
                AGENGINE.AGE_FILTER_CANDIDATES(talhoes, 1, 0.8, true, true);
            }
            catch (Exception ex)
            {
                // Errors are shown and not rethrown, so the caller carries on.
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Puts the commands panel in the state of the PIN toggle: expanded when pinned, else
        /// collapsed above GOAGX.
        /// </summary>
        private void CommandsPanelExpandedCheck()
        {
            // The collapsed height is GOAGX's top minus one, so the panel ends just above it. The
            // height is written only when it differs.
            if (commandsPanelExpanded) expandCommandsPanel();
            else if (commandsPanel.Height != GOAGX.Location.Y - 1) commandsPanel.Height = GOAGX.Location.Y - 1;
        }

        /// <summary>
        /// The same table under the argument names of the legend of GOPLL: title row (width
        /// textHeight, height defColumnWidth, text borderWidth), headers, body rows with their
        /// legend colours, footer rows, and a block when generateImage.
        /// </summary>
        private vdSelection generateTable(object plt, string tableTitle, double textHeight, double defColumnWidth, double borderWidth,
                                    List<string> table1Title, List<double> table1TitleWidth, double table1TitleHeight, double table1TextHeight,
                                    List<List<string>> table1Roof, double table1Margin, double table1DegradeHeight,
                                    List<List<string>> table2Roof, double table2Margin, double table2DegradeHeight, List<double> table2Columns,
                                    List<Color> rgbLegend, bool generateImage, string code)
        {
            // plt is passed on as a gPoint. Anything else becomes null through the as cast.
            return generateTable(plt as gPoint, tableTitle, textHeight, defColumnWidth, borderWidth,
                table1Title, table1TitleWidth, table1TitleHeight, table1TextHeight,
                table1Roof, table1Margin, table1DegradeHeight,
                table2Roof, table2Margin, table2DegradeHeight, table2Columns,
                rgbLegend, generateImage, code);
        }

        /// <summary>
        /// The gripped objects, or (when nothing is gripped) the objects the user selects.
        /// </summary>
        private vdSelection gripsOrSelection()
        {
            vdSelection selecao = new vdSelection();
            // The selection is linked to doc without being registered with it.
            selecao.SetUnRegisterDocument(doc);
            selecao.AddRange(doc.GetGripSelection());
            // When nothing is gripped, the selection is replaced by the user's selection, which
            // may be empty. Callers check Count or simply loop over nothing.
            if (selecao.Count == 0) selecao = cmdSelection(I18n.TXT("@GOFARM_string4").Substring(1), "USER");
            return selecao;
        }

        #endregion
    }
}
