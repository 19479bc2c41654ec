// Stand-in for CefSharp.WinForms (a browser engine, not rebuilt): a plain WinForms control that
// keeps its address, its handlers and the objects registered for the page, and reports each
// Load as a finished main frame. It shows no page.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private class PostData : IPostData
        {
            public readonly List<string> Elements = new List<string>();

            public void AddData(string data)
            {
                Elements.Add(data);
            }
        }

        private class Request : IRequest
        {
            public Request(bool initializePostData)
            {
                Method = "GET";
                PostData = initializePostData ? new PostData() : null;
            }

            public string Method { get; set; }
            public string Url { get; set; }
            public IPostData PostData { get; private set; }
        }

        private class Frame : IFrame
        {
            private readonly ChromiumWebBrowser browser;

            public Frame(ChromiumWebBrowser browser)
            {
                this.browser = browser;
            }

            public bool IsMain { get { return true; } }

            public IRequest CreateRequest(bool initializePostData)
            {
                return new Request(initializePostData);
            }

            public void LoadRequest(IRequest request)
            {
                browser.Load(request.Url);
            }
        }

        private readonly Frame mainFrame;
        private readonly Dictionary<string, object> jsObjects = new Dictionary<string, object>();

        public ChromiumWebBrowser(string address)
        {
            mainFrame = new Frame(this);
            Address = address;
        }

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        // Never raised: nothing is really loaded, so nothing fails to load.
        public event EventHandler<LoadErrorEventArgs> LoadError { add { } remove { } }

        public string Address { get; private set; }
        public double ZoomLevel { get; private set; }
        public IDownloadHandler DownloadHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public ILifeSpanHandler LifeSpanHandler { get; set; }

        public bool IsBrowserInitialized
        {
            get { return IsHandleCreated; }
        }

        /// <summary>
        /// Raises FrameLoadEnd at once on the calling thread, before returning; CefSharp raises it
        /// later from a CEF thread after the page has loaded.
        /// </summary>
        public void Load(string url)
        {
            Address = url;
            if (!string.IsNullOrEmpty(url) && FrameLoadEnd != null)
            {
                FrameLoadEnd(this, new FrameLoadEndEventArgs(mainFrame, url));
            }
        }

        public void Reload()
        {
            Load(Address);
        }

        /// <summary>
        /// Runs nothing here; CefSharp executes the script in the page.
        /// </summary>
        public void ExecuteScriptAsync(string script)
        {
        }

        /// <summary>
        /// Only keeps the object; CefSharp exposes it to the page's JavaScript under that name.
        /// </summary>
        public void RegisterJsObject(string name, object objectToBind, bool isAsync)
        {
            jsObjects[name] = objectToBind;
        }

        public void SetZoomLevel(double zoomLevel)
        {
            ZoomLevel = zoomLevel;
        }

        public IFrame GetMainFrame()
        {
            return mainFrame;
        }
    }
}
