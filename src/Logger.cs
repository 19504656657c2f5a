/*
 * Static logging facade over log4net with two named loggers. Warnings, errors and fatal entries go
 * to the ErrorAppender logger; debug and info entries go to the DebugAppender logger. The static
 * constructor configures log4net from l4n.config and watches the file, so the first use of any
 * member triggers setup, and later edits to the file take effect while the app runs.
 */
using System;
using System.IO;
using System.Text;
using log4net;
using log4net.Config;

namespace EVMETOR.Food.Tools
{
    public static class Logger
    {
        public static readonly ILog _errorlogger;
        public static readonly ILog _debugLogger;
        

        static Logger()
        {
            _errorlogger = LogManager.GetLogger("ErrorAppender");
            _debugLogger = LogManager.GetLogger("DebugAppender");
            
            // A relative path, so it resolves against the process's current directory rather than
            // the executable's folder.
            var file = new FileInfo("l4n.config");
            XmlConfigurator.ConfigureAndWatch(file);
        }

        public static void Warn(string msg, Exception ex = null)
        {
            _errorlogger.Warn(msg, ex);
        }

        public static void Error(string msg, Exception ex = null)
        {
            _errorlogger.Error(msg, ex);
        }

        /// <summary>
        /// Takes the exception first so a caller can log an exception with no message.
        /// </summary>
        public static void Error(Exception ex, string msg = "")
        {
            _errorlogger.Error(msg, ex);
        }

        /// <summary>
        /// 记录致命异常
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="msg"></param>
        public static void Fatal(Exception ex, string msg = "")
        {
            _errorlogger.Fatal(msg, ex);
        }

        public static void Debug(string msg, Exception ex = null)
        {
            _debugLogger.Debug(msg, ex);
        }

        public static void Info(string msg)
        {
            _debugLogger.Info(msg);
        }

        public static void LogByte(string msg, byte[] bts)
        {
            var s = new StringBuilder();
            s.Append(msg);
            // Writes each byte in decimal followed by a comma, e.g. msg "rx:" with bytes {1, 255}
            // gives "rx:1,255,".
            foreach (var b in bts)
            {
                s.Append(b);
                s.Append(",");
            }
            Debug(s.ToString());
        }
    }
}
