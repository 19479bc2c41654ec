/*
 * Bottom-right popup windows for a NotifyData item. The caller sets TopFrom as the bottom edge,
 * plus the DataContext. Clicking the link passes the item's smsUrl to
 * CEFInteractorCallBack.OpenHtml, and the popup closes either way.
 */
using System.Windows;
using IxteRix.Common;

namespace IxteRix.Custom
{
    /// <summary>
    /// 右下角弹出的消息，底边在 TopFrom
    /// </summary>
    public partial class Notification : Window
    {
        public double TopFrom { get; set; }

        public Notification()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Placement needs ActualWidth and ActualHeight, which are known only after layout,
            // hence the Loaded handler. For example, a work-area right edge of 1920 and a width of
            // 300 give Left 1610. A TopFrom of 1040 and a height of 125 give Top 915.
            Left = SystemParameters.WorkArea.Right - ActualWidth - 10;
            Top = TopFrom - ActualHeight;
        }

        /// <summary>
        /// 打开消息链接
        /// </summary>
        private void Link_Click(object sender, RoutedEventArgs e)
        {
            CommonTypeAndFunctions.NotifyData data = DataContext as CommonTypeAndFunctions.NotifyData;
            if (data != null)
            {
                new CEFInteractorCallBack(this).OpenHtml(data.smsUrl);
            }
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }

    /// <summary>
    /// 多条消息时逐条弹出的较小提醒，底边在 topFroms
    /// </summary>
    public class Notifications : Notification
    {
        public Notifications()
        {
            Height = 125;
        }

        public double topFroms
        {
            get { return TopFrom; }
            set { TopFrom = value; }
        }
    }
}
