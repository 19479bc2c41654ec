/*
 * Keeps popups inside the same browser: the target address is loaded in place, and returning true
 * stops a new window.
 */
using CefSharp;

namespace IxteRix.CEF.Handlers
{
    /// <summary>
    /// 弹出的新窗口改在当前浏览器中打开
    /// </summary>
    public class LifeSpanHandler : ILifeSpanHandler
    {
        public bool OnBeforePopup(IWebBrowser browser, IFrame frame, string targetUrl)
        {
            browser.Load(targetUrl);
            return true;
        }
    }
}
