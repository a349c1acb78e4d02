/*
 * Supplies the per-user data folder and a pre-upload check of a file's size against the current
 * user's per-document limit.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace CaldaVel.Utils
{
    /// <summary>
    /// 文件工具
    /// </summary>
    public class FileUtil
    {
        /// <summary>
        /// 插件数据目录（本地日志、操作记录库）
        /// </summary>
        public static string DataPath
        {
            get
            {
                // The folder sits under the roaming application data folder. CreateDirectory runs
                // on every read and does nothing when the folder already exists.
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CaldaVel");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// 上传前检查文稿大小：先刷新当前用户的单文稿上限，
        /// 超过上限返回 true（调用处据此提示 SizeMoreThanLimitMsg），未超过返回 false
        /// </summary>
        public static async Task<bool> IsMoreThanSizeLimit(string filePath)
        {
            // Refreshes the user first so the limit compared below is the latest one.
            await UserUtil.UpdateUserStatus();
            // Integer division truncates: a 10.9 MB file counts as 10, so with a limit of 10 it
            // passes, while an 11 MB file is over the limit.
            long sizeMB = new FileInfo(filePath).Length / 1024 / 1024;
            return sizeMB > NetworkUtil.CurrentUser.maxPerDocSizeMB;
        }
    }
}
