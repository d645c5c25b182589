namespace BaseUI.Forms
{
    partial class Lectotype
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
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Name = "Lectotype";
            this.ShowInTaskbar = false;
            this.Text = "Lectotype";
            this.Deactivate += new System.EventHandler(this.Lectotype_Deactivate);
            this.ResumeLayout(false);
            this.TopMost = true;
        }
    }
}
