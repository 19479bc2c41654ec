/*
 * Holds one area's update version settings as plain string properties, with no parsing or
 * validation.
 */
namespace IxteRix.Common
{
    /// <summary>
    /// 省市更新文件信息
    /// </summary>
    public class AreaVersionInfo
    {
        /// <summary>
        /// Every property is a string, including the flag-like ycsb_flag and
        /// hszs_is_forced_updated, so callers compare or parse text themselves.
        /// </summary>
        public string dqdm { get; set; }
        public string dqmc { get; set; }
        public string sbxt_version { get; set; }
        public string xtts_version { get; set; }
        public string ycsb_flag { get; set; }
        public string sbxt_wm_ddc_version { get; set; }
        public string sbxt_sc_version { get; set; }
        public string sbxt_wm_version { get; set; }
        public string sbxt_sc_hszs_version { get; set; }
        public string sbxt_wm_hszs_version { get; set; }
        public string lxsbxtzsb_sc_version { get; set; }
        public string lxsbxtzsb_sc_showversion { get; set; }
        public string lxsbxtzsb_wm_version { get; set; }
        public string lxsbxtzsb_wm_showversion { get; set; }
        public string hszs_version { get; set; }
        public string hszs_is_forced_updated { get; set; }
    }
}
