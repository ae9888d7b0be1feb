// Stand-in for the vendor's PDF seal ActiveX control (AxKTSEDocAxExLib.AxKTSEDocAxEx), a document
// renderer that can't run here. It shows the open document's name and, while the seal tool is
// visible, a stamp button that places a seal; DealFileExport writes the document with a line for
// each seal appended after it.
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace AxKTSEDocAxExLib
{
    public class AxKTSEDocAxEx : Control, ISupportInitialize
    {
        private readonly Label label = new Label { Dock = DockStyle.Fill, Text = "未打开文档" };
        private readonly Button stamp = new Button { Dock = DockStyle.Top, Text = "盖章", Visible = false };
        private string document;
        private int seals;

        public AxKTSEDocAxEx()
        {
            stamp.Click += (sender, e) => label.Text = string.Format("{0}\r\n已盖章 {1} 个", Path.GetFileName(document), ++seals);
            Controls.Add(label);
            Controls.Add(stamp);
        }

        public AxHost.State OcxState { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void SetOutMode(int mode)
        {
        }

        public void SetDealMode(int mode)
        {
        }

        public void SetSealToolVis(int visible)
        {
            stamp.Visible = visible != 0;
        }

        public void SetSealToolButtonVis(int buttons)
        {
        }

        public int LoadDocument(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return 0;
            }
            document = filePath;
            seals = 0;
            label.Text = Path.GetFileName(filePath);
            return 1;
        }

        public void PDFCommand(int command, object parameter)
        {
        }

        public int GetSealCount(int page)
        {
            return seals;
        }

        public void SetDocSignType(int type)
        {
        }

        public int IsDealUnStamp()
        {
            return seals > 0 ? 1 : 0;
        }

        public int DealFileExport(string filePath)
        {
            StringBuilder stamps = new StringBuilder();
            for (int i = 1; i <= seals; i++)
            {
                stamps.AppendFormat("\n% seal {0} {1:s}\n", i, DateTime.Now);
            }
            File.WriteAllBytes(filePath, File.ReadAllBytes(document));
            File.AppendAllText(filePath, stamps.ToString());
            return 1;
        }
    }
}
