/*
 * Turns error keys into user-facing messages and routes them to logging and display. A key is
 * looked up in ExcDic and the stored text is passed through Formatter. Subclasses supply
 * ShowMessageBox and WriteLog, and ShowMessageBoxAndWriteLog calls both.
 */
using System;
using System.Collections.Generic;

namespace IxteRix.Common
{
    public abstract class ExceptionHandler
    {
        /// <summary>
        /// Shared instance. It is never assigned in this class, so it stays null until some caller
        /// sets it.
        /// </summary>
        public static ExceptionHandler Default { get; set; }

        public Dictionary<string, string> ExcDic { get; set; }

        /// <summary>
        /// 自定义格式化异常,
        /// Func参数分别为：key, excDic[key], DateTime.Now, exception,
        /// 返回错误信息
        /// </summary>
        public Func<string /*key*/, string /*error message*/, DateTime, Exception, string> Formatter { get; set; }

        public ExceptionHandler(Dictionary<string, string> excDic) {
            ExcDic = excDic;
            Formatter = (key, value, dt, exception) =>
            {
                return $"{value} 错误代码为：{key}.";
            };
        }

        /// <summary>
        /// An unknown key returns a fixed message and skips Formatter, so a custom Formatter only
        /// ever sees keys that exist in ExcDic.
        /// </summary>
        public string GetExcText(string key, Exception exception) {
            if (ExcDic.ContainsKey(key) == false)
                return $"系统出现异常，未知错误代码：{key}";
            return Formatter(key, ExcDic[key], DateTime.Now, exception);
        }

        public abstract void ShowMessageBox(string key, Exception exception);

        protected abstract void WriteLog(string key, Exception exception);

        /// <summary>
        /// Logs before showing, so the log entry exists even while a blocking message box waits for
        /// the user.
        /// </summary>
        public virtual void ShowMessageBoxAndWriteLog(string key, Exception exception) {
            WriteLog(key, exception);
            ShowMessageBox(key, exception);
        }
    }
}
