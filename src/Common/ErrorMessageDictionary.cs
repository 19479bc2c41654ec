/*
 * Looks up the user message text for an error code string. It holds two codes, both about the
 * external program's executable.
 */
using System.Collections.Generic;

namespace IxteRix.Common
{
    /// <summary>
    /// 错误代码对应的提示文字
    /// </summary>
    public class ErrorMessageDictionary
    {
        public static Dictionary<string, string> ErrorDic = new Dictionary<string, string>
        {
            { "DDC_EXC_RQJK_TSSB_001", "没有找到申报系统程序TSSB.exe。" },
            { "DDC_EXC_RQJK_TSSB_002", "申报系统程序TSSB.exe启动失败。" }
        };
    }
}
