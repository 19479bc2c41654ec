/*
 * Builds outgoing commands as JSON strings and keeps them in a first-in, first-out queue until a
 * caller takes them with GetData. AddNotice and AddOperation build an ad-hoc object from the
 * command type, the integer code, a sender handle and an optional message. AddCommand serializes
 * an existing command object as it is. Every queue access goes through one static lock object, so
 * all instances share it.
 */
using IxteRix.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;

namespace IxteRix.ProcessMessageManagement
{
    /// <summary>
    /// 消息组装
    /// </summary>
    public class MessageAssembler : IMessageAssembler
    {
        /// <summary>
        /// Holds serialized JSON strings, oldest first; GetData removes them in that order.
        /// </summary>
        Queue<string> commandQueue = new Queue<string>();

        public void AddNotice(CommandNotice notice, IntPtr sender, string msg = null)
        {
            lock (_sync)
            {
                dynamic command = new ExpandoObject();
                command.CommandType = (int)MessageCommand.Notice;
                command.Notice = (int)notice;
                // A zero handle means no sender was given, so the current process's main window
                // handle is sent in its place.
                command.Sender = sender == IntPtr.Zero ?
                    Process.GetCurrentProcess().MainWindowHandle : sender;
                command.Msg = msg;
                commandQueue.Enqueue(Newtonsoft.Json.JsonConvert.SerializeObject(command));
            }
        }

        public void AddOperation(CommandOperation operation, IntPtr sender, string msg = null)
        {
            lock (_sync)
            {
                LogHelper.LogInfo("消息窗口！\r\n句柄为：" + Process.GetCurrentProcess().MainWindowHandle.ToString());
                dynamic command = new ExpandoObject();
                command.CommandType = (int)MessageCommand.Operation;
                command.Operation = (int)operation;
                command.Sender = sender == IntPtr.Zero ?
                     Process.GetCurrentProcess().MainWindowHandle : sender;
                command.Msg = msg;
                commandQueue.Enqueue(Newtonsoft.Json.JsonConvert.SerializeObject(command));
            }
        }

        public void AddCommand(MessageCommandBase messageCommandBase)
        {
            lock (_sync)
            {
                commandQueue.Enqueue(Newtonsoft.Json.JsonConvert.SerializeObject(messageCommandBase));
            }
        }

        public void Clear()
        {
            lock (_sync)
            {
                commandQueue.Clear();
            }
        }

        /// <summary>
        /// Returns and removes the oldest string, or returns null when the queue is empty, so
        /// callers can test for null to stop.
        /// </summary>
        public string GetData()
        {
            lock (_sync)
            {
                if (commandQueue.Count > 0)
                {
                    return commandQueue.Dequeue();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 同步
        /// </summary>
        private static readonly object _sync = new object();
    }
}
