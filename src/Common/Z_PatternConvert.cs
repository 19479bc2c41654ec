/*
 * Writes the value of the log message object's property named inside the pattern's braces, so
 * %Property{Method} writes the Method of a Z_LogEntity. A null message, an empty option or a
 * missing property writes nothing.
 */
using log4net.Core;
using log4net.Layout.Pattern;
using System.IO;
using System.Reflection;

namespace IxteRix.Common
{
    /// <summary>
    /// %Property{名称}：写出日志消息对象（Z_LogEntity）中该名称的属性值
    /// </summary>
    public class Z_PatternConvert : PatternLayoutConverter
    {
        protected override void Convert(TextWriter writer, LoggingEvent loggingEvent)
        {
            object entity = loggingEvent.MessageObject;
            if (entity == null || string.IsNullOrEmpty(Option))
            {
                return;
            }
            PropertyInfo property = entity.GetType().GetProperty(Option);
            if (property != null)
            {
                writer.Write(property.GetValue(entity, null));
            }
        }
    }
}
