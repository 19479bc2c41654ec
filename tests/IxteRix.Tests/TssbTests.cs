/*
 * Tests check that Tssb reads a version from TSSB.exe.config, compares dotted versions as numbers,
 * lets a marker file block an update, and fetches online version fields. Each test builds a fresh
 * Tssb. Folder and server helpers are scoped to using blocks, so they are disposed when each test
 * ends.
 */
using System;
using System.IO;
using System.Linq;
using IxteRix.Common;
using Xunit;

namespace IxteRix.Tests
{
    public class TssbTests
    {
        [Fact]
        public void GetVersion_ReadsSbVersionFromTheConfig()
        {
            using (TestFolder folder = new TestFolder())
            {
                // The config puts an XML comment and an add element without a key before
                // Sb_Version, so the lookup has to skip entries whose key is absent or different.
                folder.Write("TSSB.exe.config", "<configuration><appSettings><!-- 版本 --><add value='y'/><add key='Other' value='x'/><add key='Sb_Version' value='2.1.0.5'/></appSettings></configuration>");
                Tssb tssb = new Tssb();

                Assert.Equal("2.1.0.5", tssb.getVersion(folder.Path));
                Assert.Equal("0.0.0.0", tssb.getVersion(""));
                Assert.Equal("0.0.0.0", tssb.getVersion(Path.Combine(folder.Path, "missing")));
            }
        }

        [Fact]
        public void IsUpdate_ComparesVersionPartsAsNumbers()
        {
            Tssb tssb = new Tssb();
            // Parts compare as numbers, so 10 beats 9, which a string comparison would order the
            // other way. Equal versions are not an update, and an empty version throws
            // ArgumentException.
            Assert.True(tssb.isUpdate("1.2.9", "1.2.10"));
            Assert.False(tssb.isUpdate("1.2.10", "1.2.9"));
            Assert.False(tssb.isUpdate("1.2.10", "1.2.10"));
            Assert.Throws<ArgumentException>(() => tssb.isUpdate("1.2.10", ""));
        }

        [Fact]
        public void IsSbxtUpdate_IsStoppedByTheMarkerFile()
        {
            using (TestFolder folder = new TestFolder())
            {
                Tssb tssb = new Tssb();
                // With no marker, only the version comparison decides.
                Assert.True(tssb.isSbxtUpdate(folder.Path, "1.2.9", "1.2.10"));
                Assert.False(tssb.isSbxtUpdate(folder.Path, "1.2.10", "1.2.9"));

                // Joined as the code joins it, with a backslash.
                File.WriteAllText(folder.Path + @"\v1.2.10.xml", "");
                // Once v1.2.10.xml, named after the new version, exists in the folder, the update
                // is refused.
                Assert.False(tssb.isSbxtUpdate(folder.Path, "1.2.9", "1.2.10"));
            }
        }

        [Fact]
        public void GetOnlineInfo_AsksForTheAreaAndPicksTheFieldOfEachType()
        {
            // The answer carries one field for each type from 1 to 7, while type 0 matches no
            // field and yields an empty string.
            string answer = "{\"xttsYcsbInfo\":{\"hszs_version\":\"v1\",\"sbxt_sc_hszs_version\":\"v2\",\"sbxt_wm_hszs_version\":\"v3\","
                + "\"lxsbxtzsb_sc_version\":\"v4\",\"lxsbxtzsb_wm_version\":\"v5\",\"lxsbxtzsb_sc_showversion\":\"v6\",\"lxsbxtzsb_wm_showversion\":\"v7\"}}";
            using (LoopbackServer server = new LoopbackServer(answer))
            {
                Tssb tssb = new Tssb();
                string[] got = null;
                // All eight calls run while the server acts as proxy, so each call makes one
                // request.
                server.AsProxy(() => got = Enumerable.Range(0, 8).Select(type => tssb.GetOnlineInfo("37", type)).ToArray());

                Assert.Equal(new[] { "", "v1", "v2", "v3", "v4", "v5", "v6", "v7" }, got);
                string request = Uri.UnescapeDataString(server.Requests[0]);
                // Area code 37 is sent as 1370000 in the dqdm query appended to VersionCheckUrl.
                Assert.StartsWith("GET " + FrameworkInfomation.VersionCheckUrl + "{\"dqdm\":\"1370000\"}", request);
                Assert.Null(tssb.GetOnlineInfo("", 2));
                // The count stays at eight, so the empty area in the previous call returned null
                // without sending a request.
                Assert.Equal(8, server.Requests.Length);
            }
        }

        [Fact]
        public void GetOnlineInfo_GivesEmptyWhenTheServerAnswersNoInfo()
        {
            using (LoopbackServer server = new LoopbackServer("{\"code\":\"0\"}"))
            {
                string got = null;
                server.AsProxy(() => got = new Tssb().GetOnlineInfo("37", 2));
                // An answer with no xttsYcsbInfo object gives an empty string, not null.
                Assert.Equal("", got);
            }
        }
    }
}
