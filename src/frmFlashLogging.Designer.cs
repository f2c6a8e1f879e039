namespace SolmeMex
{
    partial class frmFlashLogging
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
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmFlashLogging));
            label5 = new System.Windows.Forms.Label();
            b_EraseFlash = new System.Windows.Forms.Button();
            b_startLogging = new System.Windows.Forms.Button();
            lbl_flashProgress = new System.Windows.Forms.Label();
            pb_flash = new System.Windows.Forms.ProgressBar();
            b_loadFlashLoggingAndAbort = new System.Windows.Forms.Button();
            periodic_update_timer = new System.Windows.Forms.Timer(components);
            lv_flashLogging = new System.Windows.Forms.ListView();
            colId = new System.Windows.Forms.ColumnHeader();
            colTimeStamp = new System.Windows.Forms.ColumnHeader();
            colTDelta = new System.Windows.Forms.ColumnHeader();
            colSize = new System.Windows.Forms.ColumnHeader();
            colFWNr = new System.Windows.Forms.ColumnHeader();
            colFWVer = new System.Windows.Forms.ColumnHeader();
            colStatus = new System.Windows.Forms.ColumnHeader();
            b_loadAll = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(8, 17);
            label5.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(42, 15);
            label5.TabIndex = 36;
            label5.Text = "Status:";
            // 
            // b_EraseFlash
            // 
            b_EraseFlash.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            b_EraseFlash.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            b_EraseFlash.Location = new System.Drawing.Point(8, 468);
            b_EraseFlash.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            b_EraseFlash.Name = "b_EraseFlash";
            b_EraseFlash.Size = new System.Drawing.Size(88, 27);
            b_EraseFlash.TabIndex = 35;
            b_EraseFlash.Text = "Erase flash";
            b_EraseFlash.UseVisualStyleBackColor = true;
            b_EraseFlash.Click += bEraseFlash_click;
            // 
            // b_startLogging
            // 
            b_startLogging.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            b_startLogging.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            b_startLogging.Location = new System.Drawing.Point(672, 12);
            b_startLogging.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            b_startLogging.Name = "b_startLogging";
            b_startLogging.Size = new System.Drawing.Size(113, 27);
            b_startLogging.TabIndex = 34;
            b_startLogging.Text = "Resume logging";
            b_startLogging.UseVisualStyleBackColor = true;
            b_startLogging.Click += b_startLogging_Click;
            // 
            // lbl_flashProgress
            // 
            lbl_flashProgress.AutoSize = true;
            lbl_flashProgress.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            lbl_flashProgress.Location = new System.Drawing.Point(70, 17);
            lbl_flashProgress.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            lbl_flashProgress.Name = "lbl_flashProgress";
            lbl_flashProgress.Size = new System.Drawing.Size(10, 13);
            lbl_flashProgress.TabIndex = 33;
            lbl_flashProgress.Text = "-";
            // 
            // pb_flash
            // 
            pb_flash.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            pb_flash.Location = new System.Drawing.Point(208, 16);
            pb_flash.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            pb_flash.Name = "pb_flash";
            pb_flash.Size = new System.Drawing.Size(439, 16);
            pb_flash.TabIndex = 32;
            pb_flash.Visible = false;
            // 
            // b_loadFlashLoggingAndAbort
            // 
            b_loadFlashLoggingAndAbort.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            b_loadFlashLoggingAndAbort.Enabled = false;
            b_loadFlashLoggingAndAbort.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            b_loadFlashLoggingAndAbort.Location = new System.Drawing.Point(672, 468);
            b_loadFlashLoggingAndAbort.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            b_loadFlashLoggingAndAbort.Name = "b_loadFlashLogging";
            b_loadFlashLoggingAndAbort.Size = new System.Drawing.Size(113, 27);
            b_loadFlashLoggingAndAbort.TabIndex = 30;
            b_loadFlashLoggingAndAbort.Text = "Display selected";
            b_loadFlashLoggingAndAbort.UseVisualStyleBackColor = true;
            b_loadFlashLoggingAndAbort.Click += b_loadFlashLoggingClick;
            // 
            // periodic_update_timer
            // 
            periodic_update_timer.Interval = 1000;
            periodic_update_timer.Tick += periodic_update_timer_tick;
            // 
            // lv_flashLogging
            // 
            lv_flashLogging.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            lv_flashLogging.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { colId, colTimeStamp, colTDelta, colSize, colFWNr, colFWVer, colStatus });
            lv_flashLogging.FullRowSelect = true;
            lv_flashLogging.Location = new System.Drawing.Point(8, 51);
            lv_flashLogging.MultiSelect = false;
            lv_flashLogging.Name = "lv_flashLogging";
            lv_flashLogging.Size = new System.Drawing.Size(777, 411);
            lv_flashLogging.TabIndex = 42;
            lv_flashLogging.UseCompatibleStateImageBehavior = false;
            lv_flashLogging.View = System.Windows.Forms.View.Details;
            lv_flashLogging.SelectedIndexChanged += lv_flashLogging_SelectedIndexChanged;
            // 
            // colId
            // 
            colId.Text = "Id";
            // 
            // colTimeStamp
            // 
            colTimeStamp.Text = "Timestamp";
            colTimeStamp.Width = 120;
            // 
            // colTDelta
            // 
            colTDelta.Text = "t delta";
            colTDelta.Width = 80;
            // 
            // colSize
            // 
            colSize.Text = "Size";
            // 
            // colFWNr
            // 
            colFWNr.Text = "FW Nr";
            colFWNr.Width = 80;
            // 
            // colFWVer
            // 
            colFWVer.Text = "FW Version";
            colFWVer.Width = 80;
            // 
            // colStatus
            // 
            colStatus.Text = "Status";
            colStatus.Width = 100;
            // 
            // b_loadAll
            // 
            b_loadAll.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            b_loadAll.Enabled = false;
            b_loadAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            b_loadAll.Location = new System.Drawing.Point(551, 468);
            b_loadAll.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            b_loadAll.Name = "b_loadAll";
            b_loadAll.Size = new System.Drawing.Size(113, 27);
            b_loadAll.TabIndex = 43;
            b_loadAll.Text = "Load all";
            b_loadAll.UseVisualStyleBackColor = true;
            b_loadAll.Click += b_loadAll_Click;
            // 
            // frmFlashLogging
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(796, 506);
            Controls.Add(b_loadAll);
            Controls.Add(lv_flashLogging);
            Controls.Add(label5);
            Controls.Add(b_EraseFlash);
            Controls.Add(b_startLogging);
            Controls.Add(lbl_flashProgress);
            Controls.Add(pb_flash);
            Controls.Add(b_loadFlashLoggingAndAbort);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Name = "frmFlashLogging";
            Text = "Flash logging";
            FormClosed += frmFlashLogging_FormClosed;
            ResumeLayout(false);
            PerformLayout();
        }

        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button b_EraseFlash;
        private System.Windows.Forms.Button b_startLogging;
        private System.Windows.Forms.Label lbl_flashProgress;
        private System.Windows.Forms.ProgressBar pb_flash;
        private System.Windows.Forms.Button b_loadFlashLoggingAndAbort;
        private System.Windows.Forms.Timer periodic_update_timer;
        private System.Windows.Forms.ListView lv_flashLogging;
        private System.Windows.Forms.ColumnHeader colId;
        private System.Windows.Forms.ColumnHeader colTimeStamp;
        private System.Windows.Forms.ColumnHeader colTDelta;
        private System.Windows.Forms.ColumnHeader colSize;
        private System.Windows.Forms.ColumnHeader colFWNr;
        private System.Windows.Forms.ColumnHeader colFWVer;
        private System.Windows.Forms.ColumnHeader colStatus;
        private System.Windows.Forms.Button b_loadAll;
    }
}
