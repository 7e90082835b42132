namespace Setup
{
    partial class Form1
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.OnInstallButton = new System.Windows.Forms.Button();
            this.richTextBox = new System.Windows.Forms.RichTextBox();
            this.OnCancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // OnInstallButton
            // 
            resources.ApplyResources(this.OnInstallButton, "OnInstallButton");
            this.OnInstallButton.Name = "OnInstallButton";
            this.OnInstallButton.UseVisualStyleBackColor = true;
            this.OnInstallButton.Click += new System.EventHandler(this.OnInstallButton_Click);
            // 
            // richTextBox
            // 
            resources.ApplyResources(this.richTextBox, "richTextBox");
            this.richTextBox.Name = "richTextBox";
            this.richTextBox.ReadOnly = true;
            this.richTextBox.TabStop = false;
            // 
            // OnCancelButton
            // 
            resources.ApplyResources(this.OnCancelButton, "OnCancelButton");
            this.OnCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.OnCancelButton.Name = "OnCancelButton";
            this.OnCancelButton.UseVisualStyleBackColor = true;
            this.OnCancelButton.Click += new System.EventHandler(this.OnCancelButton_Click);
            // 
            // Form1
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.OnCancelButton;
            this.ControlBox = false;
            this.Controls.Add(this.OnCancelButton);
            this.Controls.Add(this.richTextBox);
            this.Controls.Add(this.OnInstallButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Load += new System.EventHandler(this.OnLoad);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button OnInstallButton;
        private System.Windows.Forms.RichTextBox richTextBox;
        private System.Windows.Forms.Button OnCancelButton;
    }
}
