namespace LorviNix
{
    partial class SYLERIXDesktopUpdateForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SYLERIXDesktopUpdateForm));
            this.SuspendLayout();
            // 
            // SYLERIXDesktopUpdateForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(863, 623);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = "SYLERIXDesktopUpdateForm";
            this.Text = "3DEXPERIENCE";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SYLERIXDesktopUpdateForm_FormClosing);
            this.Load += new System.EventHandler(this.SYLERIXDesktopUpdateForm_Load);
            this.SizeChanged += new System.EventHandler(this.SYLERIXDesktopUpdateForm_SizeChanged);
            this.ResumeLayout(false);
        }
    }
}
