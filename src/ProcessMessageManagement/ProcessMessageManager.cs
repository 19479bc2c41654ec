using IxteRix.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace IxteRix.ProcessMessageManagement
{
    /// <summary>
    /// 进程间通信
    /// </summary>
    public class ProcessMessageManager : IProcessMessageManager
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ProcessMessageManager()
        {
            // Send queues are kept per target window handle; one receive queue serves all windows.
            this.ReceiveCollection = new Queue<MessageUnit>();
            this.SendCollection = new Dictionary<IntPtr, Queue<MessageUnit>>();
            // Message number passed to the native SendMessage. HandleMessages reads only message
            // 74, so the two must agree for this manager to receive its own traffic.
            this.Channel = 74;
            this.MessageAnalysiser = new MessageAnalysiser();
            this.MessageAssembler = new MessageAssembler();
        }

        /// <summary>
        /// 默认的进程间通信管理类
        /// </summary>
        public static IProcessMessageManager Default = new ProcessMessageManager();

        /// <summary>
        /// 窗体消息处理
        /// </summary>
        public IntPtr HandleMessages(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // lParam is read as a COPYDATASTRUCT only for this message number. dwData carries the
            // MessageType and cbData the declared length.
            if (msg == 74)
            {
                lock (receiveSync)
                {
                    try
                    {
                        // The text is copied into managed memory inside the handler because the
                        // sender frees the block once its call returns. PtrToStringAnsi reads up
                        // to the terminating null that StringToHGlobalAnsi writes.
                        var cds = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
                        this.ReceiveCollection.Enqueue(
                            new MessageUnit(Marshal.PtrToStringAnsi(cds.lpData), (MessageType)((int)cds.dwData), cds.cbData)
                                {
                                    WParam = wParam,
                                    Target = hwnd,
                                });
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogError(ex);
                    }
                }
                // Called after the receive lock is released. OnReceive is raised on a worker
                // thread, so handlers cannot assume the UI thread.
                this.DealReceiveMessage();
            }
            // handled stays false so other hooks and the window procedure still see the message.
            handled = false;
            return IntPtr.Zero;
        }

        /// <summary>
        /// 消息接收队列
        /// </summary>
        private Queue<MessageUnit> ReceiveCollection { get; set; }

        /// <summary>
        /// Keyed by target handle. A title that FindWindow cannot match gives IntPtr.Zero, so all
        /// such messages share the zero key.
        /// </summary>
        private Dictionary<IntPtr, Queue<MessageUnit>> SendCollection { get; set; }

        /// <summary>
        /// 获取发送消息队列
        /// </summary>
        private Queue<MessageUnit> GetSendQueue(String  name)
        {
            return GetSendQueue(Native.FindWindow(null, name));
        }

        /// <summary>
        /// 获取队列
        /// </summary>
        private Queue<MessageUnit> GetSendQueue(IntPtr intPtr)
        {
            // Creates an empty queue for a handle on first use.
            if (SendCollection.ContainsKey(intPtr))
            {
                return SendCollection[intPtr];
            }
            else
            {
                SendCollection.Add(intPtr, new Queue<MessageUnit>());
                return SendCollection[intPtr];
            }
        }
        /// <summary>
        /// 当前的管道
        /// </summary>
        public int Channel { get; set; }

        public IMessageAnalysiser MessageAnalysiser { get; set; }

        public IMessageAssembler MessageAssembler { get; set; }

        /// <summary>
        /// 发送同步
        /// </summary>
        private readonly object sendSync = new object();

        /// <summary>
        /// 接收同步
        /// </summary>
        private readonly object receiveSync = new object();

        /// <summary>
        /// 发送消息
        /// </summary>
        public void SendMessage(IntPtr windowHandle, String text)
        {
            SendMessage(windowHandle, new MessageUnit(text));
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        public void SendMessage(string name, String text)
        {
            this.SendMessage(name, new MessageUnit(text));
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        public void SendMessage(IntPtr windowHandle, Object obj)
        {
            SendMessage(windowHandle, new MessageUnit(obj, MessageType.Json));
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        public void SendMessage(string name, Object obj)
        {
            this.SendMessage(name, new MessageUnit(obj, MessageType.Json));
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        public void SendMessage(IntPtr windowHandle, Byte[] buffer)
        {
            SendMessage(windowHandle, new MessageUnit(buffer));
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        public void SendMessage(string name, Byte[] buffer)
        {
            this.SendMessage(name, new MessageUnit(buffer));
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        private void SendMessage(string name, MessageUnit unit)
        {
            // FindWindow with a null class matches the window title against any class and returns
            // one top-level window, or zero.
            var hWnd = Native.FindWindow(null, name);
            SendMessage(hWnd, unit);
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        private void SendMessage(IntPtr window, MessageUnit unit)
        {
            lock (sendSync)
            {
                this.GetSendQueue(window).Enqueue(unit);
            }
            // From the caller's view this is synchronous: DealSendMessage waits for its worker
            // task.
            this.DealSendMessage(window);
        }

        public void SendMessageByAssembler(string name)
        {
            var hWnd = Native.FindWindow(null, name);
            SendMessageByAssembler(hWnd);
        }

        /// <summary>
        /// Takes at most one command from the assembler per call and sends nothing when its queue
        /// is empty.
        /// </summary>
        public void SendMessageByAssembler(IntPtr window)
        {
            var temp = this.MessageAssembler.GetData();
            if (temp != null)
            {
                SendMessage(window, new MessageUnit(temp, MessageType.Json));
            }
        }

        public void SendMessageByAssemblerWithText(string name)
        {
            var hWnd = Native.FindWindow(null, name);
            SendMessageByAssemblerWithText(hWnd);
        }

        public void SendMessageByAssemblerWithText(IntPtr window)
        {
            var temp = this.MessageAssembler.GetData();
            if (temp != null)
            {
                SendMessage(window, new MessageUnit(temp, MessageType.Text));
            }
        }


        private void DealSendMessage(IntPtr window)
        {
            Queue<MessageUnit> queue;
            // Read under sendSync: a call from another thread waits here until the running send
            // ends, and the nested call inside the task, which already holds the lock, sees
            // isSending and returns at once.
            lock (sendSync)
            {
                if (this.isSending)
                {
                    return;
                }
                queue = GetSendQueue(window);
                if (queue.Count == 0)
                {
                    return;
                }
            }
            // task1.Wait below blocks the caller until the worker finishes, so each call sends at
            // most one unit.
            Task task1 = Task.Factory.StartNew(() =>
            {
                lock (sendSync)
                {
                    this.isSending = true;
                    if (queue.Count == 0)
                    {
                        this.isSending = false;
                        return;
                    }
                    MessageUnit unit = queue.Dequeue();
                    // dwData carries the MessageType so the receiver can rebuild the unit. cbData
                    // is unit.Count, e.g. 4 for the text "abc" with its terminating null.
                    COPYDATASTRUCT cds = new COPYDATASTRUCT
                    {
                        dwData = (IntPtr)((int)unit.MessageType),
                        cbData = (int)unit.Count,
                        lpData = Marshal.StringToHGlobalAnsi(unit.GetMsg()),
                    };
                    // The pointer is kept aside so the unmanaged block is freed in finally even
                    // when the native call throws.
                    IntPtr data = cds.lpData;
                    try
                    {
                        Native.SendMessage(window, this.Channel, window, ref cds);

                    }
                    catch (Exception ex)
                    { }
                    finally
                    {
                        Marshal.FreeHGlobal(data);
                    }
                    this.DealSendMessage(window);
                    this.isSending = false;
                }
            }
            );
            task1.Wait();
        }
        private bool isSending = false;

        public event EventHandler<ReceiveEventArgs> OnReceive;

        /// <summary>
        /// 处理消息
        /// </summary>
        private void DealReceiveMessage()
        {
            // Only one dispatch task runs at a time; the flag is checked and set under receiveSync.
            lock (receiveSync)
            {
                if (isDealReceive)
                {
                    return;
                }
                if (this.ReceiveCollection.Count == 0)
                {
                    return;
                }
                this.isDealReceive = true;
            }
            // Each task raises OnReceive for one unit. The continuation then calls back in for the
            // next unit until a call finds the queue empty, also after a handler has thrown.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    MessageUnit unit;
                    lock (receiveSync)
                    {
                        if (this.ReceiveCollection.Count == 0)
                        {
                            return;
                        }
                        unit = this.ReceiveCollection.Dequeue();
                    }
                    // Handlers run outside receiveSync, so HandleMessages can enqueue while a
                    // handler waits for the UI thread.
                    this.OnReceive?.Invoke(this, new ReceiveEventArgs(unit));
                }
                finally
                {
                    this.isDealReceive = false;
                }
            }).ContinueWith((task) =>
            {
                this.DealReceiveMessage();
            });
        }
        private bool isDealReceive = false;
    }

    /// <summary>
    /// Target is the window that got the message. WParam is whatever the sender passed, which
    /// DealSendMessage sets to the target handle.
    /// </summary>
    public class ReceiveEventArgs : EventArgs
    {
        public ReceiveEventArgs(MessageUnit msg)
        {
            this.MessageUnit = msg;
        }
        public MessageUnit MessageUnit { get; set; }
    }
}
