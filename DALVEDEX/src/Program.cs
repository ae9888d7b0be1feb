using System;
using System.IO;
using System.Windows.Forms;
using CA.Common;

namespace DALVEDEX
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            log4net.Config.XmlConfigurator.Configure(new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "\\log4net.config"));
            // Logging is set up first, but a wrong argument count ends the program silently,
            // without logging or a message.
            if (args == null || args.Length != 1)
            {
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (args[0].StartsWith("dalvedex://"))
            {
                Application.Run(new FrmLauncher(args[0]));
            }
            else if (args[0].StartsWith("sxcalo://"))
            {
                Application.Run(new FrmCALO(args[0]));
            }
            else
            {
                LogService.Error("不支持此协议:" + args[0]);
                MessageBox.Show("不支持此协议", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
