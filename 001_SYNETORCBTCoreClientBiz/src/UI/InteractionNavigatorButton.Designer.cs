namespace SYNETOR.CBT.Core.ClientBiz.UI
{
    partial class InteractionNavigatorButton
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                flagToolTip?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.panelBottom = new System.Windows.Forms.Panel();
            this.panelCenter = new System.Windows.Forms.Panel();
            this.btnCenter = new System.Windows.Forms.Label();
            this.panelCenter.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelBottom
            // 
            this.panelBottom.Cursor = System.Windows.Forms.Cursors.Default;
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBottom.Location = new System.Drawing.Point(0, 382);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(458, 10);
            this.panelBottom.TabIndex = 0;
            // 
            // panelCenter
            // 
            this.panelCenter.Controls.Add(this.btnCenter);
            this.panelCenter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelCenter.Location = new System.Drawing.Point(0, 0);
            this.panelCenter.Name = "panelCenter";
            this.panelCenter.Size = new System.Drawing.Size(458, 382);
            this.panelCenter.TabIndex = 1;
            // 
            // btnCenter
            // 
            this.btnCenter.BackColor = System.Drawing.Color.Transparent;
            this.btnCenter.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnCenter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnCenter.Location = new System.Drawing.Point(0, 0);
            this.btnCenter.Name = "btnCenter";
            this.btnCenter.Size = new System.Drawing.Size(458, 382);
            this.btnCenter.TabIndex = 0;
            this.btnCenter.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // InteractionNavigatorButton
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelCenter);
            this.Controls.Add(this.panelBottom);
            this.Name = "InteractionNavigatorButton";
            this.Size = new System.Drawing.Size(458, 392);
            this.panelCenter.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel panelBottom;
        private System.Windows.Forms.Panel panelCenter;
        private System.Windows.Forms.Label btnCenter;
    }
}
