/*
 * Parses a protocol link, decides whether an update is needed, and otherwise lets the user pick an
 * encryption plugin that then handles the link's payload. The constructor splits the link into a
 * command, a version and an optional type, then merges the version with the remote version list.
 * On load, a newer target version shows only an update button that hands off to FrmUp. Otherwise
 * each plugin DLL gets a button, and the one whose Id matches JJMType is clicked automatically.
 * Clicking loads the plugin, keeps it in Ass for embedded library lookup, and calls Encry or
 * Dencry.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Configuration;
using ISXDESInterface;
using Newtonsoft.Json.Linq;
using CA.Common;

namespace SXDES
{
    public partial class FrmLauncher : Form
    {
        /// <summary>
        /// Plugin Id that is selected automatically on load. A link with a second query parameter
        /// switches it.
        /// </summary>
        private string JJMType = "FJGGFW";
        private string sArg;
        private string Arg;
        private string Version;
        private string CaType;
        private string LocalVersion = ConfigurationManager.AppSettings["Version"].ToString();
        private Dictionary<string, string> VersionDict;
        private List<string> ComponentFiles;
        /// <summary>
        /// Plugin assembly chosen by a click. While it is null, CurrentDomain_AssemblyResolve
        /// resolves nothing.
        /// </summary>
        private Assembly Ass;
        private ISXDES CA;
        public FrmLauncher(string arg)
        {
            InitializeComponent();
            this.sArg = arg;
            string[] parts = arg.Replace("sxdes://", "").Replace("sxdes2://", "").Replace("/", "").Split("?".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            this.Arg = parts.Length > 0 ? parts[0] : "";
            if (parts.Length > 1)
            {
                string[] pms = parts[1].Split("&".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (pms.Length > 0)
                {
                    this.Version = pms[0];
                }
                if (pms.Length > 1)
                {
                    this.CaType = pms[1];
                    JJMType = "SXJJM";
                }
            }

            this.VersionDict = Com.GetLastVersionFromRemote();
            var newVersion = (this.VersionDict != null && this.VersionDict.ContainsKey("version")) ? this.VersionDict["version"] : this.Version;
            // Keeps the larger of the remote "version" and the link version by string comparison:
            // link 1.2 and remote 1.3 give 1.3. A null link version sorts below any string.
            this.Version = ( string.Compare(newVersion, this.Version) >= 0 ) ? newVersion : this.Version;
            if (this.VersionDict != null && this.VersionDict.ContainsKey("sxdes"))
            {
                // A remote "sxdes" entry replaces the result even when it is lower.
                this.Version = this.VersionDict["sxdes"];
            }

            // Registered before any plugin is loaded, so dependencies the plugin cannot find on
            // disk are looked up in its embedded resources.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        /// <summary>
        /// 嵌入式dll加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (Ass == null)
            {
                return null;
            }
            // The requested name is cut to its simple name. A request for "Foo, Version=..." in
            // plugin assembly P looks for resource "P.Libs.Foo.dll". A missing resource returns
            // null.
            using (Stream stream = Ass.GetManifestResourceStream(string.Format("{0}.Libs.{1}.dll", Ass.GetName().Name, args.Name.Split(',')[0])))
            {
                if (stream == null)
                {
                    return null;
                }
                byte[] buffer = new byte[(int)stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);
                return Assembly.Load(buffer);
            }
        }
        private void FrmLauncher_Load(object sender, EventArgs e)
        {
            this.Text = "加密选择";
            // An installed version below the target replaces the whole plugin list with a single
            // update button.
            if (string.Compare(LocalVersion, Version) < 0)
            {
                this.Height = 130;
                Button btn = new Button();
                btn.Width = 190;
                btn.Height = 50;
                btn.Left = 15;
                btn.Top = 7;
                btn.Cursor = Cursors.Hand;
                // The tag holds the update package name, such as "SXDES2_1.3", which FrmUp turns
                // into the download file name.
                btn.Tag = string.Format("{0}_{1}", "SXDES2", this.Version);
                btn.Text = "更新版本";
                btn.ForeColor = System.Drawing.Color.Red;
                btn.Click += btn_update_Click;
                this.Controls.Add(btn);
            }
            else
            {
                ISXDES caObj;
                ComponentFiles = Com.GetComponentFiles(Application.StartupPath + "\\Plugins");
                int count = ComponentFiles.Count;
                // Each plugin takes 80 pixels of height plus 50 for the frame. DLLs without an
                // ISXDES implementation give their 80 back below.
                this.Height = (80 * count) + 50;
                List<string> pluginList = new List<string>();
                int j = -1;
                for (int i = 0; i < count; i++)
                {
                    caObj = Com.GetCAObjInOneDLL(ComponentFiles[i]);
                    if (caObj == null)
                    {
                        this.Height -= 80;
                        continue;
                    }
                    j++;
                    Button btn = new Button();
                    btn.Width = 190;
                    btn.Height = 50;
                    btn.Left = 15;
                    // Puts each shown button 80 pixels below the previous one, starting at 22: j=0
                    // gives 22 and j=1 gives 102. j counts only loaded plugins, so skipped DLLs
                    // leave no gap.
                    btn.Top = ((15 * (j + 1)) + (j * 65)) + 7;
                    btn.Cursor = Cursors.Hand;
                    btn.Tag = ComponentFiles[i];
                    btn.Text = caObj.Name;
                    btn.Click += btn_Click;
                    this.Controls.Add(btn);

                    pluginList.Add(caObj.Id.ToLower());
                    // JJMType only ever holds one of two non-empty literals here, so each listed
                    // plugin is either the automatically selected one or disabled.
                    if (!string.IsNullOrEmpty(JJMType))
                    {
                        if (JJMType.ToLower().Equals(caObj.Id.ToLower()))
                        {
                            // The click comes from a worker thread and is passed through Invoke,
                            // so it runs on the UI thread. The break then stops listing any later
                            // plugins.
                            Thread t = new Thread(() =>
                            {
                                if (btn.InvokeRequired)
                                {
                                    Do _do = new Do(btn.PerformClick);
                                    btn.Invoke(_do);
                                }
                                else
                                {
                                    btn.PerformClick();
                                }
                            });
                            t.Start();
                            break;
                        }
                        else
                        {
                            btn.Enabled = false;
                        }
                    }
                }
            }
        }

        private void btn_update_Click(object sender, EventArgs e)
        {
            foreach (var item in this.Controls)
            {
                if (item is Button)
                {
                    (item as Button).Enabled = false;
                }
            }
            // The original link is passed on so the downloaded launcher can be started with it.
            FrmUp frm = new FrmUp((sender as Button).Tag.ToString(), this.sArg);
            frm.Show();
            this.Hide();
        }

        public delegate void Do();



        void btn_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (var item in this.Controls)
                {
                    if (item is Button)
                    {
                        (item as Button).Enabled = false;
                    }
                }
                var path = (sender as Button).Tag.ToString();
                this.Hide();

                // Ass is set before the plugin runs so AssemblyResolve can serve its embedded
                // Libs.
                Ass = System.Reflection.Assembly.LoadFrom(path);
                // The plugin must expose a type named "<assembly name>.SXDES". Otherwise CA is
                // null, Init throws, and control goes to the catch below.
                this.CA = Ass.CreateInstance(string.Format("{0}.SXDES", Ass.GetName().Name)) as ISXDES;
                this.CA.Init();
                // Arg must be exactly "command:payload", such as "ENCRY:abc". Any other shape, or
                // an unknown command, falls through to the parameter error.
                var args = Arg.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (args.Length == 2)
                {
                    // The payload is URL-safe Base64 of a JSON object. For encryption it is
                    // decoded, given the CAType property and encoded again, while decryption
                    // receives the original payload.
                    JObject jobj = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(global::CA.Common.Common.FromUrlSafeBase64String(args[1]));
                    //添加类型属性
                    jobj.Add("CAType", CaType);

                    if (args[0].ToUpper() == "ENCRY")
                    {
                        CA.Encry(global::CA.Common.Common.ToUrlSafeBase64String(Newtonsoft.Json.JsonConvert.SerializeObject(jobj)));
                        return;
                    }
                    else if (args[0].ToUpper() == "DENCRY")
                    {
                        CA.Dencry(args[1]);
                        return;
                    }
                }
                MessageBox.Show("参数错误", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                System.Windows.Forms.Application.Exit();
            }
            catch (Exception ex)
            {
                // The form is already hidden, so any failure shows its message and ends the
                // application.
                System.Windows.Forms.MessageBox.Show(ex.Message, "错误", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                System.Windows.Forms.Application.Exit();
            }
        }
    }
}
