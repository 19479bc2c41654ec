/*
 * Contracts for window-message communication between processes. An analyser turns received text
 * into a MessageCommandBase, and an assembler collects notice, operation and command entries into
 * one payload. The manager hooks window messages, sends text, objects or bytes by window handle or
 * by name, and raises OnReceive.
 */
using System;

namespace IxteRix.ProcessMessageManagement
{
    /// <summary>
    /// 消息解析
    /// </summary>
    public interface IMessageAnalysiser
    {
        MessageCommandBase AnalysisMessage(string text);
    }

    /// <summary>
    /// 消息组装
    /// </summary>
    public interface IMessageAssembler
    {
        void AddNotice(CommandNotice notice, IntPtr sender, string msg = null);

        void AddOperation(CommandOperation operation, IntPtr sender, string msg = null);

        void AddCommand(MessageCommandBase messageCommandBase);

        void Clear();

        string GetData();
    }

    /// <summary>
    /// 进程间通信
    /// </summary>
    public interface IProcessMessageManager
    {
        /// <summary>
        /// This matches the WPF HwndSourceHook delegate, which is why MainWindow can pass it
        /// straight to HwndSource.AddHook.
        /// </summary>
        IntPtr HandleMessages(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled);

        int Channel { get; set; }

        IMessageAnalysiser MessageAnalysiser { get; set; }

        IMessageAssembler MessageAssembler { get; set; }

        void SendMessage(IntPtr windowHandle, String text);

        void SendMessage(string name, String text);

        void SendMessage(IntPtr windowHandle, Object obj);

        void SendMessage(string name, Object obj);

        void SendMessage(IntPtr windowHandle, Byte[] buffer);

        void SendMessage(string name, Byte[] buffer);

        void SendMessageByAssembler(string name);

        void SendMessageByAssembler(IntPtr window);

        void SendMessageByAssemblerWithText(string name);

        void SendMessageByAssemblerWithText(IntPtr window);

        event EventHandler<ReceiveEventArgs> OnReceive;
    }
}
