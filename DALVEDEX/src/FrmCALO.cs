using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CA.Common;
using ICA;
using Newtonsoft.Json;
using SXDES;

namespace DALVEDEX
{
    public partial class FrmCALO : Form
    {
        /// <summary>
        /// The complete launch argument, passed unchanged to FrmUp when a plugin needs updating.
        /// </summary>
        private string sArg;
        /// <summary>
        /// Text before the '?', parsed later by LOArg.GetArg into the Data, Id, Params and Url that
        /// btn_Click uses.
        /// </summary>
        private string Arg;
        /// <summary>
        /// Minimum plugin version: the first query parameter, replaced by the remote 'version'
        /// entry when that compares higher; per-CA entries in VersionDict override it in Load.
        /// </summary>
        private string Version;
        /// <summary>
        /// Optional second query parameter naming a CA Id; when set, only that CA stays selectable
        /// and it is clicked automatically.
        /// </summary>
        private string CaType;
        /// <summary>
        /// Value of an 'issuer=' parameter, passed to the plugin's certificate check; stays empty
        /// when absent.
        /// </summary>
        private string issuer="";
        /// <summary>
        /// Remote table holding the global 'version', per-CA versions keyed by lowercase Id, and
        /// 'discas'; it may be null, so every lookup checks for null first.
        /// </summary>
        private Dictionary<string, string> VersionDict;
        private List<string> ComponentFiles;
        /// <summary>
        /// Plugin assembly loaded by btn_Click; while it is null the resolver cannot supply
        /// embedded dependencies.
        /// </summary>
        private Assembly Ass;
        private ICAInterface CA;

        public FrmCALO(string arg)
        {
            InitializeComponent();

            sArg = arg;
            string[] args = arg.Replace("sxcalo://", "").Replace("/", "").Split("?".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            Arg = args.Length > 0 ? args[0] : ""; //云端系统获取的待签数据
            if(args.Length>1)
            {
                string[] pms = args[1].Split("&".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (string pm in pms)
                {
                    if (pm.StartsWith("issuer="))
                    {
                        // Replace strips every 'issuer=' occurrence, leaving the value; if several
                        // issuer parameters appear, the last one wins.
                        issuer = pm.Replace("issuer=", "");
                    }
                }
                if (pms.Length > 0)
                {
                    Version = pms[0];//ca插件版本
                }

                // The CA type is read by position: only the second parameter counts, and only when
                // it is not the issuer.
                if (pms.Length > 1 && !pms[1].StartsWith("issuer="))
                {
                    CaType =pms[1];//ca类型
                }
            }

            // Also stored in Com.VersionDict, which Load reads for 'discas'.
            Com.VersionDict = VersionDict = Com.GetLastVersionDictFromRemote();
            var newVersion = VersionDict != null && VersionDict.ContainsKey("version") ? VersionDict["version"] : Version;
            // string.Compare orders the two as text, not as numbers; null sorts below any string,
            // so a remote '2.0' against a null Version gives '2.0'.
            Version = string.Compare(newVersion, Version) >= 0 ? newVersion : Version;

            // Registered before any plugin is loaded, so dependencies that normal resolution
            // cannot find come through this handler.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        #region Plugin DLL Function

        /// <summary>
        /// Resolve Embeded DLL
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string dllName = args.Name.Split(',')[0];
            // Names containing 'System' load from the Plugins folder under the application base
            // directory; all other names come from resources embedded in the current plugin.
            if (dllName.Contains("System"))
                return Assembly.LoadFile(string.Format("{0}Plugins\\{1}.dll", AppDomain.CurrentDomain.BaseDirectory, dllName));
            else
            {
                if (Ass == null) return null;
                // Embedded dependencies must be stored under the name <plugin assembly
                // name>.Libs.<name>.dll.
                var resourceName = string.Format("{0}.Libs.{1}.dll", Ass.GetName().Name, dllName);
                using (var stream = Ass.GetManifestResourceStream(resourceName))
                {
                    // Returning null lets resolution fail as if no handler had answered.
                    if (stream == null) return null;
                    byte[] rawData = new byte[stream.Length];
                    stream.Read(rawData, 0, (int)stream.Length);
                    return Assembly.Load(rawData);
                }
            }
        }

        #endregion

        #region Form Event

        private void FrmCALO_Load(object sender, EventArgs e)
        {
            // A CA is skipped when its lowercase Id occurs anywhere in this text, so the test is a
            // substring match.
            string configCas = Com.VersionDict != null && Com.VersionDict.ContainsKey("discas") ? Com.VersionDict["discas"] : "";

            ComponentFiles = Com.GetComponentFiles(Application.StartupPath + "\\Plugins");

            #region 生成Button
            int count = ComponentFiles.Count;
            // Assumes 80 pixels per plugin plus 50; each skipped plugin gives 80 back, e.g. 3
            // files with 1 skipped give 290 - 80 = 210.
            Height = 80 * count + 50;
            List<string> existCas=new List<string>();
            // Starts at -1 and is incremented before layout, so the first shown row has index 0.
            int btn_count = -1;
            for (int i = 0; i < count; i++)
            {
                var ca = Com.GetCAObjInOneDLL(ComponentFiles[i]);
                // Plugins that cannot be read, that do not support login signing, or that are
                // disabled remotely get no row.
                if (ca == null || !ca.SupportLO || configCas.Contains(ca.Id.ToLower()))
                {
                    Height -= 80;
                    continue;
                }

                btn_count++;

                #region 初始化界面控件

                PictureBox PicLogo = new PictureBox();
                PicLogo.Image = ca.Icon;
                PicLogo.Width = 200;
                PicLogo.Height = 65;
                PicLogo.Left = 15;
                // Rows are 80 pixels apart (row 0 at 15, row 1 at 95); the button sits 7 pixels
                // lower, roughly centring its 50-pixel height against the 65-pixel logo.
                PicLogo.Top = 15 * (btn_count + 1) + btn_count * 65;

                Button btn = new Button();
                btn.Width = 130;
                btn.Height = 50;
                btn.Left = 235;
                btn.Top = 15 * (btn_count + 1) + btn_count * 65+7;
                btn.Cursor = Cursors.Hand;

                string sVersion = Version;
                // A per-CA version keyed by the lowercase Id overrides the global requirement.
                if (VersionDict != null && VersionDict.ContainsKey(ca.Id.ToLower())) sVersion = VersionDict[ca.Id.ToLower()];

                // Text comparison again: a plugin at or above the required version signs;
                // otherwise the button carries 'Id_version' and opens the updater.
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

                // Recorded for outdated plugins too, so a requested CA that only needs updating is
                // not reported as missing below.
                existCas.Add(ca.Id.ToLower());

                // Auto-selection applies only to up-to-date plugins when a CA type was requested;
                // other up-to-date buttons are disabled, while outdated ones stay clickable.
                if (string.Compare(ca.Version, sVersion) >= 0 && !string.IsNullOrEmpty(CaType))
                {
                    if (CaType.ToLower().Equals(ca.Id.ToLower()))
                    {
                        // When InvokeRequired, Invoke moves the click onto the UI thread, where it
                        // runs after Load returns rather than inside this loop.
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
                        // Ends the loop, so plugins after the requested one get no row.
                        break;
                    }
                    else
                    {
                        btn.Enabled = false;
                    }
                }
            }
            #endregion

            #region 获取不到文件，弹出消息，退出程序

            // A requested CA with no row at all, whether current or outdated, produces a notice
            // naming it through Com.GetCaNameByType and exits.
            if (!string.IsNullOrEmpty(CaType) && !existCas.Exists(t => t == CaType.ToLower()))
            {
                string caName = Com.GetCaNameByType(CaType);
                MessageBox.Show("未安装指定的签章软件，请到ca下载专区下载 " + caName + "。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Application.Exit();
            }
            #endregion
        }

        #endregion

        #region Update

        private void btn_update_Click(object sender, EventArgs e)
        {
            // Every button is disabled so that no other plugin action can start while the updater
            // opens.
            foreach (object o in Controls)
            {
                if (o is Button)
                {
                    ((Button)o).Enabled = false;
                }
            }
            // FrmUp receives the 'Id_version' tag and the original argument.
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
                // Disabling all buttons first stops a second click from starting another signing.
                foreach (object o in Controls)
                {
                    if (o is Button)
                    {
                        ((Button)o).Enabled = false;
                    }
                }
                string caFileName = (sender as Button).Tag.ToString();
                LOArg lOArg = new LOArg();
                lOArg.GetArg(Arg);

                //loading CA
                this.Hide();
                // Ass is assigned before the instance is created, so the resolver can find the
                // plugin's embedded dependencies as its types load.
                Ass = Assembly.LoadFrom(caFileName);
                // The plugin must expose a type named <assembly name>.CA; if that type does not
                // implement ICAInterface the cast yields null, and the LO_Init call below throws
                // into the error box.
                CA = Ass.CreateInstance(string.Format("{0}.CA", Ass.GetName().Name)) as ICAInterface;

                //ca证书检查
                var certCheckCa = Ass.CreateInstance(string.Format("{0}.CA", Ass.GetName().Name)) as ICertCheckInterface;
                // The certificate check runs only when the same type also implements
                // ICertCheckInterface, and it uses a separate instance.
                if (certCheckCa != null)
                {
                    certCheckCa.CertCheck(issuer);
                }

                // The LO_ calls run in order: initialise, sign the request data, then read the
                // certificate and the extra sign info.
                CA.LO_Init();
                string SignData = CA.LO_Sign(lOArg.Data);
                string CertData = CA.LO_GetCertData();
                var signInfo = CA.LO_GetSignInfo();

                // This setting applies to every later request in the process, not only to this
                // upload.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                WebClient wc = new WebClient();
                System.Collections.Specialized.NameValueCollection nvControls = new System.Collections.Specialized.NameValueCollection();
                nvControls.Add("Id", lOArg.Id);
                nvControls.Add("SignData", SignData);
                nvControls.Add("CertData", CertData);
                nvControls.Add("p", lOArg.Params);
                nvControls.Add("caType", CA.Id.ToLower());
                nvControls.Add("Version", CA.Version);
                nvControls.Add("Other", Common.GetClientInfo());

                // Each sign-info entry is sent as its own field and again, all together, as JSON
                // in caExtra.
                foreach (var p in signInfo)
                {
                    nvControls.Add(p.Key, p.Value);
                }
                nvControls.Add("caExtra", JsonConvert.SerializeObject(signInfo));

                // The server response, decoded as UTF-8, is shown and the program exits; any
                // failure above lands in the catch, which also exits.
                MessageBox.Show(Encoding.UTF8.GetString(wc.UploadValues(lOArg.Url, "POST", nvControls)), "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Application.Exit();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }
        }

        #endregion

        /// <summary>
        /// Parameterless void delegate matching PerformClick, so the click can be passed to Invoke.
        /// </summary>
        public delegate void Do();
    }
}
