/*
 * The main application window. It shows the main page in a UCCEFBrowser created after the window
 * appears. It also hooks its window procedure into ProcessMessageManager.Default so that messages
 * from other processes reach the message manager. isRead lets callers toggle the unread marker.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using IxteRix.CEF;
using IxteRix.Common;
using IxteRix.ProcessMessageManagement;

namespace IxteRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Title = FrameworkInfomation.SystemTitle;
            SourceInitialized += new EventHandler(MainWindow_SourceInitialized);
            //先让主界面显示出来之后再创建chrome控件
            Dispatcher.BeginInvoke(new Action(() =>
            {
                cefcontent.Content = new UCCEFBrowser()
                {
                    Address = FrameworkInfomation.MainURL,
                    CallBackObject = new CEFInteractorCallBack(this)
                };
            }));
        }

        /// <summary>
        /// 接收其他进程发给主窗口的消息
        /// </summary>
        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            // SourceInitialized is the first point at which the window handle exists. In the
            // constructor there is no handle yet to hook.
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(ProcessMessageManager.Default.HandleMessages);
        }

        /// <summary>
        /// 显示或隐藏未读消息标记
        /// </summary>
        public void isRead(Visibility visibility)
        {
            unread.Visibility = visibility;
        }
    }
}
