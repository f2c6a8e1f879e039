using System;
using System.Windows.Forms;

namespace SolmeMex
{
    /// <summary>
    /// Edits one step of a running-in profile: speed (rpm), direction of rotation and duration (s).
    /// Valid is set only by OK with a speed and a duration of 0 or more; any other entry is refused
    /// and the dialog stays open.
    /// </summary>
    public partial class frmRunningInEdit : Form
    {
        public bool Valid { get; private set; }
        public double Speed { get; private set; }
        public bool CCW { get; private set; }
        public double Duration { get; private set; }

        public frmRunningInEdit(double speed, double time, bool ccw)
        {
            InitializeComponent();
            tb_speed.Text = speed.ToString("F0");
            tb_duration.Text = time.ToString("F0");
            rb_ccw.Checked = ccw;
            rb_cw.Checked = !ccw;
        }

        private void b_ok_Click(object sender, EventArgs e)
        {
            if (double.TryParse(tb_speed.Text, out double speed) && double.TryParse(tb_duration.Text, out double duration)
                && (speed >= 0) && (duration >= 0))
            {
                Speed = speed;
                Duration = duration;
                CCW = rb_ccw.Checked;
                Valid = true;
                Close();
            }
            else
            {
                lab_info.Visible = true;
            }
        }
    }
}
