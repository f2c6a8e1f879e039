namespace SolmeMex
{
    partial class frmRunningInEdit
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
            this.label1 = new System.Windows.Forms.Label();
            this.tb_speed = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.rb_cw = new System.Windows.Forms.RadioButton();
            this.rb_ccw = new System.Windows.Forms.RadioButton();
            this.label4 = new System.Windows.Forms.Label();
            this.tb_duration = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.lab_info = new System.Windows.Forms.Label();
            this.b_cancel = new System.Windows.Forms.Button();
            this.b_ok = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(14, 17);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(39, 15);
            this.label1.TabIndex = 0;
            this.label1.Text = "Speed";
            // 
            // tb_speed
            // 
            this.tb_speed.Location = new System.Drawing.Point(140, 14);
            this.tb_speed.Name = "tb_speed";
            this.tb_speed.Size = new System.Drawing.Size(90, 23);
            this.tb_speed.TabIndex = 1;
            this.tb_speed.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(236, 17);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(27, 15);
            this.label2.TabIndex = 2;
            this.label2.Text = "rpm";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(14, 47);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(115, 15);
            this.label3.TabIndex = 3;
            this.label3.Text = "Direction of rotation";
            // 
            // rb_cw
            // 
            this.rb_cw.AutoSize = true;
            this.rb_cw.Location = new System.Drawing.Point(140, 45);
            this.rb_cw.Name = "rb_cw";
            this.rb_cw.Size = new System.Drawing.Size(45, 19);
            this.rb_cw.TabIndex = 4;
            this.rb_cw.TabStop = true;
            this.rb_cw.Text = "CW";
            this.rb_cw.UseVisualStyleBackColor = true;
            // 
            // rb_ccw
            // 
            this.rb_ccw.AutoSize = true;
            this.rb_ccw.Location = new System.Drawing.Point(195, 45);
            this.rb_ccw.Name = "rb_ccw";
            this.rb_ccw.Size = new System.Drawing.Size(51, 19);
            this.rb_ccw.TabIndex = 5;
            this.rb_ccw.TabStop = true;
            this.rb_ccw.Text = "CCW";
            this.rb_ccw.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(14, 77);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(53, 15);
            this.label4.TabIndex = 6;
            this.label4.Text = "Duration";
            // 
            // tb_duration
            // 
            this.tb_duration.Location = new System.Drawing.Point(140, 74);
            this.tb_duration.Name = "tb_duration";
            this.tb_duration.Size = new System.Drawing.Size(90, 23);
            this.tb_duration.TabIndex = 7;
            this.tb_duration.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(236, 77);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(12, 15);
            this.label5.TabIndex = 8;
            this.label5.Text = "s";
            // 
            // lab_info
            // 
            this.lab_info.AutoSize = true;
            this.lab_info.ForeColor = System.Drawing.Color.Red;
            this.lab_info.Location = new System.Drawing.Point(14, 105);
            this.lab_info.Name = "lab_info";
            this.lab_info.Size = new System.Drawing.Size(250, 15);
            this.lab_info.TabIndex = 9;
            this.lab_info.Text = "Speed and duration must be 0 or more.";
            this.lab_info.Visible = false;
            // 
            // b_cancel
            // 
            this.b_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.b_cancel.Location = new System.Drawing.Point(14, 130);
            this.b_cancel.Name = "b_cancel";
            this.b_cancel.Size = new System.Drawing.Size(88, 27);
            this.b_cancel.TabIndex = 11;
            this.b_cancel.Text = "Cancel";
            this.b_cancel.UseVisualStyleBackColor = true;
            // 
            // b_ok
            // 
            this.b_ok.Location = new System.Drawing.Point(190, 130);
            this.b_ok.Name = "b_ok";
            this.b_ok.Size = new System.Drawing.Size(88, 27);
            this.b_ok.TabIndex = 10;
            this.b_ok.Text = "OK";
            this.b_ok.UseVisualStyleBackColor = true;
            this.b_ok.Click += new System.EventHandler(this.b_ok_Click);
            // 
            // frmRunningInEdit
            // 
            this.AcceptButton = this.b_ok;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.b_cancel;
            this.ClientSize = new System.Drawing.Size(292, 170);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tb_speed);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.rb_cw);
            this.Controls.Add(this.rb_ccw);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.tb_duration);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.lab_info);
            this.Controls.Add(this.b_cancel);
            this.Controls.Add(this.b_ok);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "frmRunningInEdit";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Running-in step";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tb_speed;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.RadioButton rb_cw;
        private System.Windows.Forms.RadioButton rb_ccw;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox tb_duration;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label lab_info;
        private System.Windows.Forms.Button b_cancel;
        private System.Windows.Forms.Button b_ok;
    }
}
