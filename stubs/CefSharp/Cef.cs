// Stand-in for CefSharp (a browser engine, not rebuilt): the types and members that IxteRix
// uses, so that its code builds and runs without Chromium. Nothing here renders a page.
using System;
using System.Collections.Generic;

namespace CefSharp
{
    public enum CefErrorCode
    {
        None = 0,
        Aborted = -3
    }

    public enum LogSeverity
    {
        Default,
        Disable
    }

    public class CefSettings
    {
        public CefSettings()
        {
            CefCommandLineArgs = new Dictionary<string, string>();
        }

        public string Locale { get; set; }
        public string AcceptLanguageList { get; set; }
        public LogSeverity LogSeverity { get; set; }
        public Dictionary<string, string> CefCommandLineArgs { get; private set; }
        public string CachePath { get; set; }
        public bool PersistSessionCookies { get; set; }
    }

    public interface ICookieManager
    {
        bool SetStoragePath(string path, bool persistSessionCookies);
    }

    public class Cookie
    {
    }

    public interface ICookieVisitor
    {
        bool Visit(Cookie cookie, int count, int total, ref bool deleteCookie);
    }

    /// <summary>
    /// Keeps the settings it was started with and the cookie storage path.
    /// </summary>
    public static class Cef
    {
        private class CookieManager : ICookieManager
        {
            public string StoragePath { get; private set; }

            /// <summary>
            /// Only records the path and reports success; CefSharp's cookie manager moves cookie
            /// storage to that folder.
            /// </summary>
            public bool SetStoragePath(string path, bool persistSessionCookies)
            {
                StoragePath = path;
                return true;
            }
        }

        private static readonly CookieManager cookieManager = new CookieManager();

        public static Action OnContextInitialized { get; set; }
        private static CefSettings settings;

        /// <summary>
        /// Does nothing in this stub; CefSharp's version makes the process DPI aware.
        /// </summary>
        public static void EnableHighDPISupport()
        {
        }

        /// <summary>
        /// Only stores the settings and calls OnContextInitialized at once on the calling thread.
        /// CefSharp starts the browser engine and raises that callback later from its own thread.
        /// </summary>
        public static bool Initialize(CefSettings settings)
        {
            Cef.settings = settings;
            if (OnContextInitialized != null)
            {
                OnContextInitialized();
            }
            return true;
        }

        public static ICookieManager GetGlobalCookieManager()
        {
            return cookieManager;
        }
    }

    public interface IPostData
    {
        void AddData(string data);
    }

    public interface IRequest
    {
        string Method { get; set; }
        string Url { get; set; }
        IPostData PostData { get; }
    }

    public interface IFrame
    {
        bool IsMain { get; }
        IRequest CreateRequest(bool initializePostData);
        void LoadRequest(IRequest request);
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(IFrame frame, string url)
        {
            Frame = frame;
            Url = url;
        }

        public IFrame Frame { get; private set; }
        public string Url { get; private set; }
    }

    public class LoadErrorEventArgs : EventArgs
    {
        public LoadErrorEventArgs(CefErrorCode errorCode)
        {
            ErrorCode = errorCode;
        }

        public CefErrorCode ErrorCode { get; private set; }
    }

    public interface IWebBrowser
    {
        event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        event EventHandler<LoadErrorEventArgs> LoadError;
        void Load(string url);
        void Reload();
        void ExecuteScriptAsync(string script);
    }

    public class DownloadItem
    {
        public string SuggestedFileName { get; set; }
    }

    public interface IBeforeDownloadCallback
    {
        void Continue(string downloadPath, bool showDialog);
    }

    public interface IDownloadHandler
    {
        void OnBeforeDownload(IWebBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback);
    }

    public interface IMenuModel
    {
        bool Clear();
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser browser, IFrame frame, IMenuModel model);
    }

    public interface ILifeSpanHandler
    {
        /// <summary>
        /// True when the handler took care of the popup and no new window is to be made.
        /// </summary>
        bool OnBeforePopup(IWebBrowser browser, IFrame frame, string targetUrl);
    }
}
