/*
 * Wraps an ActiveX control hosted on a hidden form so the host program can load, stamp and export
 * documents through ICAInterface. Init creates the form once and configures the control. Panel,
 * LoadDoc, GetSealCount and Save all go through that form, so Init must run first. Offline signing
 * uses a second form created by LO_Init. LO_Sign keeps the certificate and signature in fields,
 * which LO_GetCertData later reads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ICA;
using System.Reflection;
using System.Windows.Forms;

namespace MIVENOR
{
    public class CA : ICAInterface
    {
        /// <summary>
        /// Stays null until Init runs, so any member that reads frm.ktca or frm.panel throws
        /// NullReferenceException before then.
        /// </summary>
        private FrmCA frm;
        public string Id => "MIVENOR";
        public string Name => "福建CA签章(新疆)";
        public string Version => "20240813";
        public Image Icon
        {
            get
            {
                var t = MethodBase.GetCurrentMethod().DeclaringType;
                // The resource name is built from the declaring type's namespace, for example
                // "MIVENOR.ca.bmp", so renaming the namespace changes the lookup.
                using (var stm = Assembly.GetExecutingAssembly().GetManifestResourceStream(string.Format("{0}.{1}", t.Namespace, "ca.bmp")))
                {
                    return Image.FromStream(stm);
                }
            }
        }
        public string Extension
        {
            get
            {
                return ".pdf";
            }
        }

        /// <summary>
        /// Repeated calls reuse the existing form but apply the control settings again each time.
        /// </summary>
        public void Init()
        {
            if (frm == null)
            {
                frm = new FrmCA();
            }
            frm.ktca.SetOutMode(1);
            frm.ktca.SetDealMode(1);
            frm.ktca.SetSealToolVis(1);
            frm.ktca.SetSealToolButtonVis(3);
        }

        private void JHPdfResize(int nWidth, int nHeight)
        {
        }
        public Panel Panel
        {
            get
            {
                return frm.panel;
            }
        }

        public bool LoadDoc(string filePath)
        {
            // The control reports success as nonzero, and the follow-up command is sent only after
            // a successful load.
            bool result = frm.ktca.LoadDocument(filePath) != 0;
            if (result)
            {
                frm.ktca.PDFCommand(13, null);
            }
            return result;
        }

        public int GetSealCount()
        {
            return frm.ktca.GetSealCount(0);
        }

        public bool Save(string nFilePath)
        {
            frm.ktca.SetDocSignType(1);
            // The signature type is set first, and because && short-circuits, the export runs only
            // when IsDealUnStamp returns nonzero.
            return frm.ktca.IsDealUnStamp() != 0 && frm.ktca.DealFileExport(nFilePath) != 0;
        }

        public Dictionary<string, string> GetSignInfo(int index)
        {
            return new Dictionary<string, string>
            {
              
            };
        }

        public string GetSignList()
        {
            return "";
        }
        //离线签章
        private string _strCertData="";
        private string _strSignData="";
        public bool SupportLO
        {
            get
            {
                return true;
            }
        }
        private FrmCALO frmlo;
        public void LO_Init()
        {
           // Each call replaces the previous form, and LO_Sign before LO_Init throws because frmlo
           // is null.
           frmlo = new FrmCALO();

            
        }

        public string LO_Sign(string data)
        {
            // Users are separated by "&&&" and fields by "||", and empty entries are dropped:
            // "a||b&&&c||d" gives "a||b" first, whose fields[1] is "b".
            string[] users = frmlo.ktca.SOF_GetUserList().Split(new string[] { "&&&"}, StringSplitOptions.RemoveEmptyEntries);
            string[] fieldSeparator = new string[] { "||" };
            if (users.Length == 0)
            {
                throw new Exception("请插入key!");
            }
            foreach (var user in users)
            {
                string[] fields = user.Split(fieldSeparator, StringSplitOptions.RemoveEmptyEntries);
                frmlo.ktca.SOF_SetForceLogin(true);
                // Zero means success and -1 means the key is locked; any other value is shown as
                // the remaining attempts, for example 3 gives "你还有3次机会".
                int loginResult = frmlo.ktca.SOF_Login("", "");
                if (loginResult != 0)
                {
                    if (loginResult == -1)
                    {
                        throw new Exception("key已被锁死!");
                    }
                    else
                    {
                        throw new Exception(string.Format("key登陆失败,你还有{0}次机会!", loginResult));
                    }
                }
                _strCertData = frmlo.ktca.SOF_ExportUserCert(fields[1]);
                _strSignData = frmlo.ktca.SOF_SignData(fields[1], data);
                // The first key in the list logs in and signs; the others are not asked.
                break;
            }
            return _strSignData;
        }

        /// <summary>
        /// Returns an empty string until LO_Sign has succeeded.
        /// </summary>
        public string LO_GetCertData()
        {
            return _strCertData;
        }

        public Dictionary<string, string> LO_GetSignInfo()
        {
            return new Dictionary<string, string>
            {

            };
        }
    }
}
