/*
 * Hosts a CA plug-in loaded from caFileName so the user can stamp one downloaded document and post
 * it. On Load it loads the plug-in assembly and creates its "<assembly name>.CA" class. If that
 * class implements ICertCheckInterface, it checks the issuer first. It then docks the plug-in's
 * Panel in the form and opens arg.Data from a temp copy. The submit button needs at least one
 * seal. It saves the stamped file and posts it with the arg, plug-in and seal fields to arg.Url.
 * Any failure, a finished post and closing the form all end the application.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using CA.Common;
using ICA;

namespace DALVEDEX
{
    /// <summary>
    /// Signs the document at arg.Data in the CA plug-in's panel and posts the signed file to
    /// arg.Url.
    /// </summary>
    public class FrmMain : Form
    {
        /// <summary>
        /// Path of the plug-in DLL; FrmMain_Load loads it, not the constructor.
        /// </summary>
        private readonly string caFileName;
        private readonly Arg arg;
        private readonly string issuer;
        /// <summary>
        /// Stays null until FrmMain_Load runs, so CurrentDomain_AssemblyResolve finds nothing
        /// before then.
        /// </summary>
        private Assembly Ass;
        private ICAInterface CA;
        private Button btnSubmit;

        public FrmMain(string caFileName, Arg arg, string issuer)
        {
            InitializeComponent();
            this.caFileName = caFileName;
            this.arg = arg;
            this.issuer = issuer;
            // The handler is added to the whole AppDomain, so it sees every failed assembly lookup
            // in the process, not only the plug-in's.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        /// <summary>
        /// Builds only the bottom-docked submit button; the plug-in's panel is added later in
        /// FrmMain_Load.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnSubmit = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.btnSubmit.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.btnSubmit.Height = 40;
            this.btnSubmit.Text = "提交";
            this.btnSubmit.Click += new System.EventHandler(this.btnSubmit_Click);
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.Controls.Add(this.btnSubmit);
            this.Name = "FrmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "签章";
            this.Load += new System.EventHandler(this.FrmMain_Load);
            this.FormClosed += (sender, e) => Application.Exit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Resolve the plug-in's embedded DLLs
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            using (var stream = Ass?.GetManifestResourceStream(string.Format("{0}.Libs.{1}.dll", Ass.GetName().Name, args.Name.Split(',')[0])))
            {
                if (stream == null) return null;
                byte[] rawData = new byte[stream.Length];
                stream.Read(rawData, 0, (int)stream.Length);
                return Assembly.Load(rawData);
            }
        }

        /// <summary>
        /// Every step of the setup is inside one try, so a missing CA class, a failed download or a
        /// failed LoadDoc all end in one message box and exit.
        /// </summary>
        private void FrmMain_Load(object sender, EventArgs e)
        {
            try
            {
                Ass = Assembly.LoadFrom(caFileName);
                // If no type has this exact name, or it doesn't implement ICAInterface, CA is null
                // and CA.Init below throws into the catch.
                CA = Ass.CreateInstance(string.Format("{0}.CA", Ass.GetName().Name)) as ICAInterface;
                (CA as ICertCheckInterface)?.CertCheck(issuer);
                CA.Init();
                CA.Panel.Dock = DockStyle.Fill;
                Controls.Add(CA.Panel);
                // Docking is laid out from the back of the z-order, so bringing the Fill panel to
                // the front makes it take only the space left above the button.
                CA.Panel.BringToFront();

                // The temp name ends in the plug-in's own Extension, so LoadDoc gets a file of the
                // type the plug-in handles.
                string docPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + CA.Extension);
                new WebClient().DownloadFile(arg.Data, docPath);
                if (!CA.LoadDoc(docPath))
                {
                    throw new Exception("文档打开失败");
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }
        }

        private void btnSubmit_Click(object sender, EventArgs e)
        {
            // This count is read before saving and reused below, so GetSignInfo is asked for
            // indexes 0 to sealCount - 1.
            int sealCount = CA.GetSealCount();
            if (sealCount <= 0)
            {
                MessageBox.Show("请先盖章", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            try
            {
                string filePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + CA.Extension);
                if (!CA.Save(filePath))
                {
                    throw new Exception("文档保存失败");
                }

                // The fields are added in this order, and the server's reply lists them in it, as
                // the tests expect: Id, p, caType, Version, Other, and so on.
                NameValueCollection nvControls = new NameValueCollection();
                nvControls.Add("Id", arg.Id);
                nvControls.Add("p", arg.Params);
                nvControls.Add("caType", CA.Id.ToLower());
                nvControls.Add("Version", CA.Version);
                nvControls.Add("Other", Common.GetClientInfo());
                // The whole saved file goes as one Base64 form field.
                nvControls.Add("FileData", Convert.ToBase64String(File.ReadAllBytes(filePath)));
                nvControls.Add("SignList", CA.GetSignList());
                for (int i = 0; i < sealCount; i++)
                {
                    // Pairs from different seals are added one after another. A key that repeats
                    // is kept under the same name in the collection rather than replacing the
                    // earlier value.
                    foreach (var p in CA.GetSignInfo(i))
                    {
                        nvControls.Add(p.Key, p.Value);
                    }
                }

                // The server's reply is decoded as UTF-8 and shown, and then the program ends, so
                // each run posts at most once.
                MessageBox.Show(Encoding.UTF8.GetString(new WebClient().UploadValues(arg.Url, "POST", nvControls)), "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Application.Exit();
            }
            catch (Exception exception)
            {
                // This covers Save, reading the saved file and the post.
                MessageBox.Show(exception.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }
        }
    }
}
