/*
 * Exercises small utilities in isolation: an MD5 hex digest, a log insert read back from the local
 * SQLite file, a QR code decoded back with ZXing, a ranged multi-part download against an
 * in-process HttpListener, and an avatar image written to disk. Each test builds its own inputs
 * with fresh GUID-based names, so the only thing the tests share is the local database file.
 */
using System;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CaldaVel.Utils;
using Xunit;

namespace CaldaVel.Tests
{
    // 叶子工具：登录 MD5、本地操作日志、邀请二维码、分段下载、默认头像
    public class LeafUtilTests
    {
        [Fact]
        public void MD5Encrypt32_GivesLowerCaseHexThatLoginSends()
        {
            // The expected value is the 32-character lowercase hexadecimal digest, so an uppercase
            // or shortened digest fails this equality.
            Assert.Equal("e10adc3949ba59abbe56e057f20f883e", EncrypUtil.MD5Encrypt32("123456"));
        }

        [Fact]
        public void SqliteUtil_InsertLog_WritesRowToLocalDb()
        {
            // A GUID suffix makes the message unique, so the lookup below matches only the row
            // written by this run even though the database file persists between runs.
            string message = "单元测试-" + Guid.NewGuid().ToString("N");
            SqliteUtil.Instance.InsertLog(ERelationType.user, message, "id1", EActionType.click);

            // Reads the same CaldaVel.db under FileUtil.DataPath that InsertLog writes to and
            // joins three columns with commas; the expected "user,id1,click" shows that both enums
            // are stored by name.
            using (var conn = new SQLiteConnection("Data Source=" + Path.Combine(FileUtil.DataPath, "CaldaVel.db")))
            using (var cmd = new SQLiteCommand("select relationType||','||relationId||','||actionType from cx_log where message=@m", conn))
            {
                conn.Open();
                cmd.Parameters.AddWithValue("@m", message);
                Assert.Equal("user,id1,click", cmd.ExecuteScalar());
            }
        }

        [Fact]
        public void QrCodeUtil_Create_DecodesBackToText()
        {
            string text = "http://127.0.0.1/invite?code=邀请123";
            using (Bitmap bitmap = QrCodeUtil.Create(text, 250))
            {
                Assert.Equal(250, bitmap.Width);
                // Decoding the bitmap must give back the exact text, including the non-ASCII
                // characters in the query string.
                Assert.Equal(text, new ZXing.BarcodeReader().Decode(bitmap).Text);
            }
        }

        [Fact]
        public void MultiDownloadUtil_Start_FetchesFileInRangedParts()
        {
            byte[] data = new byte[300001];
            new Random(7).NextBytes(data);
            // Binding to port 0 makes the OS pick a free port, which is released right away so the
            // HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string prefix = "http://127.0.0.1:" + port + "/";
            int ranged = 0;
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                // Accepts requests until the listener stops; GetContext then throws, and the catch
                // ends the thread.
                new Thread(() =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext ctx;
                        try { ctx = listener.GetContext(); } catch { return; }
                        ThreadPool.QueueUserWorkItem(_ =>
                        {
                            // Every request, including the first probe, must carry a Range header.
                            // Substring(6) drops "bytes=", so "bytes=0-75000" gives from 0 and to
                            // 75000 and sends a 75001-byte 206 reply.
                            string[] range = ctx.Request.Headers["Range"].Substring(6).Split('-');
                            long from = long.Parse(range[0]), to = long.Parse(range[1]);
                            // Handlers run on pool threads at the same time, so the count is
                            // bumped atomically.
                            Interlocked.Increment(ref ranged);
                            ctx.Response.StatusCode = 206;
                            ctx.Response.AddHeader("Content-Range", $"bytes {from}-{to}/{data.Length}");
                            ctx.Response.ContentLength64 = to - from + 1;
                            ctx.Response.OutputStream.Write(data, (int)from, (int)(to - from + 1));
                            ctx.Response.Close();
                        });
                    }
                }) { IsBackground = true }.Start();

                string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pptx");
                // At 300001 bytes the four parts cannot all be the same size, and the
                // byte-for-byte check below catches any gap or overlap between ranges.
                Assert.True(new MultiDownloadUtil(4, prefix + "doc.pptx", file, 20).Start(true));
                Assert.Equal(data, File.ReadAllBytes(file));
                Assert.Equal(5, ranged); // 1 次探测 + 4 段
                listener.Stop();
            }
        }

        [Fact]
        public void GraphicsUtil_CreateAvatar_WritesAvatarImage()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
            GraphicsUtil.CreateAvatar(path, "张", Color.LightGray);
            using (Image image = Image.FromFile(path))
            {
                // Only the 100 by 100 pixel size is checked, not the drawn letter or the colour.
                Assert.Equal(new Size(100, 100), image.Size);
            }
        }
    }
}
