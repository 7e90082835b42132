/*
 * Shows setup progress in a topmost tool window. Success swaps the status text for a finish
 * message and reveals two buttons; each hides the form, asks ComputerHelper to restart now or
 * later, then exits.
 */
using System;
using System.Windows.Forms;

namespace Setup
{
    public partial class StatusForm: Form
    {
        public StatusForm()
        {
            InitializeComponent();
            // Both restart buttons stay hidden until Success runs, so no restart can start
            // mid-setup.
            OkButton.Visible = false;
            OnRestartLaterButton.Visible = false;
        }
        private void OkButton_Click(object sender, EventArgs e)
        {
            Visible = false;
            ComputerHelper.RestartNow();
            Application.Exit();
        }
        public int ProgressValue
        {
            set
            {
                // ProgressBar throws if value lies outside its Minimum–Maximum range.
                progressBar.Value = value;
            }
            get
            {
                return progressBar.Value;
            }
        }
        public void Success()
        {
            StatusLabel.Visible = false;
            FinishLabel.Visible = true;
            OkButton.Visible = true;
            OnRestartLaterButton.Visible = true;
        }
        private void OnRestartLaterButton_Click(object sender, EventArgs e)
        {
            Visible = false;
            ComputerHelper.RestartLater();
            Application.Exit();
        }
    }
}
