/*
 * A dialog that edits the compressor map settings of a LanbezaDevice directly on the device
 * object. It shows the map file and three variables: massflow, inlet pressure and outlet pressure.
 * It loads a map file through an open dialog. For each variable it opens frmSelectDeviceVariable,
 * and unless that dialog is aborted it copies the chosen variable, scale and offset into the
 * device's CompressorMap and swaps the auxiliary logging variable when the selection changed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SolmeMex
{
    internal class frmCompressorMapSettings : System.Windows.Forms.Form
    {
        /// <summary>
        /// Device whose CompressorMap is edited in place; every change below is written to it at
        /// once.
        /// </summary>
        private LanbezaDevice celDev;

        /// <summary>
        /// InitializeComponent must run first because UserConstructor writes into the text boxes it
        /// creates.
        /// </summary>
        public frmCompressorMapSettings(LanbezaDevice celDevice)
            : base()
        {
            InitializeComponent();
            UserConstructor(celDevice);
        }

        /// <summary>
        /// Fills the read-only boxes from the current map: the file path, and for each variable its
        /// Name@device text or the prompt text when none is set. The device named is the one that
        /// owns the variable, which need not be celDev.
        /// </summary>
        private void UserConstructor(LanbezaDevice celDev)
        {
            this.celDev = celDev;

            this.tb_cmFile.Text = this.celDev.CompressorMap.CompressorMapFilePath;

            Variable massflowVar = this.celDev.CompressorMap.MassflowVariable;
            if (massflowVar == null)
            {
                this.tb_massflowVar.Text = "Select Variable";
            }
            else
            {
                this.tb_massflowVar.Text = massflowVar.Name + "@" + massflowVar.CelDevice.getActualDeviceName();
            }

            Variable inletPressureVar = this.celDev.CompressorMap.InletPressureVariable;
            if (inletPressureVar == null)
            {
                this.tb_inletPVar.Text = "Select Variable";
            }
            else
            {
                this.tb_inletPVar.Text = inletPressureVar.Name + "@" + inletPressureVar.CelDevice.getActualDeviceName();
            }

            Variable outletPressureVar = this.celDev.CompressorMap.OutletPressureVariable;
            if (outletPressureVar == null)
            {
                this.tb_outletPVar.Text = "Select Variable";
            }
            else
            {
                this.tb_outletPVar.Text = outletPressureVar.Name + "@" + outletPressureVar.CelDevice.getActualDeviceName();
            }
        }

        private void b_loadCompressorMap_Click(object sender, EventArgs e)
        {
            OpenFileDialog od = new OpenFileDialog();
            // Only .txt files are offered.
            od.Filter = "Lanbeza Compressor Map|*.txt";
            od.Title = "SolmeMex - Specify compressor map file ...";
            if (od.ShowDialog() == DialogResult.OK)
            {
                // The map loader reports success, and on failure the user sees only a generic
                // message. The file text box shows the loaded file, or again the prompt.
                if (!this.celDev.CompressorMap.loadCompressorMap(od.FileName))
                    MessageBox.Show("The selected compressor map file is invalid.", "SolmeMex", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.tb_cmFile.Text = this.celDev.CompressorMap.CompressorMapFilePath;
            }
        }

        /// <summary>
        /// Opens the selection dialog preset with the current massflow variable, the g/s unit, the
        /// scale and the offset. Unless the dialog is aborted, the choice is written straight into
        /// the map and the box is refreshed. When the variable differs by !=, the old one is
        /// removed from the device's auxiliary logging and the new one added, each passed as given
        /// even when null. The dialog is disposed whether or not it was aborted.
        /// </summary>
        private void b_selectMassflow_Click(object sender, EventArgs e)
        {
            frmSelectDeviceVariable frm = new frmSelectDeviceVariable("Select variable for Massflow", this.celDev, this.celDev.CompressorMap.MassflowVariable, "g/s", this.celDev.CompressorMap.MassflowScaleFactor, this.celDev.CompressorMap.MassflowOffset);
            frm.ShowDialog();

            // Read before the map is overwritten below, so it still holds the previous selection
            // for the change check.
            Variable oldMFVar = this.celDev.CompressorMap.MassflowVariable;
            if (!frm.Aborted)
            {
                this.celDev.CompressorMap.MassflowVariable = frm.selVariable;
                this.celDev.CompressorMap.MassflowScaleFactor = frm.VarScaleFactor;
                this.celDev.CompressorMap.MassflowOffset = frm.VarOffset;

                Variable massflowVar = this.celDev.CompressorMap.MassflowVariable;
                if (massflowVar == null)
                {
                    this.tb_massflowVar.Text = "Select Variable";
                }
                else
                {
                    this.tb_massflowVar.Text = massflowVar.Name + "@" + massflowVar.CelDevice.getActualDeviceName();
                }

                // Skipping equal selections keeps an unchanged variable from being removed and
                // re-added; a change of only the scale or offset touches no logging.
                if (oldMFVar != massflowVar)
                {
                    this.celDev.RemoveAuxilaryLoggingVariable(oldMFVar, EventArgs.Empty);
                    this.celDev.AddAuxilaryLoggingVariable(massflowVar);
                }
            }

            LanbezaDevice.DisposeObject(frm);
        }

        /// <summary>
        /// Same flow as b_selectMassflow_Click, for the inlet pressure in mbar.
        /// </summary>
        private void b_selectInletPressur_Click(object sender, EventArgs e)
        {
            frmSelectDeviceVariable frm = new frmSelectDeviceVariable("Select variable for Inlet Pressure", this.celDev, this.celDev.CompressorMap.InletPressureVariable, "mbar", this.celDev.CompressorMap.InletPressureScaleFactor, this.celDev.CompressorMap.InletPressureOffset);
            frm.ShowDialog();
            
            Variable oldInletPressureVar = this.celDev.CompressorMap.InletPressureVariable;
            if (!frm.Aborted)
            {
                this.celDev.CompressorMap.InletPressureVariable = frm.selVariable;
                this.celDev.CompressorMap.InletPressureScaleFactor = frm.VarScaleFactor;
                this.celDev.CompressorMap.InletPressureOffset = frm.VarOffset;

                Variable inletPressureVar = this.celDev.CompressorMap.InletPressureVariable;
                if (inletPressureVar == null)
                {
                    this.tb_inletPVar.Text = "Select Variable";
                }
                else
                {
                    this.tb_inletPVar.Text = inletPressureVar.Name + "@" + inletPressureVar.CelDevice.getActualDeviceName();
                }

                if (oldInletPressureVar != inletPressureVar)
                {
                    this.celDev.RemoveAuxilaryLoggingVariable(oldInletPressureVar, EventArgs.Empty);
                    this.celDev.AddAuxilaryLoggingVariable(inletPressureVar);
                }
            }

            LanbezaDevice.DisposeObject(frm);
        }

        /// <summary>
        /// Same flow, for the outlet pressure in mbar; here the previous variable is taken before
        /// the dialog is shown.
        /// </summary>
        private void b_selectOutletPressure_Click(object sender, EventArgs e)
        {
            frmSelectDeviceVariable frm = new frmSelectDeviceVariable("Select variable for Outlet Pressure", this.celDev, this.celDev.CompressorMap.OutletPressureVariable, "mbar", this.celDev.CompressorMap.OutletPressureScaleFactor, this.celDev.CompressorMap.OutletPressureOffset);
            Variable oldOutletPressureVar = this.celDev.CompressorMap.OutletPressureVariable;
            frm.ShowDialog();
            if (!frm.Aborted)
            {
                this.celDev.CompressorMap.OutletPressureVariable = frm.selVariable;
                this.celDev.CompressorMap.OutletPressureScaleFactor = frm.VarScaleFactor;
                this.celDev.CompressorMap.OutletPressureOffset = frm.VarOffset;

                Variable outletPressureVar = this.celDev.CompressorMap.OutletPressureVariable;
                if (outletPressureVar == null)
                {
                    this.tb_outletPVar.Text = "Select Variable";
                }
                else
                {
                    this.tb_outletPVar.Text = outletPressureVar.Name + "@" + outletPressureVar.CelDevice.getActualDeviceName();
                }

                if (oldOutletPressureVar != outletPressureVar)
                {
                    this.celDev.RemoveAuxilaryLoggingVariable(oldOutletPressureVar, EventArgs.Empty);
                    this.celDev.AddAuxilaryLoggingVariable(outletPressureVar);
                }
            }

            LanbezaDevice.DisposeObject(frm);
        }

        /// <summary>
        /// The settings are already applied to the device, so closing needs no save step.
        /// </summary>
        private void b_close_Click(object sender, EventArgs e)
        {
            this.Close();
        }


        /// <summary>
        /// Designer container, null here; Dispose only disposes it when it is set.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Standard form disposal; base.Dispose still runs when components is null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmCompressorMapSettings));
            this.b_loadCompressorMap = new System.Windows.Forms.Button();
            this.tb_cmFile = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.b_close = new System.Windows.Forms.Button();
            this.b_selectOutletPressure = new System.Windows.Forms.Button();
            this.b_selectInletPressur = new System.Windows.Forms.Button();
            this.b_selectMassflow = new System.Windows.Forms.Button();
            this.tb_outletPVar = new System.Windows.Forms.TextBox();
            this.tb_inletPVar = new System.Windows.Forms.TextBox();
            this.tb_massflowVar = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // b_loadCompressorMap
            // 
            this.b_loadCompressorMap.Location = new System.Drawing.Point(355, 17);
            this.b_loadCompressorMap.Name = "b_loadCompressorMap";
            this.b_loadCompressorMap.Size = new System.Drawing.Size(23, 23);
            this.b_loadCompressorMap.TabIndex = 25;
            this.b_loadCompressorMap.Text = "...";
            this.b_loadCompressorMap.UseVisualStyleBackColor = true;
            this.b_loadCompressorMap.Click += new System.EventHandler(this.b_loadCompressorMap_Click);
            // 
            // tb_cmFile
            // 
            this.tb_cmFile.Location = new System.Drawing.Point(150, 19);
            this.tb_cmFile.Name = "tb_cmFile";
            this.tb_cmFile.ReadOnly = true;
            this.tb_cmFile.Size = new System.Drawing.Size(199, 20);
            this.tb_cmFile.TabIndex = 24;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(17, 22);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(105, 13);
            this.label4.TabIndex = 23;
            this.label4.Text = "Compressor Map File";
            // 
            // b_close
            // 
            this.b_close.Location = new System.Drawing.Point(309, 144);
            this.b_close.Name = "b_close";
            this.b_close.Size = new System.Drawing.Size(69, 23);
            this.b_close.TabIndex = 22;
            this.b_close.Text = "Close";
            this.b_close.UseVisualStyleBackColor = true;
            this.b_close.Click += new System.EventHandler(this.b_close_Click);
            // 
            // b_selectOutletPressure
            // 
            this.b_selectOutletPressure.Location = new System.Drawing.Point(355, 115);
            this.b_selectOutletPressure.Name = "b_selectOutletPressure";
            this.b_selectOutletPressure.Size = new System.Drawing.Size(23, 23);
            this.b_selectOutletPressure.TabIndex = 21;
            this.b_selectOutletPressure.Text = "...";
            this.b_selectOutletPressure.UseVisualStyleBackColor = true;
            this.b_selectOutletPressure.Click += new System.EventHandler(this.b_selectOutletPressure_Click);
            // 
            // b_selectInletPressur
            // 
            this.b_selectInletPressur.Location = new System.Drawing.Point(355, 84);
            this.b_selectInletPressur.Name = "b_selectInletPressur";
            this.b_selectInletPressur.Size = new System.Drawing.Size(23, 23);
            this.b_selectInletPressur.TabIndex = 20;
            this.b_selectInletPressur.Text = "...";
            this.b_selectInletPressur.UseVisualStyleBackColor = true;
            this.b_selectInletPressur.Click += new System.EventHandler(this.b_selectInletPressur_Click);
            // 
            // b_selectMassflow
            // 
            this.b_selectMassflow.Location = new System.Drawing.Point(355, 51);
            this.b_selectMassflow.Name = "b_selectMassflow";
            this.b_selectMassflow.Size = new System.Drawing.Size(23, 23);
            this.b_selectMassflow.TabIndex = 19;
            this.b_selectMassflow.Text = "...";
            this.b_selectMassflow.UseVisualStyleBackColor = true;
            this.b_selectMassflow.Click += new System.EventHandler(this.b_selectMassflow_Click);
            // 
            // tb_outletPVar
            // 
            this.tb_outletPVar.Location = new System.Drawing.Point(150, 117);
            this.tb_outletPVar.Name = "tb_outletPVar";
            this.tb_outletPVar.ReadOnly = true;
            this.tb_outletPVar.Size = new System.Drawing.Size(199, 20);
            this.tb_outletPVar.TabIndex = 18;
            // 
            // tb_inletPVar
            // 
            this.tb_inletPVar.Location = new System.Drawing.Point(150, 86);
            this.tb_inletPVar.Name = "tb_inletPVar";
            this.tb_inletPVar.ReadOnly = true;
            this.tb_inletPVar.Size = new System.Drawing.Size(199, 20);
            this.tb_inletPVar.TabIndex = 17;
            // 
            // tb_massflowVar
            // 
            this.tb_massflowVar.Location = new System.Drawing.Point(150, 53);
            this.tb_massflowVar.Name = "tb_massflowVar";
            this.tb_massflowVar.ReadOnly = true;
            this.tb_massflowVar.Size = new System.Drawing.Size(199, 20);
            this.tb_massflowVar.TabIndex = 16;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(17, 120);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(82, 13);
            this.label3.TabIndex = 15;
            this.label3.Text = "Outlet Pressure:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(17, 86);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(74, 13);
            this.label2.TabIndex = 14;
            this.label2.Text = "Inlet Pressure:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(17, 56);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(54, 13);
            this.label1.TabIndex = 13;
            this.label1.Text = "Massflow:";
            // 
            // frmCompressorMapSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(395, 185);
            this.Controls.Add(this.b_loadCompressorMap);
            this.Controls.Add(this.tb_cmFile);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.b_close);
            this.Controls.Add(this.b_selectOutletPressure);
            this.Controls.Add(this.b_selectInletPressur);
            this.Controls.Add(this.b_selectMassflow);
            this.Controls.Add(this.tb_outletPVar);
            this.Controls.Add(this.tb_inletPVar);
            this.Controls.Add(this.tb_massflowVar);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmCompressorMapSettings";
            this.Text = "CompressorMap Settings";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Designer-created controls. The file box and the three variable boxes are read-only, so
        /// only the code above changes their text.
        /// </summary>
        private Button b_loadCompressorMap;
        private TextBox tb_cmFile;
        private Label label4;
        private Button b_close;
        private Button b_selectOutletPressure;
        private Button b_selectInletPressur;
        private Button b_selectMassflow;
        private TextBox tb_outletPVar;
        private TextBox tb_inletPVar;
        private TextBox tb_massflowVar;
        private Label label3;
        private Label label2;
        private Label label1;

    }
}
