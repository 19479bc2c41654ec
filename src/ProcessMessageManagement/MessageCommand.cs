/*
 * Defines the command shapes passed between processes. A base class carries an ID, type,
 * timestamp, sender handle and text, and each subclass adds its own code field. UnknowCommand
 * keeps the raw text that could not be parsed.
 */
using IxteRix.Common;
using System;
namespace IxteRix.ProcessMessageManagement
{
    /// <summary>
    /// 进程间通信的基类
    /// </summary>
    public abstract class MessageCommandBase
    {
        /// <summary>
        /// 指令描述ID
        /// </summary>
        public Guid MessageID { get; set; }

        /// <summary>
        /// 指令类型
        /// </summary>
        public MessageCommand CommandType { get; set; }

        /// <summary>
        /// 指令时间
        /// </summary>
        public DateTime DateTime { get; set; }

        public IntPtr Sender { get; set; }

        public string Msg { get; set; }

        /// <summary>
        /// 指令构造函数
        /// </summary>
        public MessageCommandBase()
        {
            // Set at construction, so a deserialized command keeps this local time only when its
            // JSON has no DateTime field.
            DateTime = DateTime.Now;
        }
    }

    /// <summary>
    /// 操作指令类
    /// </summary>
    public class OperationCommand : MessageCommandBase
    {
        public CommandOperation Operation { get; set; }
    }

    /// <summary>
    /// 响应指令类
    /// </summary>
    public class RespondCommand : MessageCommandBase
    {
        public RequestCommand Request { get; set; }
    }

    public class RequestCommand : MessageCommandBase
    {

    }

    /// <summary>
    /// 通知指令
    /// </summary>
    public class NoticeCommand : MessageCommandBase
    {
        public CommandNotice Notice { get; set; }
    }

    public class UnknowCommand : MessageCommandBase
    {
        public string Text { get; set; }
        public UnknowCommand(string text)
        {
            // The type is fixed here because this class is built from text that may carry no
            // usable CommandType.
            CommandType = MessageCommand.Unknow;
            Text = text;
        }
    }
}
