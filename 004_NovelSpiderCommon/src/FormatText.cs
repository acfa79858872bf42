/*
 * Text and time helpers used when chapters are stored and published. Times are whole Unix seconds
 * counted from a UTC epoch and converted from and to local time. The text helpers lay out
 * paragraphs, add the configured site mark, mask configured words, check a chapter name against a
 * list, and build pinyin initials through PinyinConverter. TextMark and Badwords read
 * Configs.BaseConfig, so the settings must be loaded first.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using NovelSpider.Config;
using NovelSpider.Entity;

namespace NovelSpider.Common
{
	/// <summary>
	/// 文本、时间格式处理
	/// </summary>
	public static class FormatText
	{
		private static readonly DateTime UnixStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// 当前时间的 Unix 秒数
		/// </summary>
		public static int GetNow()
		{
			return GetTime(DateTime.Now);
		}

		/// <summary>
		/// Unix 秒数转本地时间
		/// </summary>
		public static DateTime GetTime(long seconds)
		{
			return UnixStart.AddSeconds(seconds).ToLocalTime();
		}

		/// <summary>
		/// 本地时间转 Unix 秒数
		/// </summary>
		public static int GetTime(DateTime time)
		{
			// The int cast drops fractions of a second. Times more than about 68 years from 1970
			// do not fit in an int.
			return (int)(time.ToUniversalTime() - UnixStart).TotalSeconds;
		}

		/// <summary>
		/// 排版：每段一行，去掉首尾空格，段首缩进两个全角空格，去掉空行
		/// </summary>
		public static string Typesetting(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return "";
			}
			// br and p tags are turned into line breaks first, so HTML paragraphs and plain-text
			// lines are split the same way.
			text = Regex.Replace(text, @"<br\s*/?>|</?p[^>]*>", "\n", RegexOptions.IgnoreCase);
			StringBuilder sb = new StringBuilder();
			foreach (string line in text.Replace("\r", "\n").Split('\n'))
			{
				// Example: " Hello " becomes "Hello" and is written as two ideographic spaces
				// followed by Hello. Lines that are blank after trimming are dropped.
				string paragraph = line.Trim(' ', '\t', '\u3000');
				if (paragraph.Length > 0)
				{
					// A separator goes only between paragraphs, so the result has no trailing line
					// break.
					sb.Append(sb.Length > 0 ? "\r\n" : "").Append("\u3000\u3000").Append(paragraph);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// 章节内容加上本站标记
		/// </summary>
		public static ChapterInfo TextMark(ChapterInfo chapter)
		{
			string mark = Configs.BaseConfig.TextMarkContent;
			if (!string.IsNullOrEmpty(mark) && chapter.ChapterText != null)
			{
				chapter.ChapterText = chapter.ChapterText + "\r\n" + mark;
			}
			return chapter;
		}

		/// <summary>
		/// 屏蔽敏感词，每个词换成同样长度的 *
		/// </summary>
		public static string Badwords(string text)
		{
			string words = Configs.BaseConfig.Badwords;
			if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(words))
			{
				return text;
			}
			foreach (string word in words.Split(new[] { '|', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				// Words are replaced in list order. With "ab|abc", the text "abc" becomes "**c",
				// and "abc" then no longer matches.
				text = text.Replace(word, new string('*', word.Length));
			}
			return text;
		}

		/// <summary>
		/// 章节名（去掉空格）为空或已在全角空格分隔的名称列表中时返回 true
		/// </summary>
		public static bool CompareToChapter(string names, string name)
		{
			// Both kinds of space are removed from the name, but only ordinary spaces are removed
			// from list items, because ideographic spaces separate the items.
			name = (name ?? "").Replace(" ", "").Replace("\u3000", "");
			if (name.Length == 0)
			{
				return true;
			}
			foreach (string item in (names ?? "").Split('\u3000'))
			{
				if (item.Replace(" ", "") == name)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 取每个汉字拼音的首字母，其他字符不变
		/// </summary>
		public static string ToChineseSpell(string text)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in text ?? "")
			{
				string py = PinyinConverter.Convert4Hz2Py(c.ToString());
				// Example: a character that the table maps to zhong gives z. A character not in
				// the table comes back unchanged, so it is appended as it is.
				sb.Append(py.Length > 0 ? py[0] : c);
			}
			return sb.ToString();
		}
	}
}
