namespace SolmeMex
{
    partial class LoggingControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            gb_logging = new System.Windows.Forms.GroupBox();
            dgv_variables = new System.Windows.Forms.DataGridView();
            colName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            colUnit = new System.Windows.Forms.DataGridViewTextBoxColumn();
            colAxis = new System.Windows.Forms.DataGridViewComboBoxColumn();
            flp_options = new System.Windows.Forms.FlowLayoutPanel();
            lbl_timeScale = new System.Windows.Forms.Label();
            cb_timeScale = new System.Windows.Forms.ComboBox();
            cb_autoTime = new System.Windows.Forms.CheckBox();
            cb_autoPrim = new System.Windows.Forms.CheckBox();
            cb_autoSec = new System.Windows.Forms.CheckBox();
            b_reset = new System.Windows.Forms.Button();
            b_save = new System.Windows.Forms.Button();
            b_flashLogging = new System.Windows.Forms.Button();
            gb_logging.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dgv_variables).BeginInit();
            flp_options.SuspendLayout();
            SuspendLayout();
            // 
            // gb_logging
            // 
            gb_logging.Controls.Add(dgv_variables);
            gb_logging.Controls.Add(flp_options);
            gb_logging.Dock = System.Windows.Forms.DockStyle.Fill;
            gb_logging.Location = new System.Drawing.Point(0, 0);
            gb_logging.Name = "gb_logging";
            gb_logging.Size = new System.Drawing.Size(300, 400);
            gb_logging.TabIndex = 0;
            gb_logging.TabStop = false;
            gb_logging.Text = "Logging control";
            // 
            // dgv_variables
            // 
            dgv_variables.AllowUserToAddRows = false;
            dgv_variables.AllowUserToDeleteRows = false;
            dgv_variables.AllowUserToResizeRows = false;
            dgv_variables.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            dgv_variables.BackgroundColor = System.Drawing.SystemColors.Window;
            dgv_variables.DefaultCellStyle.SelectionBackColor = System.Drawing.SystemColors.Window;
            dgv_variables.DefaultCellStyle.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            dgv_variables.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { colName, colUnit, colAxis });
            dgv_variables.Dock = System.Windows.Forms.DockStyle.Fill;
            dgv_variables.Location = new System.Drawing.Point(3, 19);
            dgv_variables.MultiSelect = false;
            dgv_variables.Name = "dgv_variables";
            dgv_variables.RowHeadersVisible = false;
            dgv_variables.Size = new System.Drawing.Size(294, 260);
            dgv_variables.TabIndex = 0;
            dgv_variables.CellValueChanged += dgv_variables_CellValueChanged;
            dgv_variables.CurrentCellDirtyStateChanged += dgv_variables_CurrentCellDirtyStateChanged;
            // 
            // colName
            // 
            colName.FillWeight = 60F;
            colName.HeaderText = "Variable";
            colName.Name = "colName";
            colName.ReadOnly = true;
            // 
            // colUnit
            // 
            colUnit.FillWeight = 20F;
            colUnit.HeaderText = "Unit";
            colUnit.Name = "colUnit";
            colUnit.ReadOnly = true;
            // 
            // colAxis
            // 
            colAxis.FillWeight = 20F;
            colAxis.HeaderText = "Axis";
            colAxis.Name = "colAxis";
            // 
            // flp_options
            // 
            flp_options.AutoSize = true;
            flp_options.Controls.Add(lbl_timeScale);
            flp_options.Controls.Add(cb_timeScale);
            flp_options.Controls.Add(cb_autoTime);
            flp_options.Controls.Add(cb_autoPrim);
            flp_options.Controls.Add(cb_autoSec);
            flp_options.Controls.Add(b_reset);
            flp_options.Controls.Add(b_save);
            flp_options.Controls.Add(b_flashLogging);
            flp_options.Dock = System.Windows.Forms.DockStyle.Bottom;
            flp_options.Location = new System.Drawing.Point(3, 279);
            flp_options.Name = "flp_options";
            flp_options.Size = new System.Drawing.Size(294, 118);
            flp_options.TabIndex = 1;
            // 
            // lbl_timeScale
            // 
            lbl_timeScale.Anchor = System.Windows.Forms.AnchorStyles.Left;
            lbl_timeScale.AutoSize = true;
            lbl_timeScale.Location = new System.Drawing.Point(3, 7);
            lbl_timeScale.Name = "lbl_timeScale";
            lbl_timeScale.Size = new System.Drawing.Size(60, 15);
            lbl_timeScale.TabIndex = 0;
            lbl_timeScale.Text = "Time span";
            // 
            // cb_timeScale
            // 
            cb_timeScale.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cb_timeScale.Items.AddRange(new object[] { "10 s", "30 s", "1 min", "5 min", "10 min", "30 min", "1 h", "2 h", "6 h", "24 h", "All" });
            cb_timeScale.Location = new System.Drawing.Point(69, 3);
            cb_timeScale.Name = "cb_timeScale";
            cb_timeScale.Size = new System.Drawing.Size(80, 23);
            cb_timeScale.TabIndex = 1;
            cb_timeScale.SelectedIndexChanged += cb_timeScale_SelectedIndexChanged;
            // 
            // cb_autoTime
            // 
            cb_autoTime.AutoSize = true;
            cb_autoTime.Checked = true;
            cb_autoTime.CheckState = System.Windows.Forms.CheckState.Checked;
            flp_options.SetFlowBreak(cb_autoTime, true);
            cb_autoTime.Location = new System.Drawing.Point(155, 5);
            cb_autoTime.Name = "cb_autoTime";
            cb_autoTime.Size = new System.Drawing.Size(114, 19);
            cb_autoTime.TabIndex = 2;
            cb_autoTime.Text = "Auto time axis";
            cb_autoTime.UseVisualStyleBackColor = true;
            cb_autoTime.CheckedChanged += cb_auto_CheckedChanged;
            // 
            // cb_autoPrim
            // 
            cb_autoPrim.AutoSize = true;
            cb_autoPrim.Checked = true;
            cb_autoPrim.CheckState = System.Windows.Forms.CheckState.Checked;
            cb_autoPrim.Location = new System.Drawing.Point(3, 32);
            cb_autoPrim.Name = "cb_autoPrim";
            cb_autoPrim.Size = new System.Drawing.Size(133, 19);
            cb_autoPrim.TabIndex = 3;
            cb_autoPrim.Text = "Auto primary axis";
            cb_autoPrim.UseVisualStyleBackColor = true;
            cb_autoPrim.CheckedChanged += cb_auto_CheckedChanged;
            // 
            // cb_autoSec
            // 
            cb_autoSec.AutoSize = true;
            cb_autoSec.Checked = true;
            cb_autoSec.CheckState = System.Windows.Forms.CheckState.Checked;
            flp_options.SetFlowBreak(cb_autoSec, true);
            cb_autoSec.Location = new System.Drawing.Point(142, 32);
            cb_autoSec.Name = "cb_autoSec";
            cb_autoSec.Size = new System.Drawing.Size(147, 19);
            cb_autoSec.TabIndex = 4;
            cb_autoSec.Text = "Auto secondary axis";
            cb_autoSec.UseVisualStyleBackColor = true;
            cb_autoSec.CheckedChanged += cb_auto_CheckedChanged;
            // 
            // b_reset
            // 
            b_reset.Enabled = false;
            b_reset.Location = new System.Drawing.Point(3, 57);
            b_reset.Name = "b_reset";
            b_reset.Size = new System.Drawing.Size(75, 27);
            b_reset.TabIndex = 5;
            b_reset.Text = "Reset";
            b_reset.UseVisualStyleBackColor = true;
            b_reset.Click += b_reset_Click;
            // 
            // b_save
            // 
            b_save.Location = new System.Drawing.Point(84, 57);
            b_save.Name = "b_save";
            b_save.Size = new System.Drawing.Size(75, 27);
            b_save.TabIndex = 6;
            b_save.Text = "Save...";
            b_save.UseVisualStyleBackColor = true;
            b_save.Click += b_save_Click;
            // 
            // b_flashLogging
            // 
            b_flashLogging.Enabled = false;
            b_flashLogging.Location = new System.Drawing.Point(165, 57);
            b_flashLogging.Name = "b_flashLogging";
            b_flashLogging.Size = new System.Drawing.Size(110, 27);
            b_flashLogging.TabIndex = 7;
            b_flashLogging.Text = "Flash logging...";
            b_flashLogging.UseVisualStyleBackColor = true;
            b_flashLogging.Click += b_flashLogging_Click;
            // 
            // LoggingControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(gb_logging);
            Name = "LoggingControl";
            Size = new System.Drawing.Size(300, 400);
            gb_logging.ResumeLayout(false);
            gb_logging.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)dgv_variables).EndInit();
            flp_options.ResumeLayout(false);
            flp_options.PerformLayout();
            ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox gb_logging;
        private System.Windows.Forms.DataGridView dgv_variables;
        private System.Windows.Forms.DataGridViewTextBoxColumn colName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colUnit;
        private System.Windows.Forms.DataGridViewComboBoxColumn colAxis;
        private System.Windows.Forms.FlowLayoutPanel flp_options;
        private System.Windows.Forms.Label lbl_timeScale;
        private System.Windows.Forms.ComboBox cb_timeScale;
        private System.Windows.Forms.CheckBox cb_autoTime;
        private System.Windows.Forms.CheckBox cb_autoPrim;
        private System.Windows.Forms.CheckBox cb_autoSec;
        private System.Windows.Forms.Button b_reset;
        private System.Windows.Forms.Button b_save;
        private System.Windows.Forms.Button b_flashLogging;
    }
}
