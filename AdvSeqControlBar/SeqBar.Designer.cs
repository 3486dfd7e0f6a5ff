namespace AdvSeqControlBar
{
    partial class SeqBar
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
            this.tlpBar = new System.Windows.Forms.TableLayoutPanel();
            this.tlpTab = new System.Windows.Forms.TableLayoutPanel();
            this.tlpBar.SuspendLayout();
            this.SuspendLayout();
            // 
            // tlpBar
            // 
            this.tlpBar.ColumnCount = 2;
            this.tlpBar.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpBar.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpBar.Controls.Add(this.tlpTab, 0, 0);
            this.tlpBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpBar.Location = new System.Drawing.Point(0, 0);
            this.tlpBar.Margin = new System.Windows.Forms.Padding(0);
            this.tlpBar.Name = "tlpBar";
            this.tlpBar.RowCount = 1;
            this.tlpBar.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpBar.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpBar.Size = new System.Drawing.Size(951, 38);
            this.tlpBar.TabIndex = 0;
            // 
            // tlpTab
            // 
            this.tlpTab.ColumnCount = 6;
            this.tlpTab.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.665F));
            this.tlpTab.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.665F));
            this.tlpTab.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.665F));
            this.tlpTab.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.665F));
            this.tlpTab.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.665F));
            this.tlpTab.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.675F));
            this.tlpTab.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpTab.Location = new System.Drawing.Point(0, 0);
            this.tlpTab.Margin = new System.Windows.Forms.Padding(0);
            this.tlpTab.Name = "tlpTab";
            this.tlpTab.RowCount = 1;
            this.tlpTab.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpTab.Size = new System.Drawing.Size(475, 38);
            this.tlpTab.TabIndex = 0;
            // 
            // SeqBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(951, 38);
            this.Controls.Add(this.tlpBar);
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SeqBar";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SeqBar_FormClosing);
            this.Load += new System.EventHandler(this.SeqBar_Load);
            this.tlpBar.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.TableLayoutPanel tlpBar;
        private System.Windows.Forms.TableLayoutPanel tlpTab;
    }
}
