/*
 * Checks the log file layout written by LogHelper, the text HSAExceptionHandler gives for error
 * codes, and a GET through HttpHelpers against LoopbackServer. The log test finds its own entries
 * by a fresh GUID, since the day's log file is shared with every other run.
 */
using System;
using System.IO;
using System.Text;
using IxteRix.Common;
using Xunit;

namespace IxteRix.Tests
{
    public class LogAndHttpTests
    {
        [Fact]
        public void LogInfoAndLogError_WriteEntriesInTheLayout()
        {
            string marker = Guid.NewGuid().ToString("N");
            LogHelper.LogInfo("info " + marker);
            LogHelper.LogError(new InvalidOperationException("error " + marker));

            // Joined as LogHelper joins it.
            string file = AppDomain.CurrentDomain.BaseDirectory + "logs\\" + DateTime.Now.ToString("yyyyMMdd") + ".log";
            string text;
            using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.UTF8))
            {
                text = reader.ReadToEnd();
            }
            string today = DateTime.Now.ToString("yyyy-MM-dd ");
            // The expected headers name this file and the source line of each call above, so
            // adding or removing lines before those calls changes the text that must match.
            Assert.Contains(" INFO  LogAndHttpTests.cs:15 LogInfoAndLogError_WriteEntriesInTheLayout" + Environment.NewLine + "info " + marker, text);
            Assert.Contains(" ERROR LogAndHttpTests.cs:16 LogInfoAndLogError_WriteEntriesInTheLayout" + Environment.NewLine
                + "System.InvalidOperationException: error " + marker, text);
            int info = text.IndexOf("info " + marker);
            // Walks back from the message to the newline that ends the entry before it, so the
            // header line of the INFO entry must begin with today's date and a space.
            Assert.StartsWith(today, text.Substring(text.LastIndexOf(Environment.NewLine, info - Environment.NewLine.Length - 1) + Environment.NewLine.Length));
        }

        [Fact]
        public void GetExcText_GivesTheDictionaryTextOrTheUnknownCode()
        {
            HSAExceptionHandler handler = new HSAExceptionHandler();
            // A known code gives its dictionary text followed by the code; an unknown one gives
            // the fixed unknown-code sentence with the code appended.
            Assert.Equal(ErrorMessageDictionary.ErrorDic["DDC_EXC_RQJK_TSSB_001"] + " 错误代码为：DDC_EXC_RQJK_TSSB_001.",
                handler.GetExcText("DDC_EXC_RQJK_TSSB_001", new FileNotFoundException()));
            Assert.Contains("TSSB.exe", handler.GetExcText("DDC_EXC_RQJK_TSSB_002", null));
            Assert.Equal("系统出现异常，未知错误代码：X_404", handler.GetExcText("X_404", null));
        }

        [Fact]
        public void CreateGetHttpResponse_FetchesTheBodyWithTheUserAgent()
        {
            using (LoopbackServer server = new LoopbackServer("{\"msg\":\"你好\"}"))
            {
                // The body is decoded as UTF-8, so the non-ASCII text must come back unchanged;
                // the timeout and the user agent are passed, and the fourth argument is null.
                string body = HttpHelpers.GetResponseString(HttpHelpers.CreateGetHttpResponse(server.Url + "page?a=1", 5000, "IxteRix-Test", null), Encoding.UTF8);

                Assert.Equal("{\"msg\":\"你好\"}", body);
                string request = Assert.Single(server.Requests);
                Assert.StartsWith("GET /page?a=1 ", request);
                Assert.Contains("User-Agent: IxteRix-Test\r\n", request);
            }
        }
    }
}
