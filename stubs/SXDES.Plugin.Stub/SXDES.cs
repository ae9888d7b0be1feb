// Stand-in for the vendor's SXDES encryption plug-in, which can't be had here. Its Id is FJGGFW,
// or the value of the environment variable SXDES_STUB_ID (SXJJM for a link that names a CA type).
// Encry and Dencry show what they received, decoded where it is Base64, and end the program.
using System;
using System.Windows.Forms;
using ISXDESInterface;

namespace SXDES.Plugin.Stub
{
    public class SXDES : ISXDES
    {
        public string Id => Environment.GetEnvironmentVariable("SXDES_STUB_ID") ?? "FJGGFW";
        public string Name => "加密插件(替身) " + Id;

        public void Init()
        {
        }

        public void Encry(string data)
        {
            Show("Encry", data);
        }

        public void Dencry(string data)
        {
            Show("Dencry", data);
        }

        private static void Show(string method, string data)
        {
            try
            {
                data = global::CA.Common.Common.FromUrlSafeBase64String(data);
            }
            catch (FormatException)
            {
            }
            MessageBox.Show(data, method);
            Application.Exit();
        }
    }
}
