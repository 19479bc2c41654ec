/*
 * Shows the user agreement window: the constructor only loads its XAML, and the three click
 * handlers each just close the window, so every control wired to any of them dismisses it the same
 * way.
 */
using IxteRix.CEF;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace IxteRix
{
    /// <summary>
    /// Interaction logic for UserAgreementWindow.xaml
    /// </summary>
    public partial class UserAgreementWindow : Window
    {
        private string initUrl = "http://192.168.40.21:8848/web/assistant/page/index.html";
        UCCEFBrowser cef;
        CEFInteractorCallBack interactorCallBack;
        private string newVer = string.Empty;
        public UserAgreementWindow()
        {
            InitializeComponent();
        }

        private void Sys_Close(object sender, RoutedEventArgs e)
        {
            this.Close();
           
        }

        /// <summary>
        /// Close raises the window's Closing and Closed events, so listeners see the same outcome
        /// whichever handler ran.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
