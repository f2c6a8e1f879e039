/*
 * Asks which span of logged data to export, at what sample interval and to which file, and hands
 * the answers back through public fields. The caller passes the overall end time and the bounds of
 * the currently shown window, shows the form, then reads the fields once it closes. cancled stays
 * true unless a file was chosen, so check it before using filePath, fromT, untilT or
 * sampleInterval. The interval chosen is saved in application settings and offered again next
 * time.
 */
using System;
using System.Windows.Forms;
using SolmeMex.Properties;

namespace SolmeMex
{
    public partial class frmSaveLogging : Form
    {
        private double max_t;
        private double cv_max_t;
        private double cv_min_t;

        public string filePath;
        public double fromT;
        public double untilT;
        public double sampleInterval;
        public bool cancled;

        public frmSaveLogging(double max_t, double cv_min_t, double cv_max_t)
        {
            InitializeComponent();
            this.max_t = max_t;
            this.cv_min_t = cv_min_t;
            this.cv_max_t = cv_max_t;
            cancled = true;
            // The stored interval is applied only if it lies in the spin box's 1..60000 range,
            // because assigning an out-of-range Value throws; otherwise the default of 1000 stays.
            if ((Settings.Default.ExportSampleInterval >= nud_sampleInt.Minimum) && (Settings.Default.ExportSampleInterval <= nud_sampleInt.Maximum))
            {
                nud_sampleInt.Value = Settings.Default.ExportSampleInterval;
            }
        }

        private void b_cancel_Click(object sender, EventArgs e)
        {
            cancled = true;
        }

        private void b_save_Click(object sender, EventArgs e)
        {
            saveLoggingFileDialog.Filter = "Text file|*.txt|All files|*.*";
            saveLoggingFileDialog.Title = "SolmeMex - Specify data logger target file ...";


            if (saveLoggingFileDialog.ShowDialog() == DialogResult.OK)
            {
                filePath = saveLoggingFileDialog.FileName;
                if (rb_complete.Checked == true)
                {
                    fromT = 0.0;
                    // Half a unit of margin is added at each open edge; for example max_t 120
                    // gives the range 0 to 120.5.
                    untilT = max_t + 0.5;
                }
                else
                {
                    fromT = cv_min_t - 0.5;
                    untilT = cv_max_t + 0.5;
                }

                sampleInterval = decimal.ToDouble(nud_sampleInt.Value);
                Settings.Default.ExportSampleInterval = nud_sampleInt.Value;
                Settings.Default.Save();
                cancled = false;
            }
            else
            {
                cancled = true;
            }

            Close();
        }
    }
}
