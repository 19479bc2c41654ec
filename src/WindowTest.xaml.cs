/*
 * Sizes and places this window once after it loads. It reads the work area of the screen holding
 * the window and converts it from device pixels to WPF units. It then makes the root grid 200
 * units shorter than that area, with width 4/9 of its height, and sets its right margin equal to
 * its top margin.
 */
using System;
using System.Drawing;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;

namespace IxteRix
{
    /// <summary>
    /// WindowTest.xaml 的交互逻辑
    /// </summary>
    public partial class WindowTest : Window
    {
        //窗体边距
        private const double WindowShadowHeight = 0;
        private const double StandardDpi = 96.0;

        public WindowTest()
        {
            InitializeComponent();
            // The window handle used to find the screen and its DPI is not ready in the
            // constructor, so sizing waits for Loaded.
            this.Loaded += InitWindowActualHeight_OnLoaded;
        }

        private void InitWindowActualHeight_OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= InitWindowActualHeight_OnLoaded;

            //初始化根元素Grid的实际尺寸
            InitWindowActualHeight();
        }

        /// <summary>
        /// 初始化根元素Grid的实际尺寸和窗口位置
        /// </summary>
        private void InitWindowActualHeight()
        {
            var height = GetScreenHeight();
            var width = GetScreenWidth();
            this.RootGrid.Height = height - 200;
            // 设置宽度为高度的4:9
            this.RootGrid.Width = this.RootGrid.Height * 4 / 9;
            this.Top = (height - this.RootGrid.Height) / 2;
            // Example: a 1040 by 1920 work area gives height 840, width about 373.3, top 100, and
            // left about 1446.7.
            this.Left = width - this.RootGrid.Width - this.Top;
        }
        #region get screen height
        private double GetScreenHeight()
        {
            IntPtr windowHandle = new WindowInteropHelper(this).Handle;
            Screen screen = Screen.FromHandle(windowHandle);

            double height = 0.0;
            using (Graphics g = Graphics.FromHwnd(windowHandle))
            {
                double dpiX = g.DpiX / StandardDpi;
                double dpiY = g.DpiY / StandardDpi;
                // Dividing by DpiY/96 turns device pixels into WPF units; at 144 DPI a 1560-pixel
                // height becomes 1040.
                height = screen.WorkingArea.Height / dpiY;
            }
            return height;
        }
        #endregion

        #region get screen width
        private double GetScreenWidth()
        {
            IntPtr windowHandle = new WindowInteropHelper(this).Handle;
            Screen screen = Screen.FromHandle(windowHandle);

            double width = 0.0;
            using (Graphics g = Graphics.FromHwnd(windowHandle))
            {
                double dpiX = g.DpiX / StandardDpi;
                double dpiY = g.DpiY / StandardDpi;
                width = screen.WorkingArea.Width / dpiX;
            }
            return width;
        }
        #endregion
    }
}
