/*
 * Defines a four-field log record and a log4net layout that adds a custom Property conversion
 * pattern.
 */
namespace IxteRix.Common
{
    public class Z_LogEntity
    {
        /// <summary>
        /// 记录时间
        /// </summary>
        public string Time { get; set; }

        /// <summary>
        /// 文件行地址
        /// </summary>
        public string LineLocation { get; set; }

        /// <summary>
        /// 方法名
        /// </summary>
        public string Method { get; set; }

        /// <summary>
        /// 消息
        /// </summary>
        public string Message { get; set; }
    }

    public class Z_PatternLayout : log4net.Layout.PatternLayout
    {
        public Z_PatternLayout()
        {
            // Maps the pattern name Property to Z_PatternConvert, so a layout pattern can use
            // %Property.
            this.AddConverter("Property", typeof(Z_PatternConvert));
        }
    }
}
