using System;
using System.IO;

namespace torvizo_player.MainWindow
{
    /// <summary>
    /// The error log: one file a run, in the logs folder beside the program.
    /// </summary>
    public static class Log
    {
        private static readonly object sync = new object();
        private static string path;

        public static void Error(string message)
        {
            lock (sync)
            {
                path ??= Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs").BuildTimestampedPath("error", "log");
                File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + message + Environment.NewLine);
            }
        }
    }
}
