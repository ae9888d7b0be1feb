// Stand-in for an update installer that the update host serves (SXDES2_<version>.exe,
// MIVENOR_<version>.exe): it writes the link it was started with to <its own path>.txt.
using System.IO;
using System.Reflection;

namespace Installer
{
    static class Installer
    {
        static void Main(string[] args)
        {
            File.WriteAllText(Assembly.GetEntryAssembly().Location + ".txt", string.Join(" ", args));
        }
    }
}
