/*
 * Forwards each cookie CefSharp visits to any SendCookie subscribers, never deleting it and always
 * returning true so visiting goes on.
 */
using CefSharp;
using System;

namespace IxteRix.CEF
{
    public class CookieVisitor : ICookieVisitor
    {
        public event Action<Cookie> SendCookie;

        public bool Visit(Cookie cookie, int count, int total, ref bool deleteCookie)
        {
            deleteCookie = false;
            if (SendCookie != null)
            {
                SendCookie(cookie);
            }
            return true;
        }
    }
}
