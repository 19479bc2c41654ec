/*
 * These are browser windows that host a UCCEFBrowser at a given address. A CEFInteractorCallBack
 * bound to the window lets the page call back into the program. CEFWindow opens maximized. The two
 * subclasses reset this to a centred 900×680 normal window after the base constructor has already
 * set the content.
 */
using System.Windows;
using IxteRix.CEF;
using IxteRix.Common;

namespace IxteRix
{
    /// <summary>
    /// 显示一个页面的浏览器窗口，页面通过自己的 CEFInteractorCallBack 调用程序
    /// </summary>
    public class CEFWindow : Window
    {
        public UCCEFBrowser cef;

        public CEFWindow(string url)
        {
            Title = FrameworkInfomation.SystemTitle;
            WindowState = WindowState.Maximized;
            cef = new UCCEFBrowser()
            {
                Address = url,
                CallBackObject = new CEFInteractorCallBack(this)
            };
            Content = cef;
        }
    }

    /// <summary>
    /// 在线客服窗口
    /// </summary>
    public class CustomerServiceWindow : CEFWindow
    {
        public CustomerServiceWindow(string url) : base(url)
        {
            WindowState = WindowState.Normal;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Width = 900;
            Height = 680;
        }
    }

    /// <summary>
    /// 消息窗口
    /// </summary>
    public class MessageWindow : CEFWindow
    {
        /// <summary>
        /// The address comes from the MessageUrl config entry, read each time a window is built. A
        /// missing entry yields an empty address.
        /// </summary>
        public MessageWindow() : base(CommonTypeAndFunctions.config("MessageUrl"))
        {
            WindowState = WindowState.Normal;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Width = 900;
            Height = 680;
        }
    }
}
