/*
 * Holds application-wide settings as static members of an internal class, so only code in the same
 * assembly can reach them. Fixed addresses, file names and folder names come from read-only
 * properties. The mutable public static fields are shared by all code in the process. Most of them
 * start as String.Empty and stay that way until assigned from outside this class. The two DataSets
 * are created once, when the type is first used.
 */
using System;
using System.Data;
using System.Windows.Forms;
namespace IxteRix.Common
{
    /// <summary>
    /// 框架信息类
    /// </summary>
    class FrameworkInfomation
    {
        public const int POST_MESSAGE = 0xAA;  //自定义向C#消息

        /// <summary>
        /// Each read-only property returns the same literal on every call and cannot change at run
        /// time, unlike the public fields below.
        /// </summary>
        public static string MainURL
        {
            get
            {
               return @"https://assistant.example/assistant/page/index20200930.html";
            }
        }
        public static string PushLogUrl
        {
            get
            {
                return @"https://www.portal.example/ucys/v1/user/center/tszs/doRecordXw";
            }
        }
        public static string UpdateSysAppName
        {
            get
            {
                return @"Update.exe";
            }
        }

        //系统标题
        public static readonly String SystemTitle = "慧税助手 ";

        //运行插件地址
        public static String appPath = @"profiles";

        //地区（全局标志）
        public static String areaCode = String.Empty;

        //用户唯一编号（UUID）窗口标识
        public static String yhuuid = String.Empty;

        /// <summary>
        /// A plain public static field, so any code can reassign it, unlike the readonly
        /// SystemTitle.
        /// </summary>
        public static string BucketName = @"dditauto";

        public static string SysVersion = String.Empty;    //当前系统的版本号
        public static string SysNewVersion = String.Empty; //服务器端的最新版本号
        public static string SysIsUpdate = String.Empty;   //服务器端的最新版本是否强制更新
        public static string AppBases = String.Empty;    //正式库的Server
        public static string SbxtAppBase = String.Empty;  //正式库的Server
        public static string NewSysVerUrl = String.Empty;    //新的系统程序URL
        public static string NewSysVerFol = @"TSSB";   //新的系统程序目录
        public static string OfflineNewSysVerFol = @"LXTSSB";  //新的系统程序目录
        public static string INewSysVerFol = @"HSZS_LXTSSB";  //新的系统程序目录
        public static string NewSysVerFol_DDC = @"DDCUPDATE";  //DDC
        public static string LocalSysVersionType = @"etrimp_version";  //系统类型(易游退)
        public static string OfflineLocalSysVersionType = @"lxtssb_version";  //系统类型(离线退税)
        public static string InstallSysAppName = String.Empty;  //要执行更新的主程序
        public static string CurrSysVersion = String.Empty;   //升级后的最新版本
        public static string NewSysVersion = String.Empty;   //最新的系统版本号文件
        public static string LocalFilePathName = @"SysVarTemp";  //本地存放变量的目录名

        /// <summary>
        /// These instances are shared process-wide, so tables added by one caller are visible to
        /// every other caller.
        /// </summary>
        public static DataSet DsSysVar = new DataSet();  //本地系统变量存储
        public static DataSet DsSysVarHead = new DataSet();  //某公司/单位的系统变量存储
        public static String AppGuid = String.Empty;   //程序唯一编号GUID
        public static string SysConfigUrl  //系统升级配置文件url
        {
            get { return @"http://config.service.example/hszs_config.xml"; }
        }

        /// <summary>
        /// 版本升级更新名称配置
        /// </summary>
        public static string GetXmlInfoFileName
        {
            get { return "ver_info.xml"; }
        }
        public static string VersionCheckUrl
        {
            get
            {
                // The text ends with an empty jsonparam query value, so callers append the
                // parameter to it.
                return @"http://check.service.example:8880/clientServer/xttsgl/getXttsYcsbInfo?jsonparam=";  //验证url
            }
        }

        public static string Endpoint
        {
            get { return "http://oss-cn-beijing.aliyuncs.com/"; }
        }

        /// <summary>
        /// 由B9005发起端口
        /// </summary>
        public static string URL_YCSBYZ
        {
            get
            {
                // Returns the same text as VersionCheckUrl.
                return @"http://check.service.example:8880/clientServer/xttsgl/getXttsYcsbInfo?jsonparam="; //验证url
            }
        }
    }
}
