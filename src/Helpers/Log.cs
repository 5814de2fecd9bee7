/*
 * Each call appends one line, "timestamp level/tag: message", to the file in FilePath. v, d, i and
 * e differ only in the level letter. A shared lock keeps calls within this process from writing at
 * the same time.
 */
using System;
using System.IO;

namespace RentaZo.Helpers
{
    /// <summary>
    /// Appends tagged lines to the log file that Config.InitLog sets up. Nothing is written
    /// before that.
    /// </summary>
    public static class Log
    {
        private static readonly object mLock = new object();

        public static string FilePath { get; set; }

        public static void v(string tag, string msg)
        {
            write("V", tag, msg);
        }

        public static void d(string tag, string msg)
        {
            write("D", tag, msg);
        }

        public static void i(string tag, string msg)
        {
            write("I", tag, msg);
        }

        public static void e(string tag, string msg)
        {
            write("E", tag, msg);
        }

        private static void write(string level, string tag, string msg)
        {
            if (FilePath == null)
                return;
            lock (mLock)
            {
                // AppendAllText opens and closes the file for every line and creates it if it is
                // absent; an IO failure here reaches the caller.
                File.AppendAllText(FilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + "/" + tag + ": " + msg + Environment.NewLine);
            }
        }
    }
}
