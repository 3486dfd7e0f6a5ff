namespace FixedMonitor
{
    partial class FixedVDPlayer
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
            this.tlpLive = new System.Windows.Forms.TableLayoutPanel();
            this.SuspendLayout();
            // 
            // tlpLive
            // 
            this.tlpLive.ColumnCount = 2;
            this.tlpLive.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpLive.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpLive.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpLive.Location = new System.Drawing.Point(0, 0);
            this.tlpLive.Name = "tlpLive";
            this.tlpLive.RowCount = 2;
            this.tlpLive.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpLive.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpLive.Size = new System.Drawing.Size(960, 540);
            this.tlpLive.TabIndex = 1;
            // 
            // FixedVDPlayer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(960, 540);
            this.Controls.Add(this.tlpLive);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MinimizeBox = false;
            this.Name = "FixedVDPlayer";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FixedVDPlayer_FormClosing);
            this.Load += new System.EventHandler(this.FixedVDPlayer_Load);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.TableLayoutPanel tlpLive;
    }
}
