/*
 * Lets every page download go ahead, offering the browser's suggested file name in a save dialog
 * where the user picks the location.
 */
using CefSharp;

namespace IxteRix.CEF.Handlers
{
    /// <summary>
    /// 页面中的下载：弹出保存对话框后继续下载
    /// </summary>
    public class DownloadHandler : IDownloadHandler
    {
        public void OnBeforeDownload(IWebBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback)
        {
            callback.Continue(downloadItem.SuggestedFileName, true);
        }
    }
}
