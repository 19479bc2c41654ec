/*
 * Turns an incoming JSON message into a typed command. It reads the CommandType field and
 * deserializes the whole text into the matching command class. It falls back to an UnknowCommand
 * that keeps the raw text when the type is Unknow, unmatched, or when any step throws.
 */
using IxteRix.Common;
using Newtonsoft.Json.Linq;
using System;

namespace IxteRix.ProcessMessageManagement
{
    /// <summary>
    /// 消息解析
    /// </summary>
    public class MessageAnalysiser : IMessageAnalysiser
    {
        /// <param name="text">解析的消息</param>
        public MessageCommandBase AnalysisMessage(string text)
        {
            try
            {
                var jobject = JObject.Parse(text);
                // A missing CommandType field gives null here, so the ToString call throws and the
                // catch returns an UnknowCommand. A numeric string outside the enum parses but
                // falls to the default case.
                var commandType = (MessageCommand)Enum.Parse(typeof(MessageCommand), jobject["CommandType"].ToString());

                switch (commandType)
                {
                    case MessageCommand.Notice:
                        return Newtonsoft.Json.JsonConvert.DeserializeObject<NoticeCommand>(text);
                    case MessageCommand.Operation:
                        return Newtonsoft.Json.JsonConvert.DeserializeObject<OperationCommand>(text);
                    case MessageCommand.Respond:
                        return Newtonsoft.Json.JsonConvert.DeserializeObject<RespondCommand>(text);
                    case MessageCommand.Unknow:
                    default:
                        return new UnknowCommand(text);
                }
            }
            catch (Exception ex)
            {
                return new UnknowCommand(text);
            }
        }
    }
}
