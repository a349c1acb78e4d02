namespace CaldaVel.Entity
{
    /// 插件的最新版本信息
    public class UpdateInfo
    {
        /// 下载到临时目录的更新程序版本文件名
        public const string UpdateInfoFile = "UpdateInfo.xml";

        /// 最新版本号
        public string latestVersion { get; set; }
        /// 最新版本发布日期
        public string latestVersionDate { get; set; }
        /// 最新版本安装文件名
        public string latestVersionFile { get; set; }
        /// 最新版本安装文件大小
        public long latestVersionFileSize { get; set; }
        /// 最新版本安装文件对应的更新程序版本
        public string latestVersionFileVersion { get; set; }
        /// 需要强制更新的版本（逗号分隔）
        public string forceVersion { get; set; }
        /// 是否强制更新：1 是，0 否
        public int forceUpdate { get; set; }
        /// 更新程序版本文件的地址
        public string UpdateInfoUrl { get; set; }
        /// 是否有新版本
        public bool IsUpdate { get; set; }
    }
}
