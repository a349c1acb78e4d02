/*
 * Wraps an NLog logger with Info and Error methods. The static constructor runs once, before the
 * first LogUtil is created. Only when no NLog configuration is present, it sets up a daily UTF-8
 * file in the data folder's logs directory that records Info through Fatal. Each instance is bound
 * to a logger named by the caller or, by default, after the class that created it.
 */
using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.Diagnostics;
using System.IO;

namespace CaldaVel.Utils
{
    /// <summary>
    /// 日志工具（NLog），按名称取日志记录器
    /// </summary>
    public class LogUtil
    {
        private readonly Logger _logger;

        static LogUtil()
        {
            // 没有 NLog.config 时，写入插件数据目录下的 logs 文件夹
            if (LogManager.Configuration == null)
            {
                var config = new LoggingConfiguration();
                var file = new FileTarget("file")
                {
                    FileName = Path.Combine(FileUtil.DataPath, "logs", "${shortdate}.log"),
                    Layout = "${longdate} ${level:uppercase=true} ${logger} ${message} ${exception:format=tostring}",
                    Encoding = System.Text.Encoding.UTF8
                };
                // Debug and Trace messages are dropped by this rule.
                config.AddRule(LogLevel.Info, LogLevel.Fatal, file);
                LogManager.Configuration = config;
            }
        }

        /// <param name="name">日志名称，不填时取创建它的类的全名</param>
        public LogUtil(string name = null)
        {
            if (string.IsNullOrEmpty(name))
            {
                // StackFrame(1) is the method that called this constructor, so new LogUtil()
                // inside a class names the logger after that class; if the type cannot be
                // resolved, the name falls back to CaldaVel.
                name = new StackFrame(1).GetMethod()?.DeclaringType?.FullName ?? "CaldaVel";
            }
            _logger = LogManager.GetLogger(name);
        }

        public void Info(string message)
        {
            _logger.Info(message);
        }

        public void Error(string message, Exception ex)
        {
            // The exception is passed as NLog's exception argument, so the layout's exception
            // renderer writes its full ToString output.
            _logger.Error(ex, message);
        }
    }
}
