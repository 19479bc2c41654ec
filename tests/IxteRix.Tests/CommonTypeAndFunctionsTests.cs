/*
 * Exercises CommonTypeAndFunctions and the static FrameworkInfomation fields it fills: reading the
 * shipped hszs_config.xml, copying login values out of a dictionary, reading a text file, zipping
 * an old data folder, calling into JsHelper.dll by path, and posting a log through LoopbackServer
 * used as a proxy. The constructor runs before every test so the config file sits where the
 * program reads it. Because FrameworkInfomation is static, these tests rely on running one at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using IxteRix.Common;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IxteRix.Tests
{
    public class CommonTypeAndFunctionsTests
    {
        public CommonTypeAndFunctionsTests()
        {
            // The program reads BaseDirectory + name; under the test host BaseDirectory has no
            // trailing separator, so the shipped file is put where that path points.
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "hszs_config.xml");
            string read = AppDomain.CurrentDomain.BaseDirectory + "hszs_config.xml";
            // When BaseDirectory already ends in a separator both strings are equal and the
            // shipped file is read in place.
            if (shipped != read)
            {
                File.Copy(shipped, read, true);
            }
        }

        [Fact]
        public void Config_ReadsKeysAndSectionKeysOfTheShippedFile()
        {
            Assert.Equal("1.0.0.0", CommonTypeAndFunctions.config("hszs_version"));
            Assert.StartsWith("https://", CommonTypeAndFunctions.config("MessageUrl"));
            // The two-argument form reads a key inside a named section; a missing key or a missing
            // section gives an empty string, not null.
            Assert.StartsWith("https://", CommonTypeAndFunctions.config("会计工具箱", "ToolsUrl"));
            Assert.Equal("", CommonTypeAndFunctions.config("no_such_key"));
            Assert.Equal("", CommonTypeAndFunctions.config("no_such_section", "ToolsUrl"));
        }

        [Fact]
        public void CheckuserToken_KeepsTheUserAndAreaThatArePresent()
        {
            // Both fields start as "old" so the test can tell which of them a call overwrote.
            FrameworkInfomation.yhuuid = "old";
            FrameworkInfomation.areaCode = "old";
            // With no yhuuid entry the user id keeps its old value while areaCode is still
            // replaced; the second call holds both and replaces both.
            CommonTypeAndFunctions.checkuserToken(new Dictionary<string, string> { { "accessToken", "t" }, { "areaCode", "37" } });
            Assert.Equal("old", FrameworkInfomation.yhuuid);
            Assert.Equal("37", FrameworkInfomation.areaCode);

            CommonTypeAndFunctions.checkuserToken(new Dictionary<string, string> { { "yhuuid", "u-1" }, { "areaCode", "44" } });
            Assert.Equal("u-1", FrameworkInfomation.yhuuid);
            Assert.Equal("44", FrameworkInfomation.areaCode);
        }

        [Fact]
        public void Readfile_GivesTheTextOrEmpty()
        {
            using (TestFolder folder = new TestFolder())
            {
                string file = Path.Combine(folder.Path, "authToken.txt");
                File.WriteAllText(file, "tok-1", Encoding.Default);
                Assert.Equal("tok-1", CommonTypeAndFunctions.readfile(file));
                Assert.Equal("", CommonTypeAndFunctions.readfile(Path.Combine(folder.Path, "missing.txt")));
            }
        }

        [Fact]
        public void GetOldTssbData_PacksTheFolderIntoAPasswordZipBesideIt()
        {
            using (TestFolder folder = new TestFolder())
            {
                folder.Write(Path.Combine("old", "JSdotnet.db"), "data");
                string path = Path.Combine(folder.Path, "old");

                // The folder is packed into a zip at the same path plus .zip and protected by
                // FolderZip.RsaPassword; the JSON answer carries code "1" and that path, or code
                // "0" when the folder does not exist.
                JObject result = JObject.Parse(CommonTypeAndFunctions.GetOldTssbData(ref path));

                Assert.Equal("1", (string)result["code"]);
                Assert.Equal(path + ".zip", (string)result["path"]);
                using (ZipFile zip = new ZipFile((string)result["path"]))
                {
                    zip.Password = FolderZip.RsaPassword;
                    Assert.Equal("data", new StreamReader(zip.GetInputStream(0)).ReadToEnd());
                }

                string missing = Path.Combine(folder.Path, "none");
                Assert.Equal("0", (string)JObject.Parse(CommonTypeAndFunctions.GetOldTssbData(ref missing))["code"]);
            }
        }

        [Fact]
        public void BGDDecryptAndDownLoadBGD_ReachTheHelperDllWithTheirArguments()
        {
            using (TestFolder folder = new TestFolder())
            {
                string file = folder.Write("bgd.txt", "content");
                string dll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JsHelper.dll");

                // The DLL path is passed explicitly; the JsHelper.dll in the test folder echoes
                // its file, proCode and finalNum arguments and the file's text as JSON, so each
                // field can be compared.
                JObject result = JObject.Parse(CommonTypeAndFunctions.BGDDecrypt(ref dll, file, "P01", "9"));
                Assert.Equal(file, (string)result["path"]);
                Assert.Equal("P01", (string)result["proCode"]);
                Assert.Equal("9", (string)result["finalNum"]);
                Assert.Equal("content", (string)result["data"]);

                string path = folder.Path;
                string param = "{\"FILEPATH\":1}";
                StringBuilder log = new StringBuilder();
                // DownLoadBGD writes into the caller's StringBuilder; the helper appends the path
                // and the parameter joined by a space.
                CommonTypeAndFunctions.DownLoadBGD(ref path, ref dll, ref param, ref log);
                Assert.Contains(path + " " + param, log.ToString());

                string missing = Path.Combine(folder.Path, "JsHelper.dll");
                // A DLL path that does not exist surfaces as FileNotFoundException from
                // BGDDecrypt, not as an error JSON.
                Assert.Throws<FileNotFoundException>(() => CommonTypeAndFunctions.BGDDecrypt(ref missing, file, "P01", "9"));
            }
        }

        [Fact]
        public void PushLogs_PostsTheJsonWithTheTokenHeaders()
        {
            using (LoopbackServer server = new LoopbackServer("{}"))
            {
                string json = "{\"sjMc\":\"登录\"}";
                // AsProxy points WebRequest.DefaultWebProxy at the loopback server for this call,
                // so the request reaches it instead of the PushLogUrl host.
                server.AsProxy(() => CommonTypeAndFunctions.PushLogs(json, new Dictionary<string, string> { { "accessToken", "a-1" }, { "accessTokenOld", "a-0" } }));

                string request = Assert.Single(server.Requests);
                // The request line holds only the path and query, as after a CONNECT tunnel; the
                // dictionary entries become headers with the same names, and the JSON is the whole
                // body.
                Assert.StartsWith("POST " + new Uri(FrameworkInfomation.PushLogUrl).PathAndQuery + " ", request);
                Assert.Contains("Host: " + new Uri(FrameworkInfomation.PushLogUrl).Host + "\r\n", request);
                Assert.Contains("accessToken: a-1\r\n", request);
                Assert.Contains("accessTokenOld: a-0\r\n", request);
                Assert.EndsWith("\r\n\r\n" + json, request);
            }
        }
    }
}
