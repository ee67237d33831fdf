/*
 * Lays out the main form and sets up the VectorDraw control, then handles the events that control
 * raises while drawings are opened and commands run. setControlsPositions sizes the panels from
 * the form and the screen, and it scales the toolstrip buttons from two reference buttons.
 * setVdControlConfig sets the rendering and command-line appearance, hooks the document and
 * control events to the handlers below, and loads a block that the drawing needs. commandInit and
 * commandEnd bracket each command run by a button. They share osnap, lastButton and agroButton
 * state, which Doc_ActionStart and CommandLine_CommandExecute read to decide whether to cancel an
 * action or accept a command.
 */
using System;
using System.Windows.Forms;
using VectorDraw.Geometry;
using VectorDraw.Actions;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Render;
using System.Drawing;
using VectorDraw.Professional.Dialogs;
using Microsoft.Win32;
using VectorDraw.Professional.Control;
using System.ComponentModel;
using AGK_Translation_Loader;
using System.Drawing.Drawing2D;



#pragma warning disable 0219
namespace IxlaBex
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Define tamanho do form, tamanho e posição dos controles.
        /// </summary>
        private void setControlsPositions()
        {
            // Tamanho mínimo para que a UI se mantenha corretamente.
            MinimumSize = new Size(Screen.FromHandle(Handle).WorkingArea.Width / 2, Screen.FromHandle(Handle).WorkingArea.Height / 2);

            // Tamanho máximo para que a UI se mantenha corretamente.
            MaximumSize = new Size(Screen.FromHandle(Handle).WorkingArea.Width, Screen.FromHandle(Handle).WorkingArea.Height);

            // buttonsPanel takes the form's full width and keeps its designer height, with a
            // 3-pixel left offset.
            buttonsPanel.Size = new Size(Width, buttonsPanel.Size.Height);
            buttonsPanel.Location = new Point(3, buttonsPanel.Location.Y);

            // Centraliza entre logo e buttões de janela.
            LoginButton.Location = new Point(Width * 80 / 100, 3);

            // The top of ControlsPanel is commandsPanel's top plus GOAGX's Y less one pixel. For
            // example, 40 + 60 - 1 gives 99.
            var y = commandsPanel.Location.Y + GOAGX.Location.Y - 1;

            ControlsPanel.Location = new Point(3, y);
            // ControlsPanel fills from y down to the form's bottom, keeping a 3-pixel margin on
            // each side. With a height of 800 and y at 99, its height is 800 - 99 - 3 = 698.
            ControlsPanel.Size = new Size(Width - 6, Height - y - 3);

            // The height is GOAGX.Y - 1 and the top stays where it is, so commandsPanel ends
            // exactly at the y where ControlsPanel begins. y is computed before this resize, and
            // it depends only on the unchanged top.
            commandsPanel.Size = new Size(Width - 6, GOAGX.Location.Y - 1);
            commandsPanel.Location = new Point(3, commandsPanel.Location.Y);

            drawingsPanel.Location = new Point(0, 0);
            drawingsPanel.Size = new Size(this.Size.Width - 6, drawingsPanel.Size.Height);

            // The new-drawing tab is a square whose side equals the drawings panel's height.
            newDrawingTab.Size = new Size(drawingsPanel.Height, drawingsPanel.Height);

            // The logo is kept 250 pixels in from the form's right edge.
            logoBox.Location = new Point(this.Width - 250, logoBox.Location.Y);

            // The window buttons are placed from the screen's working-area width, not the form's
            // width, and laid out right to left: close at the far right, maximize beside it, then
            // minimize. With each button 40 wide and a 1920 working area, they sit at X 1880, 1840
            // and 1800.
            btMinimize.Location = new Point(Screen.FromHandle(Handle).WorkingArea.Width - (btClose.Size.Width + btMaximize.Size.Width + btMinimize.Size.Width), 1);
            btMaximize.Location = new Point(Screen.FromHandle(Handle).WorkingArea.Width - (btClose.Size.Width + btMaximize.Size.Width), 1);
            btClose.Location = new Point(Screen.FromHandle(Handle).WorkingArea.Width - btClose.Size.Width, 1);

            #region Toolstrips size manager
            //Definindo tamanhos dos botões dos menus
            int sizeToolStripWidth = (50 * panButton.Size.Width) / 28;
            // Toolstrip buttons are scaled by 50/28 of panButton's size using integer division. A
            // 28x28 panButton gives 50x50, and a 35x35 one gives 62x62 (1750 / 28 = 62.5,
            // truncated).
            int sizeToolStripHeight = (50 * panButton.Size.Height) / 28;
            // Icons are scaled to panButton's own size, so they match the reference button while
            // the drop-down button around them is larger.
            layerToolStrip.ImageScalingSize = new Size(panButton.Size.Width, panButton.Size.Height);
            layerToolStrip.Location = new Point(layerToolStrip.Location.X, 0);
            // AutoSize is turned off so the explicit Size set next is kept.
            layerDropDownButton.AutoSize = false;
            layerDropDownButton.Size = new System.Drawing.Size(sizeToolStripWidth, sizeToolStripHeight);

            pointToolStrip.ImageScalingSize = new Size(panButton.Size.Width, panButton.Size.Height);
            pointToolStrip.Location = new Point(pointToolStrip.Location.X, 0);
            pointDropDownButton.AutoSize = false;
            pointDropDownButton.Size = new System.Drawing.Size(sizeToolStripWidth, sizeToolStripHeight);

            textToolStrip.ImageScalingSize = new Size(panButton.Size.Width, panButton.Size.Height);
            textToolStrip.Location = new Point(textToolStrip.Location.X, 0);
            textDropDownButton.AutoSize = false;
            textDropDownButton.Size = new System.Drawing.Size(sizeToolStripWidth, sizeToolStripHeight);

            blockToolStrip.ImageScalingSize = new Size(panButton.Size.Width, panButton.Size.Height);
            blockToolStrip.Location = new Point(blockToolStrip.Location.X, 0);
            blockDropDownButton.AutoSize = false;
            blockDropDownButton.Size = new System.Drawing.Size(sizeToolStripWidth, sizeToolStripHeight);

            copyClipToolStrip.ImageScalingSize = new Size(panButton.Size.Width, panButton.Size.Height);
            copyClipToolStrip.Location = new Point(copyClipToolStrip.Location.X, 0);
            copyClipDropDownButton.AutoSize = false;
            copyClipDropDownButton.Size = new System.Drawing.Size(sizeToolStripWidth, sizeToolStripHeight);

            propertiesToolStrip.ImageScalingSize = new Size(panButton.Size.Width, panButton.Size.Height);
            propertiesToolStrip.Location = new Point(propertiesToolStrip.Location.X, 0);
            propertiesDropDownButton.AutoSize = false;
            propertiesDropDownButton.Size = new System.Drawing.Size(sizeToolStripWidth, sizeToolStripHeight);

            distanceToolStrip.ImageScalingSize = new Size(panButton.Size.Width, panButton.Size.Height);
            distanceToolStrip.Location = new Point(distanceToolStrip.Location.X, 0);
            distanceDropDownButton.AutoSize = false;
            distanceDropDownButton.Size = new System.Drawing.Size(sizeToolStripWidth, sizeToolStripHeight);

            layoutToolStrip.ImageScalingSize = new Size(panButton.Size.Width, panButton.Size.Height);
            layoutToolStrip.Location = new Point(layoutToolStrip.Location.X, 0);
            layoutDropDownButton.AutoSize = false;
            layoutDropDownButton.Size = new System.Drawing.Size(sizeToolStripWidth, sizeToolStripHeight);


            // The second group of strips scales from configButton by 50/40 instead.
            int sizeToolStripWidthMetrics = (50 * configButton.Size.Width) / 40;
            int sizeToolStripHeightMetrics = (50 * configButton.Size.Height) / 40;
            // The larger of the two scaled sides is used for both, so these buttons are square. A
            // 40x32 configButton gives 50 and 40, and the result is 50x50.
            int sizeToolStripMax = sizeToolStripWidthMetrics > sizeToolStripHeightMetrics ? sizeToolStripWidthMetrics : sizeToolStripHeightMetrics;

            typeToolStrip.ImageScalingSize = new Size(configButton.Size.Width, configButton.Size.Height);
            toolStripDropDownButton1.AutoSize = false;
            toolStripDropDownButton1.Size = new System.Drawing.Size(sizeToolStripMax, sizeToolStripMax);

            coordsToolStrip.ImageScalingSize = new Size(configButton.Size.Width, configButton.Size.Height);
            coordsToolStripDropDownButton.AutoSize = false;
            coordsToolStripDropDownButton.Size = new Size(sizeToolStripMax, sizeToolStripMax);

            divisionToolStrip.ImageScalingSize = new Size(configButton.Size.Width, configButton.Size.Height);
            divisionToolStripDropDownButton.AutoSize = false;
            divisionToolStripDropDownButton.Size = new Size(sizeToolStripMax, sizeToolStripMax);

            optimizeLinesToolStrip.ImageScalingSize = new Size(configButton.Size.Width, configButton.Size.Height);
            optimizeLinesToolStripDropDownButton.AutoSize = false;
            optimizeLinesToolStripDropDownButton.Size = new Size(sizeToolStripMax, sizeToolStripMax);

            contextMenuStrip1.ShowImageMargin = false;

            // Cor do menu ao passar o cursor.
            this.typeToolStrip.Renderer = new ToolStripRenderer();
            // Each strip gets its own renderer instance.
            this.coordsToolStrip.Renderer = new ToolStripRenderer();
            this.divisionToolStrip.Renderer = new ToolStripRenderer();
            this.optimizeLinesToolStrip.Renderer = new ToolStripRenderer();
            this.blockToolStrip.Renderer = new ToolStripRenderer();
            this.copyClipToolStrip.Renderer = new ToolStripRenderer();
            this.propertiesToolStrip.Renderer = new ToolStripRenderer();
            this.distanceToolStrip.Renderer = new ToolStripRenderer();
            this.layoutToolStrip.Renderer = new ToolStripRenderer();
            this.pointToolStrip.Renderer = new ToolStripRenderer();
            this.textToolStrip.Renderer = new ToolStripRenderer();
            this.layerToolStrip.Renderer = new ToolStripRenderer();


            #endregion

        }

        /// <summary>
        /// Define todos os paraâmetros de exibições do VDctrlRender.
        /// </summary>
        private void setVdControlConfig()
        {
            // This prompt string is the idle prompt, and commandEnd puts it back after every
            // command.
            doc.CommandAction.Prompt(I18n.TXT("@GOFARM_string23"));
            doc.GlobalRenderProperties.SelectionPreview = vdRenderGlobalProperties.SelectionPreviewFlags.Section;
            doc.GlobalRenderProperties.ShowGripsOnActions = true;
            doc.GlobalRenderProperties.GripColor = Color.Cyan;
            doc.EnableAutoFocus = true;
            doc.GlobalRenderProperties.SelectionPreviewColor = Color.SteelBlue;
            doc.OsnapModePreserve = true;
            // The osnap mode combines LimitPoint with OsnapDefault. commandInit saves whatever
            // value is current so commandEnd can restore it.
            doc.osnapMode = OsnapMode.LimitPoint | OsnapDefault;

            // The status bar button texts are refreshed after the osnap settings above have been
            // applied.
            activeVdControl.FrameControl.UpdateStatusBarButtonsText();
            doc.GlobalRenderProperties.PickAdd = true;
            doc.Background = Color.FromArgb(0, 33, 40, 48);
            // These cursor colors are the Model-layout values. LayoutTab_Selected switches between
            // them and another set when the layout tab changes.
            doc.GlobalRenderProperties.CursorAxisColor = Color.FromArgb(0, 255, 255, 255);
            doc.GlobalRenderProperties.CursorPickColor = Color.FromArgb(0, 255, 255, 255);
            doc.GlobalRenderProperties.ReferenceCrossColor = Color.FromArgb(0, 255, 255, 255);
            activeVdControl.FrameControl.CommandLine.UserText.BackColor = SystemColors.Control;
            activeVdControl.FrameControl.CommandLine.UserText.ForeColor = Color.Black;
            activeVdControl.FrameControl.CommandLine.UserText.BorderStyle = BorderStyle.Fixed3D;
            activeVdControl.FrameControl.CommandLine.History.BorderStyle = BorderStyle.None;
            activeVdControl.FrameControl.CommandLine.History.ForeColor = Color.Black;
            activeVdControl.ForeColor = Color.Black;
            activeVdControl.FrameControl.CommandLine.UserText.Cursor = this.DefaultCursor;
            activeVdControl.FrameControl.CommandLine.History.Cursor = this.DefaultCursor;
            // The command line area takes the form-wide text and background colors, while its
            // history box keeps a fixed light gray.
            activeVdControl.FrameControl.CommandLine.ForeColor = globalTextColor;
            activeVdControl.FrameControl.CommandLine.BackColor = globalBackColor;
            activeVdControl.FrameControl.CommandLine.History.BackColor = Color.FromArgb(200, 200, 200);
            // Both scrollbars of the drawing area are hidden.
            activeVdControl.FrameControl.ScrollableControl.SetShowHscroll(false);
            activeVdControl.FrameControl.ScrollableControl.SetShowVscroll(false);

            Font originalFont = activeVdControl.FrameControl.CommandLine.Font;
            float fontSize = originalFont.Size;
            float newSize = 12;//Esse valor é necessário para ficar mais ou menos com o mesmo tamanho das letras do Ag.Engine (Para padronizar tamanho das letras)
            // Only the size changes here; the command line keeps its original font family.
            activeVdControl.FrameControl.CommandLine.Font = new Font(originalFont.Name, newSize);

            Font originalFontVisual = activeVdControl.FrameControl.CommandLine.History.Font;
            float fontSizeVisual = 10;//Esse valor é necessário para ficar mais ou menos com o mesmo tamanho das letras do Ag.Engine (Para padronizar tamanho das letras)
            activeVdControl.FrameControl.CommandLine.History.Font = new Font(originalFontVisual.Name, fontSizeVisual);
            // The drawing area uses the same family and size as the history box.
            activeVdControl.FrameControl.ScrollableControl.Font = new Font(originalFontVisual.Name, fontSizeVisual);

            // Regenera o desenho.
            doc.GlobalRenderProperties.TimerBreakForDraw = 300;
            doc.RenderingQuality = vdRender.RenderingQualityMode.UltraHigh;
            doc.MouseWheelZoomScale = 2;
            // Handlers are added with +=, so each call of this method adds another subscription to
            // every one of these events.
            doc.OnActionJobLoopEx += startCmd;
            // Doc_ActionStart can cancel an action that starts while a button command is armed,
            // and the start, finish, end and error handlers follow the action's life cycle.
            doc.ActionStart += Doc_ActionStart;
            doc.ActionFinish += finishCmd;
            doc.ActionEnd += endCmd;
            doc.ActionError += cancelError;
            activeVdControl.FrameControl.CommandLine.UserText.KeyDown += UserText_KeyDown;
            activeVdControl.FrameControl.CommandLine.CommandExecute += CommandLine_CommandExecute;
            // BaseControl_vdDragDrop opens dropped files, and HotKeys receives key presses made in
            // the drawing area.
            activeVdControl.FrameControl.BaseControl.vdDragDrop += BaseControl_vdDragDrop;
            activeVdControl.FrameControl.BaseControl.vdKeyDown += HotKeys;
            activeVdControl.FrameControl.CommandLine.UserTextEnterPressed += CommandLine_TextEnterPressed;
            activeVdControl.FrameControl.BaseControl.MouseDoubleClick += VdProControl1_MouseDoubleClick;
            doc.OnDrawFigure += doc_OnDrawFigure;


            // Coordinate changes on the control are routed to the commands panel's coordinate
            // handler.
            activeVdControl.ChangeCoord += commandsPanelControlCoord_MouseLeave;
            // Modifica ao abas.
            var p = activeVdControl.FrameControl.ScrollableControl.LayoutTab;
            // Owner drawing is required so that tabControl1_DrawItem paints the layout tabs
            // instead of the default renderer.
            p.DrawMode = TabDrawMode.OwnerDrawFixed;
            p.Appearance = TabAppearance.Normal;
            p.DrawItem += new DrawItemEventHandler(tabControl1_DrawItem);
            // Switching layout tabs recolors the cursor and grips through LayoutTab_Selected.
            activeVdControl.FrameControl.ScrollableControl.LayoutTab.Selected += LayoutTab_Selected;

            // The OR keeps any import flags already set and adds RemoveRootLayout.
            doc.FileProperties.ImportDWGFlags = doc.FileProperties.ImportDWGFlags | vdFileProperties.DWGImportFlags.RemoveRootLayout;
            doc.LockLayerFadeEffect = 70;
            // Locked layers are drawn faded, using the fade amount of 70 set just above.
            doc.LockLayerMethod = vdDocument.LockLayerMethodEnum.Fading;

            doc.ToolTipDispProps.SetOffsetXY(30, 10);//Deslocamento para a tooltip não ficar em cima do cursor...  
            doc.ToolTipDispProps.FrameColor = Color.Transparent;//cor da borda da Tooltip
            doc.ToolTipDispProps.BkColor = Color.Transparent;//Cor de fundo da Tooltip
            doc.ToolTipDispProps.TextColor = Color.White;//Cor do texto da Tooltip - Quando a cor do frame é transparente essa área ainda é exibida para calcular o tamanho da tooltip. 
            doc.ToolTipDispProps.FontStyle = new Font("Microsoft Sans Serif", 12);//Fonte para a cor da Tooltip, padrão: Arial.  
            doc.ToolTipDispProps.ToolTipAligment = StringAlignment.Near;//Alinhamento do texto exibido na tooltip. Padrão StringAlignment.Center, valores: StringAlignment.Center|StringAlignment.Near|StringAlignment.Far.  
            doc.ToolTipDispProps.BkColor = Color.DimGray;

            // Estilo da view cube.
            doc.ViewCube.Display = vdViewCube.ViewCubeDisplayFlags.NedTriad | vdViewCube.ViewCubeDisplayFlags.HomeButton | vdViewCube.ViewCubeDisplayFlags.MapMarkers | vdViewCube.ViewCubeDisplayFlags.MapMarkers | vdViewCube.ViewCubeDisplayFlags.MinimapClick | vdViewCube.ViewCubeDisplayFlags.NavigationWheel;
            // The view cube is drawn at 70 opacity.
            doc.ViewCube.Opacity = 70;
            // The block is looked up by name in the current document first. It is loaded from a
            // DWG file on disk only when absent. If loading also returns null, a warning is shown
            // and setup continues without the block.
            vdBlock myBlock = doc.Blocks.FindName("area_de_talhao");

            if (myBlock == null)
            {
                myBlock = doc.Blocks.AddFromFile("C:\\Teltano\\AgroCAD\\DWG\\area_de_talhao.dwg", true);
                if (myBlock == null)
                {
                    MessageBox.Show(I18n.TXT("@GOFARM_string38"), I18n.TXT("@GOFARM_string68"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }

            // The first child of the frame control's second child gets the form's background
            // color.
            if (activeVdControl.FrameControl.Controls[1]?.Controls[0] != null && activeVdControl.FrameControl.Controls[1].Controls[0].BackColor != null)
            {
                activeVdControl.FrameControl.Controls[1].Controls[0].BackColor = globalBackColor;
            }
            // When that child is a ToolStrip, its items are restyled: separators are hidden,
            // buttons, split buttons and labels get the form text color, and labels are stretched
            // to the bar's height.
            if (activeVdControl.FrameControl.Controls[1].Controls[0] != null && activeVdControl.FrameControl.Controls[1].Controls[0] as ToolStrip != null)
            {
                var barra = activeVdControl.FrameControl.Controls[1].Controls[0] as ToolStrip;
                foreach (var item in barra.Items)
                {
                    if (item is ToolStripSeparator)
                    {
                        ((ToolStripSeparator)item).Visible = false;
                    }
                    if (item is ToolStripSplitButton)
                    {
                        ((ToolStripSplitButton)item).ForeColor = globalTextColor;
                    }
                    if (item is ToolStripButton)
                    {
                        ((ToolStripButton)item).ForeColor = globalTextColor;
                    }
                    if (item is ToolStripLabel)
                    {
                        ((ToolStripLabel)item).ForeColor = globalTextColor;
                        var label = item as ToolStripLabel;
                        label.Height = barra.Height;
                    }
                    if (item is ToolStripProgressBar)
                    {
                    }
                }
            }
        }
        ///<summary>
        /// Abre ou cria um novo desenho.
        ///</summary>
        public void doubleClick(string fileString, bool newDrawing)
        {
            // For a new drawing, a minimized window is first restored as a borderless maximized
            // window limited to the screen's working area, and then a drawing tab is added. If
            // addDrawing returns false, nothing is opened. When newDrawing is false, the file
            // opens directly through openFile.
            if (newDrawing)
            {
                // Verifica se a janela está minimizada.
                if (this.WindowState == FormWindowState.Minimized)
                {
                    // Remove as bordas da janela.
                    this.FormBorderStyle = FormBorderStyle.None;

                    // Define tamanho máximo.
                    MaximumSize = new Size(Screen.FromHandle(this.Handle).WorkingArea.Width, Screen.FromHandle(this.Handle).WorkingArea.Height);

                    // Define tamanho maximizado.
                    MaximizedBounds = new System.Drawing.Rectangle(MaximizedBounds.X, MaximizedBounds.Y, Screen.FromHandle(this.Handle).Bounds.Width, Screen.FromHandle(this.Handle).WorkingArea.Height);

                    // Maximiza janela.
                    this.WindowState = FormWindowState.Maximized;
                    // The maximize button's image is swapped to the restore image because the
                    // window is now maximized.
                    btMaximize.BackgroundImage = Image.FromFile("C:\\Teltano\\AgEngine\\IMAGES\\MENU\\window-restore-white-32-48.png");
                }

                // Cria um novo desenho.
                bool status = addDrawing();

                // Caso não crie, encerra processo.
                if (status == false) return;
            }

            // Abre o desenho selecionado.
            openFile(fileString);
        }

        private void BaseControl_vdDragDrop(System.Windows.Forms.DragEventArgs drgevent, ref bool cancel)
        {
            // Setting cancel to true stops the control's own drop handling, so only the code below
            // runs.
            cancel = true;
            System.Windows.Forms.DataObject dropobj = new System.Windows.Forms.DataObject(drgevent.Data);

            // Each dropped file gets its own new drawing before it is opened. The first time
            // addDrawing fails, the remaining files are skipped, and files already opened stay
            // open.
            foreach (string file in dropobj.GetFileDropList())
            {
                bool status = addDrawing();
                if (status == false)
                {
                    break;
                }
                openFile(file);
            }
        }

        private void LayoutTab_Selected(object sender, TabControlEventArgs e)
        {
            // Any layout other than Model gets fully zeroed cursor colors and a blue grip color.
            // Model gets back the white cursor colors and cyan grips that setVdControlConfig sets.
            if (doc.ActiveLayOut.Name != "Model")
            {
                doc.GlobalRenderProperties.CursorAxisColor = Color.FromArgb(0, 0, 0, 0);
                doc.GlobalRenderProperties.CursorPickColor = Color.FromArgb(0, 0, 0, 0);
                doc.GlobalRenderProperties.ReferenceCrossColor = Color.FromArgb(0, 0, 0, 0);
                doc.GlobalRenderProperties.GripColor = Color.FromArgb(0, 0, 0, 255);
            }
            else
            {
                doc.GlobalRenderProperties.CursorAxisColor = Color.FromArgb(0, 255, 255, 255);
                doc.GlobalRenderProperties.CursorPickColor = Color.FromArgb(0, 255, 255, 255);
                doc.GlobalRenderProperties.ReferenceCrossColor = Color.FromArgb(0, 255, 255, 255);
                doc.GlobalRenderProperties.GripColor = Color.Cyan;
            }
        }

        /// <summary>
        /// Estiliza abas do desenho.
        /// </summary>
        private void tabControl1_DrawItem(object sender, DrawItemEventArgs e)
        {
            // Get the tab control.
            TabControl tab_control = sender as TabControl;
            // Each DrawItem call repaints the whole strip, not just the item in e.Index. It fills
            // the control's client area with the form background, then draws every tab.
            if (tab_control != null)
            {
                var area = tab_control.ClientRectangle;

                StringFormat format = new StringFormat();
                format.LineAlignment = StringAlignment.Center;
                format.Alignment = StringAlignment.Center;

                SolidBrush fe = new SolidBrush(globalBackColor);

                // Pinta área que rodeia abas de cor customizada.
                e.Graphics.FillRectangle(fe, area);

                SolidBrush fillBrush;
                Font f = e.Font;
                Brush s2 = new SolidBrush(Color.FromArgb(250, 250, 250)); // Cor de fundo das abas.

                TabControl tabControl = sender as TabControl;

                if (tabControl != null)  // Estiliza abas.
                {
                    for (int i = 0; i < tabControl.TabPages.Count; i++)
                    {
                        // The selected tab gets a near-white fill with black text. Other tabs get
                        // near-white text on the background painted above.
                        bool isCurrentTab = (tabControl.SelectedIndex == i) ? true : false;

                        Rectangle newBounds = tabControl.GetTabRect(i);

                        RectangleF tabBounds = tabControl.GetTabRect(i);

                        if (isCurrentTab)
                        {
                            e.Graphics.FillRectangle(s2, newBounds);
                            fillBrush = new SolidBrush(Color.Black);
                            e.Graphics.DrawString(tabControl.TabPages[i].Text, f, fillBrush, tabBounds, format);
                        }
                        else
                        {
                            fillBrush = new SolidBrush(Color.FromArgb(250, 250, 250));
                            e.Graphics.DrawString(tabControl.TabPages[i].Text, f, fillBrush, tabBounds, format);
                        }

                    }
                }
            }
        }

        /// <summary>
        ///Evento de quando for selecionado um bloco, esse for for executado no comando CommandLine.OnCommandExecute.
        ///</summary>
        private void CommandLine_CommandExecute(string commandname, bool isDefaultImplemented, ref bool success)
        {
            // success is set when a button command has run (lastButton above zero) or the command
            // is not built in. A built-in command typed while lastButton is 0 leaves success
            // unchanged.
            if (lastButton > 0 || isDefaultImplemented == false)
            {
                success = true;
                // Commands that are not built in are reported as unknown in the history, except
                // SHOWCOVERED.
                if (!isDefaultImplemented && commandname.ToUpper() != "SHOWCOVERED")
                    activeVdControl.FrameControl.CommandLine.History.AppendText("\r\n Unknown Command!!! " + commandname);
            }
        }

        private void BaseControl_MouseClick(object sender, MouseEventArgs e)
        {
            // A right click sends the Enter key, as message 0x100, to the command line's text box
            // through TranslateMessage and DispatchMessage.
            if (e.Button == MouseButtons.Right)
            {
                VectorDraw.WinMessages.MessageManager.MSG lm = new VectorDraw.WinMessages.MessageManager.MSG();
                lm.hwnd = vdProControl1.FrameControl.CommandLine.UserText.Handle;
                lm.lParam = IntPtr.Zero;
                lm.message = 0x100;
                lm.wParam = new IntPtr((int)Keys.Enter);

                VectorDraw.WinMessages.MessageManager.TranslateMessage(ref lm);
                VectorDraw.WinMessages.MessageManager.DispatchMessage(ref lm);
            }
        }

        private void tooltip_Draw(object sender, DrawToolTipEventArgs e)
        {
            // A new 12-point Arial font is created on each draw, and the text is placed 2 pixels
            // in from the top-left corner in black.
            Font newFont = new Font("Arial", 12f, FontStyle.Regular); // Nova fonte.

            e.DrawBackground(); // Pinta background.
            e.DrawBorder(); // Pinta borda.

            // Adiciona texto na tooltip.
            e.Graphics.DrawString(e.ToolTipText, newFont, System.Drawing.Brushes.Black, new System.Drawing.PointF(2, 2));
        }

        private void Doc_ActionStart(object sender, string actionName, ref bool cancel)
        {
            // While a button command is armed (lastButton above zero and agroButton true), any
            // action other than rectangle picking, panning and grip moving is cancelled.
            // agroButton then goes false, so only the first such action is cancelled until
            // commandEnd re-arms it.
            if (lastButton > 0 && agroButton && actionName != "BaseAction_ActionGetRectFromPointSelectDCS" && actionName != "BaseAction_ActionPan" && actionName != "BaseAction_CmdMoveGripPoints")
            {
                cancel = true;
                agroButton = false;

                // Cuts the history back to its last line break to drop the echo of the cancelled
                // action. If the text has lines but no "\r\n", the whole text goes.
                if (activeVdControl.FrameControl.CommandLine.History.Lines.Length > 0)
                {
                    activeVdControl.FrameControl.CommandLine.History.Text = activeVdControl.FrameControl.CommandLine.History.Text.Substring(0, Math.Max(0, activeVdControl.FrameControl.CommandLine.History.Text.LastIndexOf("\r\n")));
                }
                // A space is appended after the history is trimmed.
                activeVdControl.FrameControl.CommandLine.History.AppendText(" ");
            }
        }

        /// <summary>
        /// Limpa o PrevSet (seleção anterior)
        /// </summary>
        private void clearPrevset()
        {
            // The previous-selection set is emptied only when it exists and has items; otherwise
            // nothing changes.
            vdSelection prevSet = doc.Selections.FindName("VDRAW_PREVIOUS_SELSET");
            if (prevSet != null)
            {
                if (prevSet.Count > 0)
                    prevSet.RemoveAll();
            }
        }

        /// <summary>
        /// Limpa o gripset
        /// </summary>
        private void clearGripset()
        {
            // The grip set name includes the active layout's handle, so only the current layout's
            // grips are cleared.
            vdSelection gripSet = doc.Selections.FindName("VDGRIPSET_" + doc.ActiveLayOut.Handle.ToStringValue());
            if (gripSet != null)
            {
                if (gripSet.Count > 0)
                {
                    // VdGrid_SelectedObjectChange is subscribed only while grips are hidden and
                    // removed, then unsubscribed. Afterwards the property grid is pointed at the
                    // document itself.
                    activeVdControl.FrameControl.vdGrid.SelectedObjectChange += VdGrid_SelectedObjectChange;
                    gripSet.ShowGrips(false);
                    gripSet.RemoveAll();
                    activeVdControl.FrameControl.vdGrid.SelectedObjectChange -= VdGrid_SelectedObjectChange;
                    activeVdControl.FrameControl.vdGrid.SelectedObject = activeVdControl.ActiveDocument;
                }
            }
            // The redraw runs even when there was no grip set to clear.
            doc.Redraw(true);
        }

        /// <summary>
        /// Inicio de comando.
        /// </summary>
        private void commandInit(string shortCut, bool clearPrev, bool clearGrip, bool clearOsnap, bool regen, object sender = null)
        {
            // The current osnap is saved for commandEnd. lastButton and agroButton are cleared so
            // that Doc_ActionStart does not cancel the command's own actions, and the buttons are
            // disabled while it runs.
            previousOsnap = doc.osnapMode;
            lastButton = 0;
            agroButton = false;
            enableButtons(false);

            // A non-empty shortcut is posted as a command string after the user text is cleared,
            // so typed input is not mixed into it. An empty shortcut posts nothing.
            if (shortCut != "")
            {
                lastShortCut = shortCut;
                activeVdControl.FrameControl.CommandLine.UserText.Text = "";
                activeVdControl.FrameControl.CommandLine.UserText.Refresh();
                doc.PostCommandActionString(doc.ActionControl, shortCut);
                doc.ActionUtility.getUserString();

            }


            // clearOsnap limits snapping to LimitPoint for the length of the command.
            if (clearOsnap) doc.osnapMode = OsnapMode.LimitPoint;
            if (clearPrev) clearPrevset();
            if (clearGrip) clearGripset();

            System.Windows.Forms.Button button = sender as System.Windows.Forms.Button;
            // The triggering button's MouseLeave handler is removed here, and commandEnd adds it
            // back.
            if (button != null)
                button.MouseLeave -= buttons_MouseLeave;
            if (regen) doc.CommandAction.RegenAll();
            // Undo("begin") pairs with the Undo("end") at the end of commandEnd, so every
            // commandInit call needs a matching commandEnd.
            doc.CommandAction.Undo("begin");
        }

        /// <summary>
        /// Fim do comando.
        /// </summary>
        private void commandEnd(int lastbutton, bool clearPrev, bool clearGrips, bool defaultOsnap, bool regen, object sender = null)
        {
            // Storing a non-zero lastbutton re-enables the cancel check in Doc_ActionStart and the
            // success path in CommandLine_CommandExecute.
            lastButton = lastbutton;
            buttonURL = "";
            enableButtons(true);
            doc.Prompt(I18n.TXT("@GOFARM_string23"));
            doc.ToolTipText = "";
            activeVdControl.FrameControl.CommandLine.UserText.Text = "";
            activeVdControl.FrameControl.CommandLine.UserText.Refresh();
            // The restored osnap is the value saved by the most recent commandInit.
            if (defaultOsnap) doc.osnapMode = previousOsnap;
            if (clearPrev) clearPrevset();
            if (clearGrips) clearGripset();
            activeVdControl.FrameControl.CommandLine.History.AppendText("\r\n  " + I18n.TXT("@GOFARM_string24"));
            // agroButton is set back to true so that Doc_ActionStart can cancel the next unrelated
            // action.
            agroButton = true;
            // Undo and redo availability is refreshed once the command's changes are finished.
            enableUndoRedo();

            System.Windows.Forms.Button button = sender as System.Windows.Forms.Button;
            if (button != null)
                button.MouseLeave += buttons_MouseLeave;
            if (regen) doc.CommandAction.RegenAll();
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            doc.CommandAction.Undo("end");
        }

        /// <summary>
        /// Atualiza o desenho.
        /// </summary>
        private void VdProControl1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // A middle-button double click zooms to the drawing's extents.
            if (e.Button == MouseButtons.Middle)
                activeVdControl.CommandAction.Zoom("E", null, null);
        }

        /// <summary>
        /// Exibe distância e ângulo apenas quando ditar as coordenadas de comprimento da linha.
        /// </summary>
        private void distanceShow()
        {
            // The first point is requested with the prompt and tooltip set. Both are reset to idle
            // right after, including on cancel.
            doc.Prompt(I18n.TXT("@GOFARM_string25"));
            doc.ToolTipText = I18n.TXT("@GOFARM_string25");
            StatusCode state = doc.ActionUtility.getUserPoint(out gPoint point);
            doc.Prompt(I18n.TXT("@GOFARM_string23"));
            doc.ToolTipText = "";
            // On cancel or a null point, nothing more happens. Otherwise the point is stored in
            // userpointOne for the coordinate handler.
            if (state == StatusCode.Cancel || point == null) return;
            userpointOne = point;
            // VdProControl1_ChangeCoord is subscribed only while the rubber-band line from the
            // first point is shown. It is removed once getUserRefPointLine returns, so distance
            // and angle appear only during that step.
            vdProControl1.ChangeCoord += VdProControl1_ChangeCoord;
            doc.Prompt(I18n.TXT("@GOFARM_string26"));
            doc.ToolTipText = I18n.TXT("@GOFARM_string26");
            doc.ActionUtility.getUserRefPointLine(point);
            doc.Prompt(I18n.TXT("@GOFARM_string23"));
            doc.ToolTipText = "";
            vdProControl1.ChangeCoord -= VdProControl1_ChangeCoord;
        }
    }
}
