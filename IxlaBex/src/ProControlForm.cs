/*
 * Builds a window holding one VdProControl drawing control whose settings are applied in code when
 * the form is constructed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using VdProControl;

namespace IxlaBex
{
    public partial class ProControlForm : Form
    {
        private Form refForm;
        /// <summary>
        /// Created and configured only in InitializeComponent, then added as the form's child
        /// control.
        /// </summary>
        private VdProControl.VdProControl NewProControl;
        private IContainer components = null;

        public ProControlForm()
        {
            // Must run first, because it creates NewProControl before any other member could use
            // it.
            InitializeComponent();
        }
        protected override void Dispose(bool disposing)
        {
            // Owned components are released only on explicit Dispose, not during finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout stays suspended during setup, then runs once.
        /// </summary>
        private void InitializeComponent()
        {
            NewProControl = new VdProControl.VdProControl();
            SuspendLayout();
            // 
            // NewProControl
            // 
            NewProControl.ActionValidates = 0;
            NewProControl.AltTTFFont = null;
            NewProControl.AutoSize = true;
            NewProControl.BackupOnSave = false;
            NewProControl.BorderStyle = VdProControl.BorderStyleF.None;
            NewProControl.CrossSize = 50;
            NewProControl.CursorColor = "(0,0,0)";
            NewProControl.CurveResolution = 500;
            NewProControl.DisplayFrames = VdProControl.FrameDisplay.Right | VdProControl.FrameDisplay.Bottom | VdProControl.FrameDisplay.Top | VdProControl.FrameDisplay.Left;
            NewProControl.DwgCodePage = "SYSTEM";
            NewProControl.EnableAutoGripOn = true;
            NewProControl.EnablePopupForm = true;
            NewProControl.EnableProgressBar = true;
            NewProControl.EnableToolTips = true;
            NewProControl.EnableURLs = true;
            NewProControl.FreezeDrawEntityEvents = true;
            NewProControl.GestureActions = VectorDraw.Professional.Actions.TouchGestureActions.All;
            NewProControl.Grid_Font = "Tahoma";
            NewProControl.Grid_ReadOnly = false;
            NewProControl.Grid_SelectedObject = null;
            NewProControl.GripColor = "(0,0,255)";
            NewProControl.GripSize = 10;
            NewProControl.IMGSaveSize = 768;
            NewProControl.LicVAL = "";
            NewProControl.Location = new Point(8, 8);
            NewProControl.Margin = new Padding(0);
            NewProControl.MaxNumberOfCommandsShown = 10;
            NewProControl.MouseIcon = null;
            NewProControl.MouseIconFile = null;
            NewProControl.MouseLogic = VectorDraw.Professional.vdObjects.vdDocument.MouseLogicEnum.Zoom_Standard;
            NewProControl.MousePointer = VDrawI5.VdConstMouse.VDIDC_DEFAULT;
            NewProControl.Name = "NewProControl";
            NewProControl.OSnapColor = "(255,255,0)";
            NewProControl.OSnapSize = 10;
            NewProControl.PenCaps = VDrawI5.VdConstPenCaps.PENCAPS_OFF;
            NewProControl.PickSize = 15;
            NewProControl.PopupBackColor = (System.Int32)(-1);
            NewProControl.PopupFormShowIcons = true;
            NewProControl.PopupFormWidth = 250;
            NewProControl.PopuphighlightColor = (System.Int32)(-16746281);
            NewProControl.PropFileName = "";
            NewProControl.RubberBandColor = "(0,0,0)";
            NewProControl.RulerBackColor = "(250,250,210)";
            NewProControl.RulerIsInMillimeters = true;
            NewProControl.RulerIsModelInPrinterPaper = false;
            NewProControl.RulerIsVisible = false;
            NewProControl.ScrollBar = 3;
            NewProControl.ShowPopupFormPerigram = true;
            NewProControl.ShowWCSAxis = VDrawI5.VdConstUCSIcon.UCSICON_Hide;
            NewProControl.Size = new Size(1060, 624);
            NewProControl.StatusBar = true;
            NewProControl.StatusBarMenu = false;
            NewProControl.StatusBarOptionGrid = true;
            NewProControl.StatusBarOptionOrtho = true;
            NewProControl.StatusBarOptionOsnap = true;
            NewProControl.StatusBarOptionSnap = true;
            NewProControl.StatusBarPaper = false;
            NewProControl.TabIndex = 1;
            NewProControl.UndoMode = true;
            NewProControl.VdrawRes = "";
            // 
            // ProControlForm
            // 
            AutoScaleDimensions = new SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1209, 607);
            Controls.Add(NewProControl);
            Name = "ProControlForm";
            Text = "Form2";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
