/*
 * Runs once at startup. It installs the exception handler, records the program folder and assembly
 * version, and creates an install identifier file on first run. It then replaces the local XML
 * configuration with the server's copy and shows the main window. Reading the refreshed
 * configuration, it opens a forced or an optional update window when Tssb.isUpdate returns true
 * for the running and configured versions. Errors from the download and from the update check are
 * only logged.
 */
using IxteRix.Common;
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Xml;

namespace IxteRix
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            ExceptionHandler.Default = new HSAExceptionHandler();
            FrameworkInfomation.AppBases = AppDomain.CurrentDomain.BaseDirectory;
            FrameworkInfomation.SysVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            //第一次启动时生成程序唯一编号
            string guidPath = AliOss.GetDir(FrameworkInfomation.AppBases + FrameworkInfomation.appPath) + @"\AppGuid.txt";
            // The file is written only when it is absent, so the identifier stays the same across
            // runs.
            if (!File.Exists(guidPath))
            {
                File.WriteAllText(guidPath, Guid.NewGuid().ToString(), Encoding.Default);
            }

            //从服务器更新配置文件
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, the downloaded XML cannot pull in external DTDs or entities.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(HttpHelpers.GetResponseString(HttpHelpers.CreateGetHttpResponse(FrameworkInfomation.SysConfigUrl, 5000, "", null), Encoding.UTF8));
                // The file is saved only after LoadXml has parsed the reply. A timeout (5000 ms)
                // or a malformed reply therefore leaves the earlier local copy in place for config
                // to read.
                xmlDoc.Save(AppDomain.CurrentDomain.BaseDirectory + "hszs_config.xml");
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }

            new MainWindow().Show();

            //检查慧税助手自身的新版本
            FrameworkInfomation.SysNewVersion = CommonTypeAndFunctions.config("hszs_version");
            FrameworkInfomation.SysIsUpdate = CommonTypeAndFunctions.config("hszs_is_forced_updated");
            try
            {
                if (new Tssb().isUpdate(FrameworkInfomation.SysVersion, FrameworkInfomation.SysNewVersion))
                {
                    // Only the exact text "1" forces the update. A missing setting reads as "" and
                    // shows the optional info window.
                    if ("1".Equals(FrameworkInfomation.SysIsUpdate))
                    {
                        new UpdateMainWindow().Show();
                    }
                    else
                    {
                        new UpdateMainInfoWindow().Show();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }
    }
}
