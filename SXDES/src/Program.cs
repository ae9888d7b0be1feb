using System;
using System.Windows.Forms;
using System.Threading;
using CA.Common;
using System.IO;

namespace SXDES
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Logging is configured from log4net.config in the application folder before anything
            // can write a log.
            log4net.Config.XmlConfigurator.Configure(new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "\\log4net.config"));
            if (args != null && args.Length == 1)
            {
                bool retVal;
                // The mutex name is the link's hash code, so opening the same link twice shows a
                // notice instead of a second launcher, while different links run side by side.
                Mutex mtx = new Mutex(true, args[0].GetHashCode().ToString(), out retVal);
                if (retVal == true)
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    string[] parts = args[0].Split("://".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length >= 2)
                    {
                        if (args[0].StartsWith("sxdes://"))
                        {
                            Application.Run(new FrmLauncher(args[0]));
                        }
                        else if (args[0].StartsWith("sxdes2://"))
                        {
                            Application.Run(new FrmLauncher(args[0]));
                        }
                        else
                        {
                            string str = "不支持此协议:<" + parts[0] + ">";
                            LogService.Error(str);
                            LogService.Error(args[0]);
                            MessageBox.Show(str, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    else
                    {
                        string str = "不支持当前链接";
                        LogService.Error(str);
                        LogService.Error(args[0]);
                        MessageBox.Show(str, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    // Released only after Application.Run has returned, so the link stays locked
                    // while its form is open.
                    mtx.ReleaseMutex();
                }
                else
                {
                    MessageBox.Show("当前链接已经打开", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }
    }
}
