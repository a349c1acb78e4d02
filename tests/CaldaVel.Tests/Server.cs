/*
 * Serves as the client's handle on the fake server: it makes up mobile numbers, reads SMS codes
 * from the server's log file, and registers and logs in a new user through NetworkUtil. NewUser
 * leaves that user as the static current user, with its token and saved account info, for the
 * NetworkUtil calls that follow in a test.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CaldaVel.Entity;
using CaldaVel.Utils;
using Xunit;

// 登录用户、文稿缓存都是静态的：测试依次运行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CaldaVel.Tests
{
    /// <summary>
    /// 服务器替身（.ci/run 启动，配置中的端口指向它）：短信验证码打印在它的日志里（CALDAVEL_SERVER_LOG）
    /// </summary>
    internal static class Server
    {
        private static readonly Random Rand = new Random();

        /// <summary>
        /// "139" plus eight digits from 10000000 to 99999998 (the upper bound of Next is exclusive)
        /// gives an 11-digit number.
        /// </summary>
        public static string NewMobile() => "139" + Rand.Next(10000000, 99999999);

        public static string SmsCode(string mobile)
        {
            string log = Environment.GetEnvironmentVariable("CALDAVEL_SERVER_LOG");
            string text;
            // FileShare.ReadWrite lets this read the log while the server process still has it
            // open for writing.
            using (var s = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var r = new StreamReader(s))
                text = r.ReadToEnd();
            // The last match is taken so the newest code wins; Last throws if no code has been
            // logged for this mobile yet.
            return Regex.Matches(text, @"\[短信验证码\] " + mobile + @" (\d+)").Cast<Match>().Last().Groups[1].Value;
        }

        /// <summary>
        /// 像登录窗口（ucLogin）那样用短信验证码注册一个新用户并登录
        /// </summary>
        public static CXUser NewUser(string mobile = null)
        {
            mobile = mobile ?? NewMobile();
            // "user" means the number is new, unlike "session" for a registered one, and .Result
            // blocks until the call ends.
            Assert.Equal("user", NetworkUtil.sendIdentifyingCodeAsync(mobile).Result.result);
            CXResponse<CXUser> users = NetworkUtil.registerUserAsync(mobile, SmsCode(mobile)).Result;
            Assert.True(users.result != null && users.result.isActivated, users.error?.message);
            // The new user's session becomes the static state that later NetworkUtil calls use.
            NetworkUtil.CurrentUser = users.result;
            NetworkTool.authToken = users.result.token;
            UserUtil.SaveUserInfo(users.result);
            UserUtil.IsLogin = true;
            return users.result;
        }
    }
}
