// Stand-in for the vendor helper DLL (JsHelper.dll) that CommonTypeAndFunctions.BGDDecrypt and
// DownLoadBGD load by path from the program's folder. It decrypts and downloads nothing: its
// results are made from its input.
using System.IO;
using System.Text;

namespace JsHelper
{
    public static class JsHelper
    {
        public static string BGDDecrypt(string file, string proCode, string finalNum)
        {
            return "{\"code\":\"1\",\"path\":" + Quote(file) + ",\"proCode\":" + Quote(proCode)
                + ",\"finalNum\":" + Quote(finalNum) + ",\"data\":" + Quote(File.ReadAllText(file)) + "}";
        }

        public static void DownLoadBGD(string path, string param, StringBuilder log)
        {
            log.AppendLine("DownLoadBGD " + path + " " + param);
        }

        private static string Quote(string text)
        {
            return "\"" + (text ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n") + "\"";
        }
    }
}
