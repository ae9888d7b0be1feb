/*
 * Hosts the ActiveX control that CA's offline-signing methods call. InitializeComponent restores
 * the control's saved state from the form's resources.
 */
using AxKTSOFLib;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MIVENOR
{
    public class FrmCALO : Form
    {
        private System.ComponentModel.IContainer components;

        public FrmCALO()
        {
            InitializeComponent();

        }
        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmCALO));
            this.ktca = new AxKTSOFLib.AxKTSOF();
            ((System.ComponentModel.ISupportInitialize)(this.ktca)).BeginInit();
            this.SuspendLayout();
            // 
            // ktca
            // 
            this.ktca.Enabled = true;
            this.ktca.Location = new System.Drawing.Point(324, 234);
            this.ktca.Name = "ktca";
            this.ktca.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("ktca.OcxState")));
            this.ktca.Size = new System.Drawing.Size(100, 50);
            this.ktca.TabIndex = 0;
            // 
            // FrmCALO
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.ktca);
            this.Name = "FrmCALO";
            this.Text = "FrmCALO";
            ((System.ComponentModel.ISupportInitialize)(this.ktca)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Public so that CA can call the control directly; the constructor assigns it through
        /// InitializeComponent.
        /// </summary>
        public AxKTSOF ktca;
    }
}
