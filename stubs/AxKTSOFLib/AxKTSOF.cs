// Stand-in for the vendor's key ActiveX control (AxKTSOFLib.AxKTSOF) and the USB key behind it,
// which can't run here. The key it holds is key.pfx, a self-signed test certificate with its RSA
// key; SOF_SignData makes a real RSA/SHA-256 signature with it. Settings, read from the
// environment: KTSOF_KEY names the key that is in (unset or empty: no key), KTSOF_LOGIN is what
// SOF_Login answers (0 logged in, -1 locked, else the attempts left; default 0).
using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;

namespace AxKTSOFLib
{
    public class AxKTSOF : Control, ISupportInitialize
    {
        private readonly X509Certificate2 cert;

        public AxKTSOF()
        {
            using (Stream stream = typeof(AxKTSOF).Assembly.GetManifestResourceStream("key.pfx"))
            {
                byte[] pfx = new byte[stream.Length];
                stream.Read(pfx, 0, pfx.Length);
                cert = new X509Certificate2(pfx, "", X509KeyStorageFlags.Exportable);
            }
        }

        public AxHost.State OcxState { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public string SOF_GetUserList()
        {
            string name = Environment.GetEnvironmentVariable("KTSOF_KEY");
            return string.IsNullOrEmpty(name) ? "" : string.Format("{0}||{1}&&&", name, cert.Thumbprint);
        }

        public void SOF_SetForceLogin(bool force)
        {
        }

        public int SOF_Login(string certId, string password)
        {
            string login = Environment.GetEnvironmentVariable("KTSOF_LOGIN");
            return string.IsNullOrEmpty(login) ? 0 : int.Parse(login);
        }

        public string SOF_ExportUserCert(string certId)
        {
            return certId == cert.Thumbprint ? Convert.ToBase64String(cert.RawData) : "";
        }

        public string SOF_SignData(string certId, string data)
        {
            if (certId != cert.Thumbprint)
            {
                return "";
            }
            byte[] signature = cert.GetRSAPrivateKey().SignData(Encoding.UTF8.GetBytes(data), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return Convert.ToBase64String(signature);
        }
    }
}
