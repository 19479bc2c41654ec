/*
 * Scales sizes designed for a 1920×1080 screen to the current display. GetAutoWidth and
 * GetAutoHeight use WPF's primary-screen size, unless IsDpiChanged reports a non-96 DPI. In that
 * case GetScreenWidth and GetScreenHeight divide the screen's pixel bounds by the DPI factor
 * instead.
 */
using System;
using System.Drawing;
using System.Windows;

namespace IxteRix.Common
{
    public class WindowUtil
    {
        #region 方法
        /// <summary>
        /// 标准dpi
        /// </summary>
        const Double StandardDpi = 96.0;//dpi比例

        /// <summary>
        /// 获取自动计算后的宽度
        /// </summary>
        /// <param name="sourcewidth"></param>
        public static double GetAutoWidth(Double sourcewidth)
        {
            if (!IsDpiChanged())
            {
                // Scales against a 1920 width. For example, 300 on a 1366-wide screen gives 300 ×
                // 1366 / 1920 ≈ 213.4.
                return sourcewidth * SystemParameters.PrimaryScreenWidth / 1920;
            }
            else
            {
                return sourcewidth * GetScreenWidth() / 1920;
            }
        }


        /// <summary>
        /// 获取自动计算后的高度
        /// </summary>
        /// <param name="sourceheight">源高度</param>
        /// <returns></returns>
        public static double GetAutoHeight(Double sourceheight)
        {
            if (!IsDpiChanged())
            {
                // Scales against a 1080 height. For example, 100 on an 864-high screen gives 80.
                return sourceheight * SystemParameters.PrimaryScreenHeight / 1080;
            }
            else
            {
                return sourceheight * GetScreenHeight() / 1080;
            }
        }

        /// <summary>
        /// 判断屏幕Dpi是否改变(目前只支持界面的Dpi能够自动适应主屏幕)
        /// </summary>
        /// <returns></returns>
        public static bool IsDpiChanged()
        {

            // A Graphics made from a zero handle reports the screen's DPI, and it is disposed
            // after both values are read.
            using (Graphics gs = Graphics.FromHwnd(IntPtr.Zero))
            {
                float dpix = gs.DpiX;
                float dpiy = gs.DpiY;
                // Needs both axes to differ from 96. So 120×120 counts as changed, while 96×120
                // does not.
                if (dpix != StandardDpi && dpiy != StandardDpi)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

        }

        /// <summary>
        /// 获取屏幕高度
        /// </summary>
        public static double GetScreenHeight()
        {
            double dScreenHeight = 0;
            System.Windows.Forms.Screen myScreen = System.Windows.Forms.Screen.FromHandle(IntPtr.Zero);
            using (Graphics gs = Graphics.FromHwnd(IntPtr.Zero))
            {
                double dpix = gs.DpiX / StandardDpi;
                double dpiy = gs.DpiY / StandardDpi;
                // Divides by the vertical factor. For example, 1080 pixels at 120 dpi gives 1080 /
                // 1.25 = 864.
                dScreenHeight = myScreen.Bounds.Height / dpiy;
            }
            return dScreenHeight;
        }
        /// <summary>
        /// 获取屏幕宽度
        /// </summary>
        public static double GetScreenWidth()
        {
            double dScreenWidth = 0;
            System.Windows.Forms.Screen myScreen = System.Windows.Forms.Screen.FromHandle(IntPtr.Zero);
            using (Graphics gs = Graphics.FromHwnd(IntPtr.Zero))
            {
                double dpix = gs.DpiX / StandardDpi;
                double dpiy = gs.DpiY / StandardDpi;
                // Divides by the horizontal factor. For example, 1920 pixels at 144 dpi gives 1280.
                dScreenWidth = myScreen.Bounds.Width / dpix;
            }
            return dScreenWidth;
        }

        #endregion
    }
}
