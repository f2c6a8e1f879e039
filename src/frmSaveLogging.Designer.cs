namespace SolmeMex
{
    partial class frmSaveLogging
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
            this.label4 = new System.Windows.Forms.Label();
            this.b_cancel = new System.Windows.Forms.Button();
            this.b_save = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.nud_sampleInt = new System.Windows.Forms.NumericUpDown();
            this.rb_currentview = new System.Windows.Forms.RadioButton();
            this.rb_complete = new System.Windows.Forms.RadioButton();
            this.saveLoggingFileDialog = new System.Windows.Forms.SaveFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.nud_sampleInt)).BeginInit();
            this.SuspendLayout();
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(240, 59);
            this.label4.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(23, 15);
            this.label4.TabIndex = 19;
            this.label4.Text = "ms";
            // 
            // b_cancel
            // 
            this.b_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.b_cancel.Location = new System.Drawing.Point(14, 96);
            this.b_cancel.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.b_cancel.Name = "b_cancel";
            this.b_cancel.Size = new System.Drawing.Size(88, 27);
            this.b_cancel.TabIndex = 18;
            this.b_cancel.Text = "Cancel";
            this.b_cancel.UseVisualStyleBackColor = true;
            this.b_cancel.Click += new System.EventHandler(this.b_cancel_Click);
            // 
            // b_save
            // 
            this.b_save.Location = new System.Drawing.Point(175, 96);
            this.b_save.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.b_save.Name = "b_save";
            this.b_save.Size = new System.Drawing.Size(88, 27);
            this.b_save.TabIndex = 17;
            this.b_save.Text = "Export";
            this.b_save.UseVisualStyleBackColor = true;
            this.b_save.Click += new System.EventHandler(this.b_save_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(21, 59);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(88, 15);
            this.label3.TabIndex = 16;
            this.label3.Text = "Sample interval";
            // 
            // nud_sampleInt
            // 
            this.nud_sampleInt.Increment = new decimal(new int[] { 100, 0, 0, 0 });
            this.nud_sampleInt.Location = new System.Drawing.Point(163, 57);
            this.nud_sampleInt.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.nud_sampleInt.Maximum = new decimal(new int[] { 60000, 0, 0, 0 });
            this.nud_sampleInt.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nud_sampleInt.Name = "nud_sampleInt";
            this.nud_sampleInt.Size = new System.Drawing.Size(69, 23);
            this.nud_sampleInt.TabIndex = 15;
            this.nud_sampleInt.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nud_sampleInt.Value = new decimal(new int[] { 1000, 0, 0, 0 });
            // 
            // rb_currentview
            // 
            this.rb_currentview.AutoSize = true;
            this.rb_currentview.Location = new System.Drawing.Point(102, 17);
            this.rb_currentview.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.rb_currentview.Name = "rb_currentview";
            this.rb_currentview.Size = new System.Drawing.Size(172, 19);
            this.rb_currentview.TabIndex = 14;
            this.rb_currentview.TabStop = true;
            this.rb_currentview.Text = "Currently displayed window";
            this.rb_currentview.UseVisualStyleBackColor = true;
            // 
            // rb_complete
            // 
            this.rb_complete.AutoSize = true;
            this.rb_complete.Location = new System.Drawing.Point(21, 17);
            this.rb_complete.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.rb_complete.Name = "rb_complete";
            this.rb_complete.Size = new System.Drawing.Size(39, 19);
            this.rb_complete.TabIndex = 13;
            this.rb_complete.TabStop = true;
            this.rb_complete.Text = "All";
            this.rb_complete.UseVisualStyleBackColor = true;
            // 
            // frmSaveLogging
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(287, 136);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.b_cancel);
            this.Controls.Add(this.b_save);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.nud_sampleInt);
            this.Controls.Add(this.rb_currentview);
            this.Controls.Add(this.rb_complete);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "frmSaveLogging";
            this.Text = "Export logging to file";
            ((System.ComponentModel.ISupportInitialize)(this.nud_sampleInt)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button b_cancel;
        private System.Windows.Forms.Button b_save;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown nud_sampleInt;
        private System.Windows.Forms.RadioButton rb_currentview;
        private System.Windows.Forms.RadioButton rb_complete;
        private System.Windows.Forms.SaveFileDialog saveLoggingFileDialog;
    }
}
