/*
 * Declares user32 calls for reparenting, finding and messaging windows, and the COPYDATASTRUCT
 * layout that SendMessage passes by reference for WM_COPYDATA.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace IxteRix.Common
{
    public class Native
    {
        /// <summary>
        /// Makes parentPtr the new parent window of childPtr.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SetParent(IntPtr childPtr, IntPtr parentPtr);

        /// <summary>
        /// 按类名或窗口标题查找顶层窗口，找不到返回 IntPtr.Zero
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// 发送 WM_COPYDATA 等消息，等待目标窗口处理完才返回
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);
    }

    /// <summary>
    /// WM_COPYDATA 携带的数据：dwData 为消息类型，cbData 为长度，lpData 指向数据
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct COPYDATASTRUCT
    {
        /// <summary>
        /// Pointer-sized, like lpData, so the layout matches the native struct in both 32-bit and
        /// 64-bit processes.
        /// </summary>
        public IntPtr dwData;
        public int cbData;
        public IntPtr lpData;
    }
    class WindowsAPIKeys
    {

    }
}
