/*
 * Lays out a panel filling the form, with the seal control filling the panel; both are public
 * fields for code outside the form.
 */
using AxKTSEDocAxExLib;
using System.Windows.Forms;

namespace MIVENOR
{
    /// <summary>
    /// Hosts the PDF seal control; the form itself is never shown: CA hands its panel to the
    /// program.
    /// </summary>
    public class FrmCA : Form
    {
        public Panel panel;
        public AxKTSEDocAxEx ktca;

        public FrmCA()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.panel = new System.Windows.Forms.Panel();
            this.ktca = new AxKTSEDocAxExLib.AxKTSEDocAxEx();
            ((System.ComponentModel.ISupportInitialize)(this.ktca)).BeginInit();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            this.ktca.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ktca.Name = "ktca";
            this.panel.Controls.Add(this.ktca);
            this.panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel.Name = "panel";
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.Controls.Add(this.panel);
            this.Name = "FrmCA";
            ((System.ComponentModel.ISupportInitialize)(this.ktca)).EndInit();
            this.panel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
