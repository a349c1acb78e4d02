using CaldaVel.Entity;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using System.Timers;

namespace CaldaVel.Utils
{
    /// <summary>
    /// 本地 SQLite 库：用户操作日志（定时上传到服务器）、消息与用户缓存
    /// </summary>
    public class SqliteUtil
    {
        private static LogUtil log = new LogUtil("CaldaVel.Utils.SqliteUtil");
        /// <summary>
        /// The first Instance access runs the constructor, which creates the tables.
        /// </summary>
        private static readonly Lazy<SqliteUtil> _instance = new Lazy<SqliteUtil>(() => new SqliteUtil());
        // 日志上传间隔（毫秒）
        private const double LogUploadInterval = 5 * 60 * 1000;
        // 每次最多上传的日志条数
        private const int LogUploadSize = 500;

        private readonly object _lock = new object();
        // 同一时间只上传一批日志（定时器与退出登录可能同时触发），避免同一批重复上传
        private readonly System.Threading.SemaphoreSlim _uploadLock = new System.Threading.SemaphoreSlim(1, 1);
        private readonly string _connectionString;
        private Timer _logTimer;

        public static SqliteUtil Instance
        {
            get { return _instance.Value; }
        }

        private SqliteUtil()
        {
            _connectionString = "Data Source=" + Path.Combine(FileUtil.DataPath, "CaldaVel.db");
            ExecuteNonQuery(
                "create table if not exists cx_log(id integer primary key autoincrement, userId text, relationType text, relationId text, actionType text, message text, createdTime text);" +
                "create table if not exists cx_notice(id text primary key, userId text, status text, targetType text, docId text, content text, createdTime text);" +
                "create table if not exists cx_user(id text primary key, name text, avatar text, createdTime text);");
        }

        /// <summary>
        /// 记一条操作日志
        /// </summary>
        /// <param name="relationType">关联对象类型</param>
        /// <param name="message">内容</param>
        /// <param name="relationId">关联对象ID</param>
        /// <param name="actionType">操作类型</param>
        public void InsertLog(ERelationType relationType, string message, string relationId, EActionType actionType)
        {
            try
            {
                lock (_lock)
                {
                    using (SQLiteConnection conn = Open())
                    using (SQLiteCommand cmd = new SQLiteCommand("insert into cx_log(userId,relationType,relationId,actionType,message,createdTime) values(@userId,@relationType,@relationId,@actionType,@message,@createdTime)", conn))
                    {
                        // With no logged-in user the row is stored with an empty userId, and an
                        // upload for a logged-in user does not pick it up.
                        cmd.Parameters.AddWithValue("@userId", NetworkUtil.CurrentUser?.id ?? "");
                        cmd.Parameters.AddWithValue("@relationType", relationType.ToString());
                        cmd.Parameters.AddWithValue("@relationId", relationId ?? "");
                        cmd.Parameters.AddWithValue("@actionType", actionType.ToString());
                        cmd.Parameters.AddWithValue("@message", message);
                        // UploadLogs parses this text with ParseExact in the same format, so the
                        // two must match.
                        cmd.Parameters.AddWithValue("@createdTime", DateTime.Now.ToString(ConstUtil.SqliteDateTimeFormat));
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a logging failure never reaches the caller.
                log.Error("InsertLog", ex);
            }
        }

        /// <summary>
        /// 在一个事务里执行多条插入语句
        /// </summary>
        public void InsertValues(List<string> sqls)
        {
            try
            {
                lock (_lock)
                {
                    using (SQLiteConnection conn = Open())
                    using (SQLiteTransaction tran = conn.BeginTransaction())
                    {
                        foreach (string sql in sqls)
                        {
                            using (SQLiteCommand cmd = new SQLiteCommand(sql, conn, tran))
                            {
                                cmd.ExecuteNonQuery();
                            }
                        }
                        // If any statement throws, Commit is skipped and disposing the transaction
                        // rolls back the whole batch.
                        tran.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("InsertValues", ex);
            }
        }

        /// <summary>
        /// 登录后启动日志上传定时器
        /// </summary>
        public void InitLogTimer()
        {
            // Repeated logins keep a single timer. It fires every 300000 ms (5 minutes) on a pool
            // thread until the process ends.
            if (_logTimer != null)
            {
                return;
            }
            _logTimer = new Timer(LogUploadInterval);
            _logTimer.Elapsed += (s, e) => DealLogCache(true);
            _logTimer.AutoReset = true;
            _logTimer.Enabled = true;
        }

        /// <summary>
        /// 上传当前用户缓存的操作日志，上传成功后删除
        /// </summary>
        /// <param name="isAsync">false 时等上传结束再返回（退出登录前用）</param>
        public void DealLogCache(bool isAsync)
        {
            var user = NetworkUtil.CurrentUser;
            if (user == null)
            {
                return;
            }
            // The user is captured before starting, so a user switch mid-upload still uploads and
            // deletes the earlier user's rows.
            Task task = Task.Run(() => UploadLogs(user.id));
            if (!isAsync)
            {
                // UploadLogs runs on the thread pool through Task.Run, so its awaits do not resume
                // on the caller's context while the caller waits here.
                task.Wait();
            }
        }

        private async Task UploadLogs(string userId)
        {
            // A lock cannot wrap an await, so this semaphore makes the timer and a logout upload
            // take turns. Otherwise both could read and send the same batch.
            await _uploadLock.WaitAsync();
            try
            {
                List<CXUploadLog> logs = new List<CXUploadLog>();
                long maxId = 0;
                // The lock covers only the read and is released before the network await, so
                // InsertLog is not held up while the upload is in flight.
                lock (_lock)
                {
                    using (SQLiteConnection conn = Open())
                    using (SQLiteCommand cmd = new SQLiteCommand("select id,relationType,relationId,actionType,message,createdTime from cx_log where userId=@userId order by id limit " + LogUploadSize, conn))
                    {
                        cmd.Parameters.AddWithValue("@userId", userId);
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Rows are read in id order, so this ends as the highest id in the
                                // batch. The delete below uses it, so rows inserted during the
                                // upload keep larger ids and stay for the next run.
                                maxId = reader.GetInt64(0);
                                logs.Add(new CXUploadLog
                                {
                                    targetType = reader.GetString(1),
                                    targetId = reader.GetString(2),
                                    action = reader.GetString(3),
                                    content = reader.GetString(4),
                                    createdAt = DateTime.ParseExact(reader.GetString(5), ConstUtil.SqliteDateTimeFormat, null)
                                });
                            }
                        }
                    }
                }
                if (logs.Count == 0)
                {
                    return;
                }

                CXResponse<CXNoContent> res = await NetworkUtil.uploadLogAsync(logs);
                // On failure or a null response the rows stay and are sent again on a later run.
                // Each run sends at most 500 rows, so a larger backlog drains over several runs.
                if (res != null && res.error == null)
                {
                    lock (_lock)
                    {
                        using (SQLiteConnection conn = Open())
                        using (SQLiteCommand cmd = new SQLiteCommand("delete from cx_log where userId=@userId and id<=@maxId", conn))
                        {
                            cmd.Parameters.AddWithValue("@userId", userId);
                            cmd.Parameters.AddWithValue("@maxId", maxId);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("DealLogCache", ex);
            }
            finally
            {
                _uploadLock.Release();
            }
        }

        /// <summary>
        /// Each call opens a new connection, and the caller must dispose it.
        /// </summary>
        private SQLiteConnection Open()
        {
            SQLiteConnection conn = new SQLiteConnection(_connectionString);
            conn.Open();
            return conn;
        }

        private void ExecuteNonQuery(string sql)
        {
            lock (_lock)
            {
                using (SQLiteConnection conn = Open())
                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
