/*
 * Removes everything stored for one novel and writes its chapters through WriteChapter. ClearNovel
 * may first fill the novel's pinyin fields from a database row, then runs a command whose text
 * holds PutID/10000 rounded up, and deletes the HTML, text and attachment directories and the full
 * and zip files found under PutID/1000 and PutID. The two CreateChapter overloads differ only in
 * which chapter they pass on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using MySql.Data.MySqlClient;
using NovelSpider.Entity;
using NovelSpider.Local.Torrivel;
using NovelSpider.Config;
using NovelSpider.Common;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using NovelSpider.Local;
using Newtonsoft.Json.Linq;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
namespace NovelSpider.Local.Torrivel
{
	public partial class LocalProvider : ILocalProvider
	{
		private static ProgressBar progressBar;
		private List<string> linkTitles;
		public LocalProvider()
		{
			linkTitles = new List<string>();
			Config.LoadConfig();
			SpiderException.Debug(StringTable.StringLookup.BRdncZACa(10000));
		}
		public void ClearNovel(NovelInfo info)
		{
			float num;
			float num2;
			string text;
			string cmdText;
			string text2;
			string path;
			string path2;
			// The pinyin is read only when the base config option and the feature list both match
			// and PinYin is still empty; only the first returned row is used.
			if (Configs.BaseConfig.NumOrPinyin == StringTable.StringLookup.BRdncZACa(10046) && Configs.HaveFunction.IndexOf(StringTable.StringLookup.BRdncZACa(10058)) >= 0 && info.PinYin == "")
			{
				string text3 = StringTable.StringLookup.BRdncZACa(10080) + info.PutID.ToString() + StringTable.StringLookup.BRdncZACa(732);
				MySqlDataReader reader = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, text3, null);
				if (reader.Read())
				{
					info.PinYin = reader[StringTable.StringLookup.BRdncZACa(10254)].ToString();
				}
				if (info.PinYin != null && info.PinYin != "")
				{
					// PinYinSan keeps the first three characters, so "abcdef" gives "abc" and "ab"
					// stays "ab".
					info.PinYinSan = (info.PinYin.Length >= 3 ? info.PinYin.Substring(0, 3) : info.PinYin).ToString();
				}
				reader.Close();
			}
			// The ceiling of PutID/10000 goes into the command text: PutID 12345 gives 1.2345,
			// then 2; PutID 10000 gives exactly 1.
			num = (float)info.PutID;
			num2 = num / 10000f;
			text = Math.Ceiling(Convert.ToDecimal(num2)).ToString();
			cmdText = string.Concat(new string[]
			{
				StringTable.StringLookup.BRdncZACa(10280),
				text,
				StringTable.StringLookup.BRdncZACa(10358),
				info.PutID.ToString()
			});
			MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, cmdText, null);
			// The HTML directory is removed only when both pinyin values are non-empty, because
			// the directory template is filled with them.
			if (info.PinYinSan != null && info.PinYin != null && info.PinYinSan != "" && info.PinYin != "")
			{
				// Integer division groups ids by thousands: 12345 gives 12.
				int num3 = info.PutID / 1000;
				string text4 = Config.HtmlDir + StringTable.StringLookup.BRdncZACa(10402) + Configs.BaseConfig.NumOrPinyinDir.Replace(StringTable.StringLookup.BRdncZACa(10408), num3.ToString()).Replace(StringTable.StringLookup.BRdncZACa(10440), info.PutID.ToString()).Replace(StringTable.StringLookup.BRdncZACa(10462), info.PinYinSan.ToString()).Replace(StringTable.StringLookup.BRdncZACa(10486), info.PinYin.ToString());
				if (Directory.Exists(text4))
				{
					Directory.Delete(text4, true);
				}
			}
			string path6 = Config.TxtDir + StringTable.StringLookup.BRdncZACa(10402) + (info.PutID / 1000).ToString() + StringTable.StringLookup.BRdncZACa(10402) + info.PutID.ToString();
			if (Directory.Exists(path6))
			{
				Directory.Delete(path6, true);
			}
			text2 = Config.AttachDir + StringTable.StringLookup.BRdncZACa(10402) + (info.PutID / 1000).ToString() + StringTable.StringLookup.BRdncZACa(10402) + info.PutID.ToString();
			if (Directory.Exists(text2))
			{
				Directory.Delete(text2, true);
			}
			// The file name is PutID followed by the value stored in JieqiArticleConfigs under a
			// lookup key.
			path = Config.FullDir + StringTable.StringLookup.BRdncZACa(10402) + (info.PutID / 1000).ToString() + StringTable.StringLookup.BRdncZACa(10402) + info.PutID.ToString() + Config.JieqiArticleConfigs[StringTable.StringLookup.BRdncZACa(10506)].ToString();
			if (File.Exists(path))
			{
				File.Delete(path);
			}
			path2 = Config.ZipDir + StringTable.StringLookup.BRdncZACa(10402) + (info.PutID / 1000).ToString() + StringTable.StringLookup.BRdncZACa(10402) + info.PutID.ToString() + StringTable.StringLookup.BRdncZACa(10526);
			if (File.Exists(path2))
			{
				File.Delete(path2);
				// This second command runs only when the zip file existed and was deleted.
				string cmdText2 = StringTable.StringLookup.BRdncZACa(10538) + info.PutID.ToString();
				MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, cmdText2, null);
			}
		}
		public void CreateChapter(NovelInfo novel)
		{
			// The novel's LastChapter is written, with the same true flag as the other overload.
			this.WriteChapter(novel, novel.LastChapter, true);
		}
		public void CreateChapter(NovelInfo novel, ChapterInfo chapter)
		{
			this.WriteChapter(novel, chapter, true);
		}
	}
}
