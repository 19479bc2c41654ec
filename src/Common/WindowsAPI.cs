using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace IxteRix.Common
{
    public class Win32Native
    {
        /// <summary>
        /// Makes childPtr a child window of parentPtr.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SetParent(IntPtr childPtr, IntPtr parentPtr);
    }
    class WindowsAPIKeys
    {

    }
}
