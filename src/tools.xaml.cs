/*
 * Hosts a Chromium browser control in a WPF window and points it at a URL read from the config.
 * The constructor defers building the browser: a background task posts the creation back to the UI
 * dispatcher, so the window shows before Chromium starts loading. When the main frame of that URL
 * finishes loading, the page's giveDeskUse script is run.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using IxteRix.CEF;
using CefSharp;
using CefSharp.WinForms;
using IxteRix.Common;
using System.Windows.Threading;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Windows.Forms.Integration;
using Newtonsoft.Json;

namespace IxteRix
{
    /// <summary>
    /// tools.xaml 的交互逻辑
    /// </summary>
    public partial class tools : Window
    {

        UCCEFBrowser cef;
        /// <summary>
        /// Read during field initialization, before the constructor body runs; used both as the
        /// start address and as the match text in FrameLoadEnd.
        /// </summary>
        string initUrl = CommonTypeAndFunctions.config("会计工具箱", "ToolsUrl");
        public tools()
        {
            InitializeComponent();
            SourceInitialized += new EventHandler(Window_SourceInitialized); 
            //在初始化的时候chrome加载网页会很卡，先让主界面显示出来之后再创建chrome控件
            Task.Factory.StartNew(() =>
            {
                // The control must be created on the UI thread, and BeginInvoke queues it behind
                // the window's own startup work.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    cef = new UCCEFBrowser()
                    {
                        Address = initUrl,
                        CallBackObject = new CEFInteractorCallBack(this)
                    };
                    cef.WebBrowser.LoadError += WebBrowser_LoadError;
                    cef.WebBrowser.FrameLoadEnd += WebBrowser_FrameLoadEnd;
                    cefcontent.Content = cef;
                }));
            });

        }
        #region Cef事件
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// 当chrome加载完成后
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WebBrowser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {

            //是否是table页面网页加载完成
            if (e.Frame.IsMain && e.Url.Contains(initUrl))
            {
                // IsMain skips sub-frames, so the script runs once per main-page load; Contains
                // also matches URLs that extend initUrl, such as added query strings.
                cef.WebBrowser.ExecuteScriptAsync("giveDeskUse()");
            }
        }
        /// <summary>
        /// 加载出错时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WebBrowser_LoadError(object sender, LoadErrorEventArgs e)
        {
            if (e.ErrorCode == CefErrorCode.Aborted)
            {
                return;
            }
        }
        #endregion
    }
}
