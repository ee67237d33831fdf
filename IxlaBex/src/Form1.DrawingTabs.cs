/*
 * Runs the strip of drawing tabs. Each DrawingControlItem in drawingControlItems ties a tab panel,
 * its activate and close buttons, and a VdProControl, and also stores that drawing's coordinate
 * system and last command. Clicking an activate button saves those two values into the outgoing
 * item, swaps the tab colors, and points activeVdControl, doc, _CS and lastButton at the chosen
 * item before calling defineLayers(false) and openFileSettings. Closing goes through removeTab,
 * which may offer to save, choose a neighbour to activate, dispose the removed control and lay the
 * tabs out again. Hover and leave handlers only recolor.
 */
namespace IxlaBex
{
    using System;
    using System.IO;

    using System.ComponentModel;

    using System.Drawing;

    using System.Windows.Forms;

    using System.Linq;

    using AGK_Translation_Loader;

    public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Shows a tooltip for a tab's activate button and gives hover feedback. The active tab
        /// keeps its inverted colors, with globalTextColor as the panel background and
        /// globalBackColor as the button text. Any other tab's panel gets a fixed hover color.
        /// </summary>
        private void NewDrawingButton_MouseHover(object sender, EventArgs e)
        {
            try
            {

                Button eButton = sender as Button;
                if (eButton == null) return;

                Panel panel = eButton.Parent as Panel;
                if (panel == null) return;
                
                //get the old active item 
                DrawingControlItem oldActiveItem = getActiveDrawingControl(activeVdControl);
                // Without an active item there is nothing to compare the hovered button against,
                // so the handler does nothing.
                if (oldActiveItem == null) return;

                //get the item from the button sender
                DrawingControlItem eItem = drawingControlItems.FirstOrDefault(ctrl => ctrl.ActivateButton == eButton);
                if (eItem == null)
                    return;
                // A document with a file name shows that name without folder or extension, so
                // C:\maps\plan.dxf gives "plan". Otherwise the tooltip repeats the button caption.
                if (eItem.ProControl.FrameControl.BaseControl.ActiveDocument.FileName != "")
                    toolTip.SetToolTip(eButton, Path.GetFileNameWithoutExtension(eItem.ProControl.FrameControl.BaseControl.ActiveDocument.FileName));
                else
                    toolTip.SetToolTip(eButton, eButton.Text);

                // Reapplying the active scheme here keeps the active tab looking selected while
                // the pointer is over it.
                if (eButton == oldActiveItem.ActivateButton)
                {
                    oldActiveItem.ControlPanel.BackColor = globalTextColor;
                    oldActiveItem.ActivateButton.ForeColor = globalBackColor;
                    oldActiveItem.CloseButton.ForeColor = globalBackColor;
                }
                else
                {
                    panel.BackColor = Color.FromArgb(89, 98, 113);
                }
            }
            catch (Exception caught)
            {
                // Exceptions are caught so they never leave the event handler, and the full
                // exception text is shown in an error box.
                MessageBox.Show(caught.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Switches the visible drawing to the tab whose activate button was clicked.
        /// </summary>
        private void ActivateButton_Click(object sender, EventArgs e)
        {
            try
            {

                Button button = sender as Button;
                if (button == null) return;

                Panel panel = button.Parent as Panel;
                if (panel == null) return;
                
                DrawingControlItem oldActiveItem = getActiveDrawingControl(activeVdControl);

                // Clicking the tab that is already active returns before any state is saved or
                // colors change.
                if (button == oldActiveItem.ActivateButton) return;

                // The outgoing drawing keeps its coordinate system and last command, so switching
                // back to it restores them.
                oldActiveItem.CS = _CS;
                oldActiveItem.LastCommand = lastButton;

                #region Change old active button colors
                // The outgoing tab goes back to the normal scheme: text in globalTextColor on a
                // globalBackColor panel.
                oldActiveItem.ActivateButton.ForeColor = globalTextColor;
                oldActiveItem.CloseButton.ForeColor = globalTextColor;
                oldActiveItem.ControlPanel.BackColor = globalBackColor;

                #endregion

                // The clicked tab's item is found by reference equality on its activate button.
                DrawingControlItem newActiveItem = drawingControlItems.FirstOrDefault(ctrl => ctrl.ActivateButton == button);
                if (newActiveItem == null)
                    return;


                #region Change new active button colors
                // The incoming tab gets the inverted scheme used to mark the active tab.
                newActiveItem.ActivateButton.ForeColor = globalBackColor;
                newActiveItem.CloseButton.ForeColor = globalBackColor;
                newActiveItem.ControlPanel.BackColor = globalTextColor;
                #endregion

                // Set old and new active vdControls   
                activeVdControl = newActiveItem.ProControl;
                // doc must follow activeVdControl, because the rest of the form works on doc as
                // the current drawing.
                doc = activeVdControl.FrameControl.BaseControl.ActiveDocument;
                
                // Set old and new active cs
                _CS = newActiveItem.CS;

                // Restores the command that was last used in this drawing, which was stored when
                // the user left it.
                lastButton = newActiveItem.LastCommand;

                // These run only after activeVdControl, doc and _CS refer to the new drawing.
                defineLayers(false);
                openFileSettings();

                // The new control is shown before the old one is hidden.
                activeVdControl.Show();
                oldActiveItem.ProControl.Hide();
            }
            catch (Exception caught)
            {
                MessageBox.Show(caught.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Undoes the hover effect of NewCloseButton_MouseHover when the pointer leaves a close
        /// button.
        /// </summary>
        private void NewCloseButton_MouseLeave(object sender, EventArgs e)
        {
            try
            {
                Button eButton = sender as Button;
                if (eButton == null) return;

                Panel panel = eButton.Parent as Panel;
                if (panel == null) return;

                DrawingControlItem oldActiveControlItem = getActiveDrawingControl(activeVdControl);
                if (oldActiveControlItem == null) return;

                // On the active tab, the inverted colors are restored and the red background is
                // cleared. MouseOverBackColor is also reset so the flat button stops painting red.
                if (eButton == oldActiveControlItem.CloseButton)
                {
                    oldActiveControlItem.ControlPanel.BackColor = globalTextColor;
                    oldActiveControlItem.ActivateButton.ForeColor = globalBackColor;
                    oldActiveControlItem.CloseButton.ForeColor = globalBackColor;

                    oldActiveControlItem.CloseButton.BackColor = Color.Transparent;
                    eButton.FlatAppearance.MouseOverBackColor = Color.Transparent;
                }
                else
                {
                    // An inactive tab's panel returns to a fixed color, and its close button loses
                    // the red background.
                    panel.BackColor = Color.FromArgb(59, 68, 83);

                    eButton.BackColor = Color.Transparent;
                    eButton.FlatAppearance.MouseOverBackColor = Color.Transparent;
                }
            }
            catch (Exception caught)
            {
                MessageBox.Show(caught.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }
        #region Functions
        /// <summary>
        /// Hands the close button's parent panel to removeTab. The bool result is not needed here,
        /// because a tab that is kept simply stays in place.
        /// </summary>
        private void NewCloseButton_Click(object sender, EventArgs e)
        {
            try
            {
                Button eButton = sender as Button;
                if (eButton == null) return;

                Panel panel = eButton.Parent as Panel;
                if (panel == null) return;

                removeTab(panel);
            }
            catch (Exception caught)
            {
                MessageBox.Show(caught.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);                
            }
        }

        /// <summary>
        /// Marks a close button in red while the pointer is over it. The tab's panel is colored the
        /// same way as in NewDrawingButton_MouseHover.
        /// </summary>
        private void NewCloseButton_MouseHover(object sender, EventArgs e)
        {
            try
            {  
                Button eButton = sender as Button;
                if (eButton == null) return;

                Panel panel = eButton.Parent as Panel;
                if (panel == null) return;

                DrawingControlItem oldActiveControlItem = getActiveDrawingControl(activeVdControl);

                if (oldActiveControlItem == null) return;

                if (eButton == oldActiveControlItem.CloseButton)
                {
                    oldActiveControlItem.ControlPanel.BackColor = globalTextColor;
                    oldActiveControlItem.ActivateButton.ForeColor = globalBackColor;
                    oldActiveControlItem.CloseButton.ForeColor = globalBackColor;
                    // Both BackColor and FlatAppearance.MouseOverBackColor are set, so the red
                    // shows whichever one the flat button paints.
                    oldActiveControlItem.CloseButton.BackColor = Color.Red;
                    eButton.FlatAppearance.MouseOverBackColor = Color.Red;

                }
                else

                {
                    panel.BackColor = Color.FromArgb(89, 98, 113);
                    eButton.BackColor = Color.Red;
                    eButton.FlatAppearance.MouseOverBackColor = Color.Red;
                }
            }
            catch (Exception caught)
            {
                MessageBox.Show(caught.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Closes the tab that owns panel. Returns true once it is removed. Returns false when no
        /// active item exists, the panel matches no item, the user cancels, saving fails, or an
        /// exception is caught.
        /// </summary>
        private bool removeTab(Panel panel)
        {
            try
            {
                DrawingControlItem oldActiveItem = getActiveDrawingControl(activeVdControl);

                if(oldActiveItem == null)
                {
                    return false;
                }

                // The tab to close is found by its panel. It may or may not be the active tab.
                DrawingControlItem currentItem = drawingControlItems.FirstOrDefault(ctrl => ctrl.ControlPanel == panel);

                if (currentItem == null)
                    return false;

                // se o arquivo foi modificado e não salvo
                if (currentItem.ProControl.FrameControl.BaseControl.ActiveDocument.IsModified)
                {
                    // Removes the leading "*" from the caption so the prompt shows the plain name,
                    // for example "*plan" becomes "plan".
                    string removeAsterisco = currentItem.ActivateButton.Text.StartsWith("*") ? currentItem.ActivateButton.Text.Split('*').Last() : currentItem.ActivateButton.Text;
                    // pergunta usuario se ele deseja salvar o trabalho antes de fechar                    
                    DialogResult dialogResult = MessageBox.Show(
                                                    $"{I18n.TXT("@GOFARM_string85")} {removeAsterisco}?",
                                                    I18n.TXT("@GOFARM_ttp7"),
                                                    MessageBoxButtons.YesNoCancel,
                                                    MessageBoxIcon.Question
                                                );

                    // Cancel keeps the tab open.
                    if (dialogResult == DialogResult.Cancel)
                    {
                        return false;
                    }

                    // Yes keeps the tab only if SaveDoc reports failure. No falls through and
                    // closes without saving.
                    if (dialogResult == DialogResult.Yes)
                    {
                        bool hadSave = SaveDoc(currentItem, true, false);

                        if (!hadSave)
                            return false;
                    }
                }

                // When this is the only tab, addDrawing is called while the old item is still in
                // drawingControlItems and ControlsPanel. The old item is removed only afterwards.
                if (drawingControlItems.Count == 1)// existe no máximo 1: abre um novo desenho antes de remover o atual
                {
                    // The control reference is kept before removal so it can be disposed after it
                    // leaves ControlsPanel.
                    VdProControl.VdProControl controlToRemove = oldActiveItem.ProControl;
                    drawingsPanel.Controls.Remove(oldActiveItem.ControlPanel);
                    addDrawing();
                    drawingControlItems.Remove(oldActiveItem);
                    ControlsPanel.Controls.Remove(oldActiveItem.ProControl);
                    ((Component)controlToRemove).Dispose();
                    // openFileSettings runs after removal, so it works against whatever drawing is
                    // current at that point.
                    openFileSettings();
                    
                }
                else if (oldActiveItem.ControlPanel != panel)
                {
                    // Closing an inactive tab leaves the active drawing, doc and _CS untouched.
                    // Only that tab's panel, control and item are removed and disposed.
                    drawingsPanel.Controls.Remove(currentItem.ControlPanel);
                    ControlsPanel.Controls.Remove(currentItem.ProControl);
                    drawingControlItems.Remove(currentItem);
                    ((Component)currentItem.ProControl).Dispose();
                }
                else
                {
                    // Closing the active tab while at least two tabs exist: count is not 1, and it
                    // cannot be 0 because currentItem was found.
                    VdProControl.VdProControl controlToRemove = oldActiveItem.ProControl;
                    int indexToRemove = drawingControlItems.IndexOf(currentItem);
                    DrawingControlItem newActiveDrawingItem = null;

                    // The tab to its left becomes active, or the next one when the closed tab is
                    // first. Of four tabs, closing index 2 activates index 1, and closing index 0
                    // activates the former index 1.
                    if (indexToRemove == 0)
                        newActiveDrawingItem = drawingControlItems[1];
                    else
                        newActiveDrawingItem = drawingControlItems[indexToRemove - 1];

                    // The same state swap as in ActivateButton_Click is done before the old item
                    // is removed, so doc and _CS never refer to a disposed control.
                    activeVdControl = newActiveDrawingItem.ProControl;
                    doc = activeVdControl.FrameControl.BaseControl.ActiveDocument;
                     
                    _CS = newActiveDrawingItem.CS;
                    lastButton = newActiveDrawingItem.LastCommand;
                    defineLayers(false);
                    // As on a tab click, the drawing's coordinate system and classification file
                    // are applied again.
                    openFileSettings();


                    // The new active tab gets the inverted active colors.
                    newActiveDrawingItem.ActivateButton.ForeColor = globalBackColor;
                    newActiveDrawingItem.CloseButton.ForeColor = globalBackColor;
                    newActiveDrawingItem.ControlPanel.BackColor = globalTextColor;


                    // The new control is shown before the old control is removed and disposed.
                    activeVdControl.Show();
                    drawingsPanel.Controls.Remove(oldActiveItem.ControlPanel);
                    ControlsPanel.Controls.Remove(oldActiveItem.ProControl);
                    drawingControlItems.Remove(oldActiveItem);
                    ((Component)controlToRemove).Dispose();
                    openFileSettings();
                }
                

                // newDrawingTab is moved to the last child index, so the layout loop below places
                // it after every drawing tab.
                drawingsPanel.Controls.SetChildIndex(newDrawingTab, drawingsPanel.Controls.Count -1);

                // Tabs are laid out left to right by child index, and each keeps its Y. With
                // panelsWidth 120 and three children, the X positions are 0, 120 and 240.
                for (int i = 0; i < drawingsPanel.Controls.Count; i++)
                {
                    drawingsPanel.Controls[i].Location = new System.Drawing.Point(panelsWidth * i, drawingsPanel.Controls[i].Location.Y);
                }

                return true;
            }
            catch (Exception caught)
            {
                // On an exception the error is shown and false is returned. Any removal steps
                // already done stay done.
                MessageBox.Show(caught.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        
        #endregion

        #region Dispose   
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose, not during finalization. The
            // base class always gets its own cleanup afterwards.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion 
    }
}
