/*
 * Runs the SXDES program through Host with crafted links and checks the messages it shows, its
 * error log and its update path. xUnit makes a fresh instance for each test, so the constructor
 * serves LastVersion.json again with the same version as the links. Only the update test replaces
 * that file with a newer version.
 */
using System.IO;
using CA.Common;
using Xunit;

namespace Program.Tests
{
    public class SxdesTests
    {
        private const string Json = "{\"name\":\"张三\"}";

        public SxdesTests()
        {
            Host.Serve("LastVersion.json", "{\"sxdes\":\"20240101\"}");
        }

        [Theory]
        [InlineData("", "FJGGFW", "null")]
        [InlineData("&SXCA", "SXJJM", "\"SXCA\"")]
        public void Encry_gets_the_json_with_the_links_ca_type(string caType, string pluginId, string expected)
        {
            // The link carries the url-safe Base64 JSON, then the version after ?, then an
            // optional &SXCA. Without it CAType is expected as null, and with it as "SXCA".
            var messages = Host.Run("SXDES", "sxdes://ENCRY:" + Common.ToUrlSafeBase64String(Json) + "?20240101" + caType, "SXDES_STUB_ID=" + pluginId);

            Assert.Equal(new[] { "Encry|{\"name\":\"张三\",\"CAType\":" + expected + "}" }, messages);
        }

        [Fact]
        public void Dencry_gets_the_data_as_given()
        {
            // The sxdes2 link has no version part, and the data is expected back unchanged.
            var messages = Host.Run("SXDES", "sxdes2://DENCRY:" + Common.ToUrlSafeBase64String(Json), null);

            Assert.Equal(new[] { "Dencry|" + Json }, messages);
        }

        [Theory]
        [InlineData("sxdes://FOO", "错误|参数错误", false)]
        [InlineData("other://FOO", "错误|不支持此协议:<other>", true)]
        [InlineData("FOO", "错误|不支持当前链接", true)]
        public void A_bad_link_is_refused(string link, string expected, bool logged)
        {
            string log = Path.Combine(Host.Here, "logs", "error.log");
            File.Delete(log);

            var messages = Host.Run("SXDES", link, null);

            Assert.Equal(new[] { expected }, messages);
            Assert.Equal(logged, File.Exists(log) && File.ReadAllText(log).Contains(expected.Substring(3)));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void A_newer_version_is_downloaded_and_started_with_the_link(bool served)
        {
            Host.Serve("LastVersion.json", "{\"sxdes\":\"20250101\"}");
            // The installer is removed first so that the false case finds nothing to download.
            File.Delete(Path.Combine(Host.Www, "SXDES2_20250101.exe"));
            if (served)
            {
                Host.ServeInstaller("SXDES2_20250101.exe");
            }
            string link = "sxdes://ENCRY:" + Common.ToUrlSafeBase64String(Json) + "?20240101";

            // The extra argument is passed to the program as a click.
            var messages = Host.Run("SXDES", link, null, "更新版本");

            if (served)
            {
                Assert.Empty(messages);
                // Installer.exe is expected to have recorded the link it was started with in
                // UpDir, under the installer name plus .txt.
                Assert.Equal(link, File.ReadAllText(Path.Combine(Host.UpDir, "SXDES2_20250101.exe.txt")));
            }
            else
            {
                // A failed download is expected to yield a single error message whose text begins
                // with this prefix.
                Assert.StartsWith("错误|SXDES2_UP_SXDES2_20250101: ", Assert.Single(messages));
            }
        }
    }
}
