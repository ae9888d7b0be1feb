using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using SXDES;

namespace DALVEDEX
{
    public partial class FrmLauncher : Form
    {
        private string sArg;
        private string Arg;
        /// <summary>
        /// Query parameters split on '&amp;'; stays null when the argument has no '?'.
        /// </summary>
        private string[] pms;
        private string Version;
        /// <summary>
        /// Set from any non-issuer parameter ending in 'ca' (any case); when several match, the
        /// last one wins.
        /// </summary>
        private string CaType;
        private string issuer="";
        private Dictionary<string, string> VersionDict;
        /// <summary>
        /// Remote table mapping a lowercase issuer to the CA Ids allowed for it; it may be null.
        /// </summary>
        private Dictionary<string, string> ConfigDict;
        private List<string> ComponentFiles;

        public FrmLauncher(string arg)
        {
            InitializeComponent();

            sArg = arg;
            string[] args = arg.Replace("dalvedex://", "").Replace("/", "").Split("?".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            Arg = args.Length > 0 ? args[0] : ""; //云端系统获取的待签数据
            if (args.Length > 1)
            {
                pms = args[1].Split("&".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (string pm in pms)
                {
                    if (pm.StartsWith("issuer="))
                    {
                        issuer = pm.Replace("issuer=", "");
                    }
                    else if (pm.ToLower().EndsWith("ca"))
                    {
                        CaType = pm;
                    }
                }
                if (pms.Length > 0)
                {
                    // The version is read by position, so a first parameter ending in 'ca' serves
                    // as both the version and the CA type.
                    Version = pms[0];//ca插件版本
                }
            }

            Com.VersionDict = VersionDict = Com.GetLastVersionDictFromRemote();
            ConfigDict = Com.GetConfigDictFromRemote();
            var newVersion = VersionDict != null && VersionDict.ContainsKey("version") ? VersionDict["version"] : Version;
            // Keeps the larger of the two by text comparison; null sorts lowest.
            Version = string.Compare(newVersion, Version) >= 0 ? newVersion : Version;
        }

        #region Form Event

        //加载窗体事件
        private void FrmLauncher_Load(object sender, EventArgs e)
        {
            ComponentFiles = Com.GetComponentFiles(Application.StartupPath + "\\Plugins");//ca插件文件名
            string configCas = "";
            // With no issuer, or no entry for it, configCas stays empty and every readable plugin
            // is listed.
            if (!string.IsNullOrEmpty(issuer))
            {
                configCas = ConfigDict != null && ConfigDict.ContainsKey(issuer.ToLower()) ? ConfigDict[issuer.ToLower()] : "";
            }

            #region 生成Button
            int count = ComponentFiles.Count;
            List<string> existCas = new List<string>();
            int btn_count =0;
            for (int i = 0; i < count; i++)
            {
                var ca = Com.GetCAObjInOneDLL(ComponentFiles[i]);
                // The notice appears once for each plugin that cannot be read, and that plugin
                // gets no row.
                if (ca == null)
                {
                    MessageBox.Show("部分类型的签章由于兼容问题未出现在以下列表中，请到http://ca.vendor.example下载安装对应最新版本", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    continue;
                }

                if (!string.IsNullOrEmpty(configCas))
                {
                    // A plugin is listed only when its lowercase Id occurs somewhere in the
                    // issuer's entry, so the test is a substring match.
                    if (!configCas.Contains(ca.Id.ToLower()))
                    {
                        continue;
                    }
                }

                #region 初始化界面控件

                PictureBox PicLogo = new PictureBox();
                PicLogo.Image = ca.Icon;
                PicLogo.Width = 200;
                PicLogo.Height = 65;
                PicLogo.Left = 15;
                // btn_count is used before it is incremented, so rows land at 15, 95, 175 and so
                // on.
                PicLogo.Top = 15 * (btn_count + 1) + btn_count * 65;

                Button btn = new Button();
                btn.Width = 130;
                btn.Height = 50;
                btn.Left = 235;
                btn.Top = 15 * (btn_count + 1) + btn_count * 65+7;
                btn.Cursor = Cursors.Hand;
                btn_count++;

                string sVersion = Version;
                if (VersionDict != null && VersionDict.ContainsKey(ca.Id.ToLower()))
                    sVersion = VersionDict[ca.Id.ToLower()];

                // Up-to-date plugins open FrmMain; older ones get a red update button tagged
                // 'Id_version'.
                if (string.Compare(ca.Version, sVersion) >= 0)
                {
                    btn.Tag = ComponentFiles[i];
                    btn.Text = ca.Name;
                    btn.Click += btn_Click;
                }
                else
                {
                    btn.Tag =string.Format("{0}_{1}",ca.Id, sVersion);
                    btn.Text = "更新版本";
                    btn.ForeColor = Color.Red;
                    btn.Click += btn_update_Click;
                }

                Controls.Add(PicLogo);
                Controls.Add(btn);

                #endregion

                // Outdated plugins are counted too, so a requested CA that needs an update is not
                // reported as missing.
                existCas.Add(ca.Id.ToLower());
                
                if (string.Compare(ca.Version, sVersion) >= 0 && !string.IsNullOrEmpty(CaType))
                {
                    if (CaType.ToLower().Equals(ca.Id.ToLower()))
                    {
                        // When InvokeRequired, the click is moved onto the UI thread and runs
                        // after Load returns.
                        Thread thread = new Thread(delegate()
                        {
                            if (btn.InvokeRequired)
                            {
                                Do d = new Do(btn.PerformClick);
                                btn.Invoke(d);
                            }
                            else
                            {
                                btn.PerformClick();
                            }
                        });

                        thread.Start();
                        // Plugins after the requested one are not listed.
                        break;
                    }
                    else
                    {
                        btn.Enabled = false;
                    }
                }
            }

            // Sized from the rows actually built, e.g. 2 rows give 80 * 2 + 50 = 210.
            this.Height = 80 * btn_count + 50;
            #endregion

            #region 获取不到文件，弹出消息，退出程序
            // A requested CA with no row ends the program after a notice that includes the CA type
            // and the name Com.GetCaNameByType returns for it.
            if (!string.IsNullOrEmpty(CaType) && !existCas.Exists(t => t == CaType.ToLower()))
            {
                string caName = Com.GetCaNameByType(CaType);
                MessageBox.Show("未安装指定的签章软件，请到http://ca.vendor.example/?"+ CaType +"下载 " + caName + "。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Application.Exit();
            }
            #endregion
        }

        #endregion

        #region Update
        private void btn_update_Click(object sender, EventArgs e)
        {
            foreach (object o in Controls)
            {
                if (o is Button)
                {
                    ((Button)o).Enabled = false;
                }
            }
            // FrmUp receives the 'Id_version' tag and the full original argument.
            FrmUp frm = new FrmUp((sender as Button).Tag.ToString(), sArg);
            frm.Show();
            this.Hide();
        }

        #endregion

        #region Button Event

        private void btn_Click(object sender, EventArgs e)
        {
            try
            {
                // All buttons are disabled so that only one plugin is handed on.
                foreach (object o in Controls)
                {
                    if (o is Button)
                    {
                        ((Button)o).Enabled = false;
                    }
                }

                string caFileName = (sender as Button).Tag.ToString();
                // The data segment is parsed here; any exception from parsing or from FrmMain's
                // constructor shows an error and exits.
                CA.Common.Arg arg = new CA.Common.Arg();
                arg.GetArg(Arg);
                // FrmMain receives the plugin file path from the button tag, the parsed request
                // and the issuer.
                FrmMain frm = new FrmMain(caFileName, arg,issuer);
                this.Hide();
                frm.Show();
            }
            catch (Exception ew)
            {
                MessageBox.Show(ew.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }
        }

        #endregion

        /// <summary>
        /// Matches PerformClick's signature, so the click can be passed to Invoke.
        /// </summary>
        public delegate void Do();
    }
}
