/*
 * Writes info and error records through log4net to a daily file in the logs folder. Each call
 * packs the message, the time, the caller's file name and line, and its member name into a
 * Z_LogEntity. Each %Property{...} in the layout pattern picks one of those properties by name.
 */
using log4net;
using log4net.Appender;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace IxteRix.Common
{
    /// <summary>
    /// 日志：log4net，按天写入程序目录下 logs\ 中的文件，格式由 Z_PatternLayout 给出
    /// </summary>
    public class LogHelper
    {
        private static readonly ILog log = CreateLog();

        /// <summary>
        /// 只在第一次写日志时配置一次
        /// </summary>
        private static ILog CreateLog()
        {
            Z_PatternLayout layout = new Z_PatternLayout();
            layout.ConversionPattern = "%Property{Time} %-5level %Property{LineLocation} %Property{Method}%newline%Property{Message}%newline";
            layout.ActivateOptions();

            RollingFileAppender appender = new RollingFileAppender();
            // File holds only the folder. With StaticLogFileName false and this date pattern, each
            // day's file is named by its yyyyMMdd date plus .log, and a new day rolls over to a
            // new file.
            appender.File = AppDomain.CurrentDomain.BaseDirectory + "logs\\";
            appender.AppendToFile = true;
            appender.RollingStyle = RollingFileAppender.RollingMode.Date;
            appender.DatePattern = "yyyyMMdd'.log'";
            appender.StaticLogFileName = false;
            appender.Encoding = Encoding.UTF8;
            appender.Layout = layout;
            appender.ActivateOptions();

            log4net.Config.BasicConfigurator.Configure(LogManager.GetRepository(typeof(LogHelper).Assembly), appender);
            return LogManager.GetLogger(typeof(LogHelper));
        }

        private static Z_LogEntity CreateEntity(string message, string file, int line, string method)
        {
            return new Z_LogEntity
            {
                Time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                LineLocation = Path.GetFileName(file) + ":" + line,
                Method = method,
                Message = message
            };
        }

        /// <summary>
        /// The compiler fills the caller-info defaults at each call site, so callers pass only the
        /// message. A call made from a helper such as WriteExceptionLog records the helper, not
        /// that helper's caller.
        /// </summary>
        public static void LogInfo(string message, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0, [CallerMemberName] string method = "")
        {
            log.Info(CreateEntity(message, file, line, method));
        }

        public static void LogError(Exception ex, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0, [CallerMemberName] string method = "")
        {
            log.Error(CreateEntity(ex.ToString(), file, line, method));
        }
    }
}
