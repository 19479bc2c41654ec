/*
 * Empties the menu model before it is shown, so right-clicking a page shows no context menu.
 */
using CefSharp;

namespace IxteRix.CEF.Handlers
{
    /// <summary>
    /// 不显示右键菜单
    /// </summary>
    public class MenuHandler : IContextMenuHandler
    {
        public void OnBeforeContextMenu(IWebBrowser browser, IFrame frame, IMenuModel model)
        {
            model.Clear();
        }
    }
}
