/*
 * Downloads a new launcher executable and starts it in place of the running one. Load builds a
 * temporary file path and the server URL from the package name, then runs the download on a worker
 * thread. Progress, completion and error callbacks arrive on that thread and call themselves again
 * on the UI thread through Invoke. Completion renames the file, starts it with the original link
 * and exits; an error shows a message and exits.
 */
using System;
using System.Configuration;
using System.Windows.Forms;

namespace SXDES
{
    public partial class FrmUp : Form
    {
        /// <summary>
        /// Base download address from the app config, with the package file name appended.
        /// </summary>
        private string ServerHost = ConfigurationManager.AppSettings["Server"].ToString();
        private string UpdateName;
        private string SArg;
        public FrmUp(string updateName, string sArg)
        {
            InitializeComponent();
            this.UpdateName = updateName;
            this.SArg = sArg;
        }

        private void FrmUp_Load(object sender, EventArgs e)
        {
            this.label_tips.Text = string.Format("正在下载更新：{0}", this.UpdateName);
            #region 更新文件一直覆盖包含.sxdl后缀
            string updir = System.IO.Path.Combine(System.IO.Path.GetPathRoot(System.IO.Path.GetTempPath()), "sxdes", "up");
            if (!System.IO.Directory.Exists(updir))
            {
                System.IO.Directory.CreateDirectory(updir);
            }
            var downFilePath = System.IO.Path.Combine(updir, this.UpdateName + ".exe.sxdl");
            var downFileUrl = string.Format("{0}/{1}.exe", this.ServerHost, this.UpdateName);
            // A leftover file from an earlier attempt is removed so the download starts fresh.
            if (System.IO.File.Exists(downFilePath))
            {
                System.IO.File.Delete(downFilePath);
            }
            #endregion
            System.Threading.Thread t = new System.Threading.Thread(()=> {
                CA.Common.HttpHelper dn = new CA.Common.HttpHelper();
                dn.DownLoadCompleted += new CA.Common.HttpHelper.DownLoadCompletedEventHandler(dn_completed);
                dn.DownLoadProgressChanged += new CA.Common.HttpHelper.DownLoadProgressChangedEventHandler(dn_prc);
                dn.ErrorMsg += new CA.Common.HttpHelper.ErrorMsgEventHandler(ErrorMsg);
                dn.DownFile(downFileUrl, downFilePath, string.Format("SXDES2_UP_{0}",this.UpdateName), Guid.NewGuid().ToString());
            });
            t.Start();
        }

        private void dn_prc(long value, long max, string contextId = "")
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new CA.Common.HttpHelper.DownLoadProgressChangedEventHandler(dn_prc),new object[] {value,max,contextId});
            }
            else
            {
                // The long counters are cast to int. Maximum is set first so the new Value stays
                // within range.
                this.progressBar.Maximum = (int)max;
                this.progressBar.Value = (int)value;
            }
        }

        private void dn_completed(string downFilePath, string contextId = "")
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new CA.Common.HttpHelper.DownLoadCompletedEventHandler(dn_completed), new object[] { downFilePath, contextId });
                return;
            }
            else
            {
                this.label_tips.Text = string.Format("下载完成：{0}", this.UpdateName);
            }

            // Removing the .sxdl suffix gives the final executable name, and any existing file
            // with that name is deleted before the move.
            var destFileName = downFilePath.Replace(".sxdl", "");
            if (System.IO.File.Exists(destFileName))
            {
                System.IO.File.Delete(destFileName);
            }
            System.IO.File.Move(downFilePath, destFileName);
            // The new executable receives the same link this process was started with, and then
            // this process exits.
            System.Diagnostics.Process.Start(destFileName, this.SArg);
            System.Windows.Forms.Application.Exit();
        }

        private void ErrorMsg(string content, string contextId = "")
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new CA.Common.HttpHelper.ErrorMsgEventHandler(ErrorMsg), new object[] { content, contextId });
                return;
            }
            else
            {
                MessageBox.Show(content, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                System.Windows.Forms.Application.Exit();
            }
        }

        private void FrmUp_FormClosing(object sender, FormClosingEventArgs e)
        {

        }

        private void FrmUp_FormClosed(object sender, FormClosedEventArgs e)
        {

        }
    }
}
