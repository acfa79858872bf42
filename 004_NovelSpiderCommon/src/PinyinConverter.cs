/*
 * Converts Chinese characters to pinyin with a table built once in the static constructor from the
 * embedded resource NovelSpider.Common.pinyin.txt. Each line holds a pinyin, a space, then its
 * characters. Each of those characters maps to that pinyin, and a character that appears on
 * several lines keeps the last one.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NovelSpider.Common
{
	/// <summary>
	/// 汉字转拼音，拼音表 data/pinyin.txt 每行是一个拼音和它的汉字
	/// </summary>
	public static class PinyinConverter
	{
		private static readonly Dictionary<char, string> Table = new Dictionary<char, string>();

		static PinyinConverter()
		{
			// If the resource is missing, the stream is null, the StreamReader constructor throws,
			// and the type can then no longer be used.
			using (Stream stream = typeof(PinyinConverter).Assembly.GetManifestResourceStream("NovelSpider.Common.pinyin.txt"))
			using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					string[] parts = line.Split(' ');
					// A line without a space has no parts[1] and throws during type
					// initialisation.
					foreach (char c in parts[1])
					{
						Table[c] = parts[0];
					}
				}
			}
		}

		/// <summary>
		/// 每个汉字换成不带声调的小写拼音并连在一起，其他字符不变
		/// </summary>
		public static string Convert4Hz2Py(string text)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in text ?? "")
			{
				string py;
				sb.Append(Table.TryGetValue(c, out py) ? py : c.ToString());
			}
			return sb.ToString();
		}
	}
}
