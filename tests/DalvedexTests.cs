/*
 * End-to-end tests run DALVEDEX through Host with a link, optional environment settings and
 * buttons to click, against served LastVersion.json, Config.json and doc.pdf. They check the
 * message boxes shown, as "caption|text", and the fields of the last POST.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using CA.Common;
using Xunit;

namespace Program.Tests
{
    public class DalvedexTests
    {
        private const string Plugin = "福建CA签章(新疆)";
        /// <summary>
        /// The link is the scheme plus URL-safe Base64 of the Arg JSON, then a query part that
        /// carries the issuer.
        /// </summary>
        private static readonly string Document = "dalvedex://" + Common.ToUrlSafeBase64String("{\"Id\":\"7\",\"Data\":\"http://updates.example/doc.pdf\",\"Params\":\"p1\",\"Url\":\"http://updates.example/sign\"}") + "?20240101&issuer=demo";
        private static readonly string Login = "sxcalo://" + Common.ToUrlSafeBase64String("{\"Id\":\"8\",\"Data\":\"challenge\",\"Params\":\"p2\",\"Url\":\"http://updates.example/login\"}") + "?20240101&MIVENOR";

        public DalvedexTests()
        {
            // Each test starts from these files. Config.json lets issuers demo and fjca use
            // mivenor and issuer other only xxca.
            Host.Serve("LastVersion.json", "{\"mivenor\":\"20240813\",\"xxca_name\":\"某某CA签章\"}");
            Host.Serve("Config.json", "{\"demo\":\"mivenor\",\"other\":\"xxca\",\"fjca\":\"mivenor\"}");
            Host.Serve("doc.pdf", "%PDF-1.4 test");
        }

        [Fact]
        public void A_document_is_stamped_in_the_plugins_panel_and_posted()
        {
            // The clicks are the plug-in's button, then submit before stamping (expecting the
            // "请先盖章" prompt), then stamp, then submit again.
            var messages = Host.Run("DALVEDEX", Document, null, Plugin, "提交", "盖章", "提交");

            Assert.Equal("提示|请先盖章", messages[0]);
            // The numbers are value lengths from the server's reply: Id "7" gives 1, p "p1" gives
            // 2, caType "mivenor" gives 7, and Version gives 8.
            Assert.StartsWith("提示|已收到: Id(1), p(2), caType(7), Version(8), Other(", messages[1]);
            Assert.Equal(2, messages.Count);
            Assert.Equal("mivenor", Server.Server.LastPost["caType"]);
            // The posted file is the served document followed by the seal line that
            // AxKTSEDocAxEx.DealFileExport appends for one seal.
            Assert.StartsWith("%PDF-1.4 test\n% seal 1 ", Encoding.UTF8.GetString(Convert.FromBase64String(Server.Server.LastPost["FileData"])));
        }

        [Fact]
        public void The_issuers_config_limits_the_plugins_listed()
        {
            // "-" lists the visible buttons. Issuer other allows only xxca, so the plug-in's
            // button must be missing from the second run.
            Assert.Contains("BTN " + Plugin, Host.Run("DALVEDEX", Document, null, "-"));
            Assert.DoesNotContain("BTN " + Plugin, Host.Run("DALVEDEX", Document.Replace("issuer=demo", "issuer=other"), null, "-"));
            Assert.Contains("BTN " + Plugin, Host.Run("DALVEDEX", Document.Replace("issuer=demo", "issuer=fjca"), null, "-"));
        }

        /// <summary>
        /// The third case repeats the login update with LANG set to zh_CN.UTF-8.
        /// </summary>
        [Theory]
        [InlineData("dalvedex", null)]
        [InlineData("sxcalo", null)]
        [InlineData("sxcalo", "LANG=zh_CN.UTF-8")]
        public void A_plugin_older_than_required_is_updated(string scheme, string env)
        {
            // Requiring a later version than the one the first files give makes the update button
            // appear. Clicking it runs the served installer, which writes the link it received to
            // "<its path>.txt".
            Host.Serve("LastVersion.json", "{\"mivenor\":\"20250101\"}");
            Host.ServeInstaller("MIVENOR_20250101.exe");
            string link = scheme == "dalvedex" ? Document : Login;

            var messages = Host.Run("DALVEDEX", link, env, "更新版本");

            Assert.Empty(messages);
            Assert.Equal(link, System.IO.File.ReadAllText(System.IO.Path.Combine(Host.UpDir, "MIVENOR_20250101.exe.txt")));
        }

        [Fact]
        public void A_ca_type_that_is_not_installed_is_named()
        {
            // "&xxca" asks for a CA type that has no installed plug-in, so the message uses
            // xxca_name from LastVersion.json.
            var messages = Host.Run("DALVEDEX", Document + "&xxca", null);

            Assert.Equal(new[] { "提示|未安装指定的签章软件，请到http://ca.vendor.example/?xxca下载 某某CA签章。" }, messages);
        }

        [Fact]
        public void An_offline_login_posts_the_keys_signature_of_the_data()
        {
            // Setting KTSOF_KEY puts a key in the key control, which signs with the certificate it
            // exports.
            var messages = Host.Run("DALVEDEX", Login, "KTSOF_KEY=张三");

            Assert.StartsWith("提示|已收到: Id(1), SignData(", Assert.Single(messages));
            var post = Server.Server.LastPost;
            var cert = new X509Certificate2(Convert.FromBase64String(post["CertData"]));
            // The signature must verify with the posted certificate's public key over the link's
            // Data, "challenge", as RSA with SHA-256 and PKCS#1 padding.
            Assert.True(cert.GetRSAPublicKey().VerifyData(Encoding.UTF8.GetBytes("challenge"), Convert.FromBase64String(post["SignData"]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            Assert.Equal("p2", post["p"]);
            Assert.Equal("{}", post["caExtra"]);
        }

        [Theory]
        [InlineData("KTSOF_KEY=", "错误|请插入key!")]
        [InlineData("KTSOF_KEY=张三;KTSOF_LOGIN=-1", "错误|key已被锁死!")]
        [InlineData("KTSOF_KEY=张三;KTSOF_LOGIN=3", "错误|key登陆失败,你还有3次机会!")]
        public void An_offline_login_without_a_usable_key_says_why(string env, string expected)
        {
            // Several variables are set in one string, separated by ';'.
            Assert.Equal(new[] { expected }, Host.Run("DALVEDEX", Login, env));
        }

        [Fact]
        public void A_plugin_named_in_discas_is_left_off_the_login_list()
        {
            // discas names mivenor, so the login finds no usable plug-in and names the type from
            // the link.
            Host.Serve("LastVersion.json", "{\"mivenor\":\"20240813\",\"discas\":\"mivenor\"}");

            var messages = Host.Run("DALVEDEX", Login, "KTSOF_KEY=张三");

            Assert.Equal(new[] { "提示|未安装指定的签章软件，请到ca下载专区下载 MIVENOR。" }, messages);
        }
    }
}
