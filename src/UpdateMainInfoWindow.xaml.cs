/*
 * Shows the release notes for a newer program version, then downloads, unpacks and hands the
 * update over to a separate updater program. When the window loads, `update` fetches an XML
 * manifest from the storage bucket, turns it into DataSets and passes them to `LoadingData`, which
 * fills in the description text. The update button then runs `Frm_NewUpdate_Load` on the UI
 * thread, which downloads the zip in 100 KB ranges via `GetObjectPartly`. It then unpacks the zip,
 * moves the updater executable to the application root and starts it with `StartProcess`.
 */
using IxteRix.Common;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace IxteRix
{
    /// <summary>
    /// UpdateMainInfoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateMainInfoWindow : Window
    {
        /// <summary>
        /// Filled by `update` from the manifest's "head" node; `LoadingData` reads `baseVer` from
        /// its first row.
        /// </summary>
        DataSet dsSysVarHead = new DataSet();
        /// <summary>
        /// Filled by `update` from the manifest's "data" node with the given row filter;
        /// `LoadingData` looks up release notes in its "version" table.
        /// </summary>
        DataSet dsSysVar = new DataSet();
        string baseVer = string.Empty;

        public UpdateMainInfoWindow()
        {
            InitializeComponent();

            // Both values come from configuration and are shown before any network call is made.
            newVersionText.Text = CommonTypeAndFunctions.config("hszs_version");
            opDateText.Text = CommonTypeAndFunctions.config("hszs_opdate");
            // Hooking Loaded makes the manifest fetch run once the window exists, not inside the
            // constructor.
            this.Loaded += new RoutedEventHandler(Window_Loaded);
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            update();
        }

        /// <summary>
        /// 这里是主要的更新方法
        /// </summary>
        public void update()
        {
            try
            {
                System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();

                // The object key is built from `SysNewVersion`, so the manifest read is the one
                // stored next to the zip that `Frm_NewUpdate_Load` later downloads.
                string xmlstr = AliOss.GetObject(FrameworkInfomation.BucketName, "HSZS/IxteRix_" + FrameworkInfomation.SysNewVersion + "/" + FrameworkInfomation.GetXmlInfoFileName).Trim();

                xmlDocument.LoadXml(xmlstr);

                dsSysVarHead = AliOss.ConvertXMLToDataSet(xmlDocument, "head", "");

                dsSysVar = AliOss.ConvertXMLToDataSet(xmlDocument, "data", "row[@id='hszs_version']");


                // If either conversion gives no tables, nothing is filled in and the window shows
                // only the configured version and date.
                if (dsSysVarHead != null && dsSysVarHead.Tables.Count > 0 && dsSysVar != null && dsSysVar.Tables.Count > 0)
                {
                    LoadingData();
                    return;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        /// <summary>
        /// 数据内容和基础信息赋值操作
        /// </summary>
        private void LoadingData()
        {

            try
            {

                // When the connectivity check fails, the description stays empty and no error is
                // logged.
                if (AliOss.IsConnectedInternet() && dsSysVarHead.Tables["head"] != null)
                {
                    #region 基础版本号信息
                    // An empty head table throws here, and the catch below only logs it.
                    baseVer = dsSysVarHead.Tables["head"].Rows[0]["baseVer"].ToString();
                    #endregion

                    #region 数据内容
                    // The filter matches rows whose `versionnum` equals `SysNewVersion`; with no
                    // match, `dr[0]` throws and the error is logged.
                    DataRow[] dr = dsSysVar.Tables["version"].Select(" versionnum = '" + FrameworkInfomation.SysNewVersion + "'");
                    Version baseVersion = new Version(baseVer);
                    // The stored log holds literal backslash-n pairs, which become real line
                    // breaks here.
                    updateDesc.Text = dr[0]["log"].ToString().Replace("\\n", "\n").TrimStart();
                    #endregion

                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void ProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

        }

        private void linkDmsite_Click(object sender, RoutedEventArgs e)
        {
            // Opens the page in the default handler and then closes this window.
            System.Diagnostics.Process.Start("http://www.tax-help.example/other/tszs.html");
            this.Close();
        }

        /// <summary>
        /// Swaps the notes panel for the progress panel. The whole download then runs synchronously
        /// inside this click handler.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            updatedescC.Visibility = Visibility.Hidden;
            updateing.Visibility = Visibility.Visible;

            Frm_NewUpdate_Load();
        }
        private void Frm_NewUpdate_Load()
        {
            string newVer = FrameworkInfomation.SysNewVersion;

            // When offline, this returns silently and the progress panel stays visible.
            if (!AliOss.IsConnectedInternet())
            {
                return;
            }

            try
            {
                string objectName = "HSZS/IxteRix_" + newVer + "/IxteRix_" + newVer + ".zip";
                // This is the same zip path that `GetObjectPartly` writes to, so it can be
                // unpacked and deleted afterwards.
                string localfile = FrameworkInfomation.AppBases + FrameworkInfomation.LocalFilePathName + "\\" + "IxteRix_" + newVer + ".zip";

                GetObjectPartly(FrameworkInfomation.BucketName, objectName, AliOss.GetDir(FrameworkInfomation.AppBases + FrameworkInfomation.LocalFilePathName) + "\\IxteRix_" + newVer + ".zip", AliOss.GetObjectSize(FrameworkInfomation.BucketName, objectName));
                this.labInfo.Text = "正在处理升级文件";

                // Unpacks into the download folder itself, next to the zip.
                AliOss.UnSysZip(new object[] { localfile, FrameworkInfomation.AppBases + FrameworkInfomation.LocalFilePathName });

                // The updater is copied with overwrite to the application root, so it runs from
                // outside the folder it will apply.
                if (System.IO.File.Exists(FrameworkInfomation.AppBases + FrameworkInfomation.LocalFilePathName + "\\" + FrameworkInfomation.UpdateSysAppName) == true)//如果存在升级程序，则复制到最外层
                {
                    this.labInfo.Text = "正在更新升级程序";
                    System.IO.File.Copy(FrameworkInfomation.AppBases + FrameworkInfomation.LocalFilePathName + "\\" + FrameworkInfomation.UpdateSysAppName, FrameworkInfomation.AppBases + "\\" + FrameworkInfomation.UpdateSysAppName, true);
                    try
                    {
                        // A failed delete is ignored; the copy in the root has already been
                        // written.
                        System.IO.File.Delete(FrameworkInfomation.AppBases + FrameworkInfomation.LocalFilePathName + "\\" + FrameworkInfomation.UpdateSysAppName);
                    }
                    catch
                    {
                    }
                }

                try
                {
                    System.IO.File.Delete(localfile);
                }
                catch
                {
                }



                // The arguments become one ';'-joined string: the unpacked folder, the current
                // process name, the main exe path and the new version. If the start fails,
                // `load_bd` is shown instead of closing.
                if (StartProcess(FrameworkInfomation.AppBases + FrameworkInfomation.UpdateSysAppName, new object[] { FrameworkInfomation.AppBases + FrameworkInfomation.LocalFilePathName, System.Diagnostics.Process.GetCurrentProcess().ProcessName, FrameworkInfomation.AppBases + "IxteRix.exe", FrameworkInfomation.SysNewVersion }))
                {
                    Close();
                }
                else
                {
                    this.load_bd.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                this.load_bd.Visibility = Visibility.Visible;
            }
        }


        /// <summary>
        /// 下载资源为分块方式
        /// </summary>
        /// <param name="bucketName"></param>
        /// <param name="key"></param>
        /// <param name="localFilePath"></param>
        /// <param name="fileLength"></param>
        public void GetObjectPartly(string bucketName, string key, string localFilePath, long fileLength)
        {
            this.labInfo.Text = "正在准备下载升级文件";

            // FileMode.Create truncates any earlier partial download at this path.
            using (FileStream fs = new FileStream(localFilePath, FileMode.Create))
            {
                BufferedStream stream = new BufferedStream(fs);
                const int partSize = 1024 * 100;
                int partCount = AliOss.CalPartCount(fileLength, partSize);//分块上传 块数
                this.lblwjdx.Text = "文件大小：" + (fileLength / 1024).ToString() + " KB";
                this.labInfo.Text = "升级文件下载中";


                for (int i = 0; i < partCount; i++)
                {

                    int start = partSize * i;
                    // The stop offset is inclusive. For example, with fileLength 250000 and three
                    // parts, i=2 gives start 204800 and 45200 bytes remaining, so stop = 249999.
                    long stop = partSize * i + (partSize < (fileLength - start) ? partSize : (fileLength - start)) - 1;




                    // Each call fills the range start..stop through the shared buffered stream, in
                    // order.
                    AliOss.Download(stream, start, stop, localFilePath, bucketName, key);

                    // Integer division gives the percentage: for 3 parts, i=0 gives 33. With very
                    // many parts, an early 0 is raised to 1.
                    progressBar1.Value = (((i + 1) * 100 / partCount) < 1 ? 1 : Convert.ToInt32((i + 1) * 100 / partCount));//显示百分比
                    // The shown amount is the last inclusive byte offset divided by 1024, not a
                    // byte count.
                    this.lblyxz.Text = "已下载：" + (stop / 1024).ToString() + " KB";
                    this.labywc.Text = "已完成：" + (((i + 1) * 100 / partCount) < 1 ? 1 : Convert.ToInt32((i + 1) * 100 / partCount)).ToString() + " %";
                    // Pumps the message queue so the labels and bar repaint while this loop blocks
                    // the UI thread.
                    System.Windows.Forms.Application.DoEvents();
                }
                // The BufferedStream is never disposed, so this flush pushes its remaining bytes
                // into the FileStream before the using block closes it.
                stream.Flush();
                progressBar1.Value = 100; //显示百分比
                this.labInfo.Text = "升级文件下载完成";
                LogHelper.LogInfo("慧税助手升级文件下载完成！");
            }

        }


        /// <summary>
        /// 启动应用程序方法
        /// </summary>
        /// <param name="path"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static bool StartProcess(string path, object[] param)
        {
            // Starts the program with no shell and no window. The parameters are joined with ';'
            // into a single argument string. Any exception is logged and reported as false.
            try
            {
                System.Diagnostics.Process pro = new System.Diagnostics.Process();
                pro.StartInfo.FileName = path;
                pro.StartInfo.UseShellExecute = false;
                pro.StartInfo.CreateNoWindow = true;


                var paramstr = string.Empty;
                if (param != null && param.Length > 0)
                {
                    paramstr = "";
                    foreach (object o in param)
                    {
                        // A null element throws here and ends in the catch, so the method returns
                        // false.
                        paramstr = paramstr + o.ToString() + ";";
                    }

                    // Removes the trailing separator, so {"a","b"} becomes "a;b". It also strips
                    // any ';' that the last value itself ends with.
                    paramstr = paramstr.TrimEnd(';');

                }

                if (paramstr != string.Empty && paramstr != "")
                {

                    pro.StartInfo.Arguments = paramstr;

                }

                // Start returns false when no new process was started.
                if (pro.Start())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                LogHelper.LogError(e);
                return false;
            }
        }


        /// <summary>
        /// 自身提供关闭窗口功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {


            // Closes the window without downloading anything.
            Close();

        }

        /// <summary>
        /// 右上角Close
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Sys_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }



    }
}
