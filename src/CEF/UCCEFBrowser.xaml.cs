/*
 * Hosts a CefSharp WinForms browser inside a WPF user control and exposes its address and loading
 * state as dependency properties for binding. The static constructor configures CEF and
 * initializes it once, before the first instance is built. Setting Address loads that URL through
 * the property callback. LoadPOSTRequest waits until the browser is initialized and then, on the
 * UI thread, updates Address with isPostLoading raised so that no GET is sent, and loads a POST
 * instead.
 */
using CefSharp;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using CefSharp.WinForms;

namespace IxteRix.CEF
{
    /// <summary>
    /// UCCEFBrowser.xaml 的交互逻辑
    /// </summary>
    public partial class UCCEFBrowser : UserControl, INotifyPropertyChanged
    {
        protected void OnPropertyChanged(string propertyName)
        {
            // Raises the event only if a handler is attached.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public static readonly DependencyProperty AddressProperty = DependencyProperty.Register("Address", typeof(string),
            typeof(UCCEFBrowser), new PropertyMetadata(string.Empty, (d, e) => {
                var browser = (UCCEFBrowser)d;
                // CreatePostRequest sets Address itself and then loads the POST, so no GET goes out.
                if (!browser.isPostLoading)
                {
                    // Bound updates arrive here as well, so any change to Address from XAML or
                    // code navigates the browser.
                    browser.chromiumWebBrowser.Load((string)e.NewValue);
                }
            }));

        public string Address {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        public IWebBrowser WebBrowser {
            get {
                return chromiumWebBrowser;
            }
        }
        private object callBackObject;

        public object CallBackObject {
            get { return callBackObject; }
            set {
                callBackObject = value;
                // Exposes the object to page scripts under the name JsObj each time the property
                // is set.
                chromiumWebBrowser.RegisterJsObject("JsObj", CallBackObject, false);
            }
        }

        /// <summary>
        /// Starts as true and binds two-way by default. This class only ever sets it to false,
        /// which it does in Browser_FrameLoadEnd.
        /// </summary>
        public static readonly DependencyProperty IsBrowserLoadingProperty = DependencyProperty.Register("IsBrowserLoading",
            typeof(bool), typeof(UCCEFBrowser), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool IsBrowserLoading {
            get { return (bool)GetValue(IsBrowserLoadingProperty); }
            set { SetValue(IsBrowserLoadingProperty, value); }
        }

        ChromiumWebBrowser chromiumWebBrowser;
        private bool isPostLoading;
     
        private void Browser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            if (e.Frame.IsMain)
            {
                // FrameLoadEnd is raised off the UI thread, so the dependency property is written
                // through the Dispatcher. Subframe loads do not clear the flag.
                Dispatcher.Invoke(new Action(() =>
                {
                    this.IsBrowserLoading = false;
                }));
            }
            if (Common.WindowUtil.IsDpiChanged() == true)
            {
                System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
                // The result is the logarithm of 1.25 in base DpiX/96. At DpiX 120 it is exactly
                // 1, which gives the fixed 1.22. At DpiX 144 it is about 0.55, which gives about
                // -1.309. At DpiX 192 it is about 0.32, which gives about -2.824.
                var zoomLev = Math.Log(1.25, (graphics.DpiX / 96));
                graphics.Dispose();
                if (zoomLev >= 1)
                {
                    chromiumWebBrowser.SetZoomLevel(1.22);
                }
                else
                {
                    if (zoomLev < 1 && zoomLev > 0.5)
                    {
                        chromiumWebBrowser.SetZoomLevel((zoomLev / 96) - 1.3144);
                    }
                    else
                    {
                        chromiumWebBrowser.SetZoomLevel((zoomLev / 96) - 2.82741);
                    }
                }
            }
        }

        /// <summary>
        /// Chains to the main constructor with an empty start address.
        /// </summary>
        public UCCEFBrowser() : this(string.Empty) {
        }

        private void Browser_LoadError(object sender, LoadErrorEventArgs e)
        {
            var errorCode = e.ErrorCode;
            if (errorCode == CefErrorCode.Aborted)
            {
                return;
            }
        }

        private void Browser_closeing(object sender, LoadErrorEventArgs e)
        {
            var errorCode = e.ErrorCode;
            if (errorCode == CefErrorCode.Aborted)
            {
                return;
            }
        }

        public UCCEFBrowser(string address)
        {
            // The start address goes straight to the engine rather than to Address, so Address
            // stays empty until it is set.
            chromiumWebBrowser = new ChromiumWebBrowser(address);
            chromiumWebBrowser.Dock = System.Windows.Forms.DockStyle.Fill;//设置CefSHarp的窗口
            InitializeComponent();//初始化控件
            // ChromiumHost comes from the XAML, so this line must run after InitializeComponent.
            ChromiumHost.Child = chromiumWebBrowser;//将CefSharp添加到WindowsFormsHost控件中
            // Makes bindings in the XAML resolve against this control's own properties.
            this.DataContext = this;//绑定默认的DataContext，默认绑定到自己
            chromiumWebBrowser.DownloadHandler = new Handlers.DownloadHandler();
            chromiumWebBrowser.MenuHandler = new Handlers.MenuHandler();
            chromiumWebBrowser.LifeSpanHandler = new Handlers.LifeSpanHandler();
            chromiumWebBrowser.FrameLoadEnd += Browser_FrameLoadEnd;
            chromiumWebBrowser.LoadError += Browser_LoadError;
        }
        /// <summary>
        /// Runs once per AppDomain, before the first instance is constructed. CEF can be
        /// initialized only once per process.
        /// </summary>
        static UCCEFBrowser()
        {
            var setting = new CefSettings()
            {
                Locale = "zh-CN",
                AcceptLanguageList = "zh-CN",
                LogSeverity = LogSeverity.Disable
            };
            setting.CefCommandLineArgs.Add("disable-gpu", "1");
            setting.CefCommandLineArgs.Add("disable-direct-write", "1");
            // If GetTempPath throws, tempPath stays empty, and the cache and cookie folders become
            // relative to the current directory.
            var tempPath = string.Empty;
            try
            {
                tempPath = Path.GetTempPath();
            }
            catch
            {
            }
            // For example, a temp path of C:\Temp\ yields C:\Temp\IxteRix\Caches.
            setting.CachePath = string.IsNullOrEmpty(tempPath) ? @"IxteRix\Caches" : Path.Combine(tempPath, @"IxteRix", "Caches");
            setting.PersistSessionCookies = true;
            //清除所有文件缓存
            if (Directory.Exists(string.IsNullOrEmpty(tempPath) ? @"IxteRix\Caches" : Path.Combine(tempPath, @"IxteRix", "Caches")))
            {
                // Deletes only files directly inside Caches and leaves subfolders alone. This runs
                // before Cef.Initialize, so this engine does not yet have these files open; a file
                // that another running instance holds open is left in place.
                DirectoryInfo cacheDir = new DirectoryInfo(string.IsNullOrEmpty(tempPath) ? @"IxteRix\Caches" : Path.Combine(tempPath, @"IxteRix", "Caches"));
                var files = cacheDir.GetFiles();
                foreach (FileSystemInfo fsi in files)
                {
                    try
                    {
                        File.Delete(fsi.FullName);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
            // The cookie path is applied only after the CEF context exists. Cookies live in a
            // sibling Cookies folder, so the cache cleanup above leaves them untouched.
            Cef.OnContextInitialized = () => Cef.GetGlobalCookieManager().SetStoragePath(string.IsNullOrEmpty(tempPath) ? @"IxteRix\Cookies" : Path.Combine(tempPath, @"IxteRix", "Cookies"), true);
            // This must be called before Cef.Initialize.
            Cef.EnableHighDPISupport();
            Cef.Initialize(setting);
        }
        /// <summary>
        /// Post请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="postData"></param>
        public void LoadPOSTRequest(string url, string postData)
        {
            // When the browser is already initialized, the request is built synchronously on the
            // application's dispatcher.
            if (chromiumWebBrowser.IsBrowserInitialized)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    CreatePostRequest(url, postData);
                }));
            }
            else
            {
                // Otherwise a background task polls the browser every 100 ms and marshals the
                // request to the UI thread once it is ready.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    while (true)
                    {
                        if (chromiumWebBrowser.IsBrowserInitialized)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                CreatePostRequest(url, postData);
                            }));
                            break;
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                });
            }
        }

        private void CreatePostRequest(string url, string postData)
        {
            // Takes the main frame, so the POST replaces the top-level page.
            IFrame frame = chromiumWebBrowser.GetMainFrame();
            // The flag is set only for the SetValue call. Clearing it right after lets later
            // Address changes load normally.
            isPostLoading = true;
            Address = url;
            isPostLoading = false;
            // Passing true initializes PostData, so AddData below has a body to append to.
            var request = frame.CreateRequest(true);
            request.Method = "POST";
            request.Url = url;
            request.PostData.AddData(postData);
            frame.LoadRequest(request);
        }
    }
}
