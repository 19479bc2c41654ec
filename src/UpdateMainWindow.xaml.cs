/*
 * A WPF window that downloads and installs a newer version of the program. On load, update reads a
 * version-info XML object from the bucket into two DataSets, and LoadingData shows the release log
 * for the new version. Frm_NewUpdate_Load then downloads the version's zip in 10240-byte slices,
 * updating the progress labels as it goes. It unzips the archive, replaces the updater executable
 * if the package carries one, and deletes the zip. Finally it launches the updater with
 * semicolon-joined arguments and closes the window; if any step fails, it shows load_bd instead.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using IxteRix.Common;
namespace IxteRix
{
    /// <summary>
    /// UpdateMainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateMainWindow : Window
    {
        /// <summary>
        /// Filled by update from the info XML's head section and read by LoadingData for baseVer.
        /// </summary>
        private DataSet dsSysVarHead = new DataSet();
        /// <summary>
        /// Holds the data rows picked by update's XPath filter; LoadingData selects the new
        /// version's row from its version table.
        /// </summary>
        private DataSet dsSysVar = new DataSet();
        private string baseVer = string.Empty;
        public string ver = string.Empty;
        public UpdateMainWindow()
        {
            InitializeComponent();
            // Shows the configured version and date before any download runs, so they do not come
            // from the bucket's XML.
            this.newVersionText.Text = CommonTypeAndFunctions.config("hszs_version");
            this.opDateText.Text = CommonTypeAndFunctions.config("hszs_opdate");

            // Deferred to Loaded so update runs after InitializeComponent has created updateDesc.
            Loaded += Window_Loaded;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.update();
        }

        private void window_contentRendered(object sender, EventArgs e)
        {
            Frm_NewUpdate_Load();
        }

        public void update()
        {
            try
            {
                string fileName = String.Format("HSZS/IxteRix_" + FrameworkInfomation.SysNewVersion + "/" + FrameworkInfomation.GetXmlInfoFileName);
                XmlDocument xml = new XmlDocument();
                // Trim drops surrounding whitespace so LoadXml receives only the document text.
                xml.LoadXml(AliOss.GetObject(FrameworkInfomation.BucketName, fileName).Trim());
                dsSysVarHead = AliOss.ConvertXMLToDataSet(xml, "head", "");
                dsSysVar = AliOss.ConvertXMLToDataSet(xml, "data", "row[@id='hszs_version']");

                // LoadingData indexes both DataSets directly, so it runs only when each has at
                // least one table.
                if (dsSysVarHead != null && dsSysVarHead.Tables.Count > 0 && dsSysVar != null && dsSysVar.Tables.Count > 0)
                {
                    LoadingData();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }

        }

        private void LoadingData()
        {
            try
            {
                // Without a connection the description stays empty; an empty head table or no
                // matching version row throws at the indexer, and the catch logs it.
                if (AliOss.IsConnectedInternet() && dsSysVarHead.Tables["head"] != null)
                {
                    baseVer = dsSysVarHead.Tables["head"].Rows[0]["baseVer"].ToString();
                    DataRow[] rows = dsSysVar.Tables["version"].Select(" versionnum = '" + FrameworkInfomation.SysNewVersion + "'");
                    System.Version baseVersion = new Version(baseVer);
                    // Turns literal backslash-n sequences in the log text into real line breaks.
                    updateDesc.Text = rows[0]["log"].ToString().Replace("\\n", "\n").TrimStart();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }

        }

        private void Frm_NewUpdate_Load()
        {
            string newVer = FrameworkInfomation.SysNewVersion;

            // Offline, it returns without a message, leaving the window as it is.
            if (!AliOss.IsConnectedInternet())
            {
                return;
            }

            try
            {      
                string objectName =  "HSZS/IxteRix_" + newVer + "/IxteRix_" + newVer + ".zip";
                string localFileName = FrameworkInfomation.AppBases + FrameworkInfomation.LocalFilePathName + "\\IxteRix_" + newVer + ".zip";
        
                GetObjectPartly(FrameworkInfomation.BucketName, objectName, AliOss.GetDir(FrameworkInfomation.AppBases + FrameworkInfomation.LocalFilePathName) + "\\IxteRix_" + newVer + ".zip", AliOss.GetObjectSize(FrameworkInfomation.BucketName, objectName));



                //解压文件    
                this.labInfo.Text = "正在处理升级文件...";

                // The archive is extracted into the same folder it was downloaded to.
                object[] param = { localFileName, FrameworkInfomation.AppBases + FrameworkInfomation.LocalFilePathName };
                AliOss.UnSysZip(param);

                // If the package carries a new updater, it overwrites the one in AppBases before
                // that updater is launched below; failure to delete the extracted copy is ignored.
                if (File.Exists(FrameworkInfomation.AppBases + FrameworkInfomation.LocalFilePathName + "\\" + FrameworkInfomation.UpdateSysAppName))
                {
                    this.labInfo.Text = "正在更新升级程序...";
                    File.Copy(FrameworkInfomation.AppBases + FrameworkInfomation.LocalFilePathName + "\\" + FrameworkInfomation.UpdateSysAppName, FrameworkInfomation.AppBases + "\\" + FrameworkInfomation.UpdateSysAppName, true);
                    try
                    {
                        File.Delete(FrameworkInfomation.AppBases + FrameworkInfomation.LocalFilePathName + "\\" + FrameworkInfomation.UpdateSysAppName);
                    }
                    catch
                    {
                    }
                }
                try
                {
                    File.Delete(localFileName);
                }
                catch
                {
                }

                // Argument order: extracted folder, this process's name, main executable path, new
                // version; StartProcess joins them into "a;b;c;d".
                object[] args = new object[] { FrameworkInfomation.AppBases + FrameworkInfomation.LocalFilePathName, System.Diagnostics.Process.GetCurrentProcess().ProcessName, FrameworkInfomation.AppBases + "IxteRix.exe", FrameworkInfomation.SysNewVersion };
                if (StartProcess(FrameworkInfomation.AppBases + FrameworkInfomation.UpdateSysAppName, args))
                {
                    // Closes only when the updater process has started, handing the install over
                    // to it.
                    this.Close();
                }
                else
                {
                    labInfo.Visibility = System.Windows.Visibility.Hidden;
                    load_bd.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                labInfo.Visibility = System.Windows.Visibility.Hidden;
                load_bd.Visibility = System.Windows.Visibility.Visible;
            }




        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="bucketName">存储空间名称</param>
        /// <param name="key">Object完整路径</param>
        /// <param name="localFilePath">本地文件路径</param>
        /// <exception cref="OssException">操作失败</exception>
        /// <exception cref="ArgumentException">参数错误</exception>
        public void GetObjectPartly(string bucketName, string key, string localFilePath, long fileLength)
        {
            this.labInfo.Text = "正在准备下载升级文件...";
            // FileMode.Create truncates any partial file from an earlier attempt.
            using (var fs = new FileStream(localFilePath, FileMode.Create))
            {
                var bufferedStream = new BufferedStream(fs);

                int sliceCount = AliOss.CalPartCount(fileLength, 10240);
                this.lblwjdx.Text = (fileLength / 1024) + " KB";
                this.labInfo.Text = "升级文件下载中...";

                for (var i = 0; i < sliceCount; i++)
                {
                    // Worked example with fileLength 25000: slice i=2 starts at 20480, its length
                    // is min(10240, 4520) = 4520, and it ends at byte 24999 inclusive.
                    var startPos = 10240 * i;
                    var length = 10240 < fileLength - startPos ? 10240 : fileLength - startPos;
                    var endPos = startPos + length - 1;
                    AliOss.Download(bufferedStream, startPos, endPos, localFilePath, bucketName, key);

                    // Integer percent with a floor of 1; with sliceCount 200, the first slice
                    // gives 100/200 = 0, which is raised to 1.
                    progressBar1.Value = (((i + 1) * 100) / sliceCount < 1 ? 1 : Convert.ToInt32(((i + 1) * 100) / sliceCount));
                    this.lblyxz.Text = (endPos / 1024) + " KB";
                    this.labywc.Text = (((i + 1) * 100) / sliceCount < 1 ? 1 : Convert.ToInt32(((i + 1) * 100) / sliceCount)) + " %";
                    // The loop runs on the UI thread, so pending window messages are pumped after
                    // each slice to let the labels and progress bar update.
                    System.Windows.Forms.Application.DoEvents();
                }
                // Writes the bytes still held in the buffer to the file before the using block
                // closes fs.
                bufferedStream.Flush();
                progressBar1.Value = 100;
                this.labInfo.Text = "升级文件下载完成！";
                LogHelper.LogInfo("助手升级文件下载完成！");

            }
        }

        #region   // 调用程序启动文件

        /// <summary>
        /// Returns false rather than throwing: start failures are logged and reported through the
        /// result.
        /// </summary>
        public static bool StartProcess(string path, object[] param)
        {
            try
            {
                Process pro = new Process();
                pro.StartInfo.FileName = path;
                pro.StartInfo.UseShellExecute = false;
                pro.StartInfo.CreateNoWindow = true;
                string args = string.Empty;
                if ((param != null) && (param.Length > 0))
                {
                    args = "";
                    foreach (object line in param)
                    {
                        // A null element throws here; the catch logs it and returns false.
                        args = args + line.ToString() + ";";
                    }
                    args = args.TrimEnd(new char[] { ';' });
                }
                // With no parameters, Arguments is left unset, so the process starts with none.
                if (args != string.Empty && args != "")
                {
                    pro.StartInfo.Arguments = args;
                }


                if (pro.Start())
                    return true;
                else
                    return false;
            }
            catch (Exception er)
            {
                LogHelper.LogError(er);
                return false;
            }
        }
        #endregion

        private void ProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

        }

        private void linkDmsite_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.taxhelp.example/other/tszs.html");//打开网址
            Close();
        }
    }
}
