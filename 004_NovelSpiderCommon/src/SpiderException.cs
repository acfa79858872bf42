/*
 * Appends timestamped lines to spider.log in the program directory, tagged as debug, error or
 * empty chapter. A lock keeps writes from different threads in this process one at a time. LogFile
 * is a public field, so the target file can be changed.
 */
using System;
using System.IO;
using NovelSpider.Entity;

namespace NovelSpider.Common
{
	/// <summary>
	/// 运行日志，每条消息写一行到程序目录下的 spider.log
	/// </summary>
	public static class SpiderException
	{
		private static readonly object LogLock = new object();

		public static string LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "spider.log");

		public static void Debug(string message)
		{
			Write("调试", message);
		}

		public static void Show(string message, NovelInfo novel, bool flag, string path)
		{
			Write("错误", message + "　小说：" + (novel == null ? "" : novel.Name) + "　" + path);
		}

		public static void EmptyTXT(string name, int novelId, string chapterName, int chapterId)
		{
			Write("空章节", name + "(" + novelId + ")　" + chapterName + "(" + chapterId + ")");
		}

		private static void Write(string kind, string message)
		{
			lock (LogLock)
			{
				// Each line holds the local time to the second, the kind in brackets, then the
				// message.
				File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + kind + "] " + message + Environment.NewLine);
			}
		}
	}
}
