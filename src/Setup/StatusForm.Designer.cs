using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Setup
{
    public partial class StatusForm
    {
        private IContainer components;
        private Label StatusLabel;
        private ProgressBar progressBar;
        private Button OkButton;
        private Label FinishLabel;
        private Button OnRestartLaterButton;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(StatusForm));
            StatusLabel = new Label();
            progressBar = new ProgressBar();
            OkButton = new Button();
            FinishLabel = new Label();
            OnRestartLaterButton = new Button();
            SuspendLayout();
            resources.ApplyResources(StatusLabel, "StatusLabel");
            StatusLabel.Name = "StatusLabel";
            resources.ApplyResources(progressBar, "progressBar");
            progressBar.Name = "progressBar";
            resources.ApplyResources(OkButton, "OkButton");
            OkButton.Name = "OkButton";
            OkButton.UseVisualStyleBackColor = true;
            OkButton.Click += new EventHandler(OkButton_Click);
            resources.ApplyResources(FinishLabel, "FinishLabel");
            FinishLabel.Name = "FinishLabel";
            resources.ApplyResources(OnRestartLaterButton, "OnRestartLaterButton");
            OnRestartLaterButton.Name = "OnRestartLaterButton";
            OnRestartLaterButton.UseVisualStyleBackColor = true;
            OnRestartLaterButton.Click += new EventHandler(OnRestartLaterButton_Click);
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            ControlBox = false;
            Controls.Add(OnRestartLaterButton);
            Controls.Add(FinishLabel);
            Controls.Add(OkButton);
            Controls.Add(progressBar);
            Controls.Add(StatusLabel);
            DoubleBuffered = true;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            Name = "StatusForm";
            ShowInTaskbar = false;
            TopMost = true;
            ResumeLayout(false);
        }
    }
}
