/*
 * Writes crawled novel data into a MySQL content schema and mirrors chapter text to disk. Chapter
 * rows live in a table named dxb_children_ plus the book id divided by 10000 and rounded up, book
 * rows live in dxb_paper, and chapter text goes to .txt files under Config.TxtDir. UpdateNovel
 * rewrites selected book columns, can save a cover image and rename a chapter, and then may hand a
 * URL built from BaseConfig.StrBaiduPushURL to BaiduPush. BaiduPush runs only if IsInBaiduPushList
 * accepts the book. It posts that URL to Baidu's link submission endpoint and tracks the results
 * in a local SQLite file.
 */
using NovelSpider.Config;
using static NovelSpider.Config.Configs;
using NovelSpider.Entity;
using MySql.Data.MySqlClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace NovelSpider.Local.Torrivel
{
	public partial class LocalProvider : ILocalProvider
	{
		/// <summary>
		/// Returns the same object unchanged; no reordering happens here.
		/// </summary>
		public NovelInfo Sort(NovelInfo novelInfo_0)
		{
			return novelInfo_0;
		}

		public void UpdateChapter(NovelInfo novelInfo_0, ReplaceConfigInfo replaceConfigInfo_0)
		{
			// Picks the chapter table suffix: PutID 25431 gives 2.5431, rounded up to 3, so
			// dxb_children_3. Ids 1 to 10000 map to 1.
			string num = Math.Ceiling((double)(novelInfo_0.PutID / 10000f)).ToString();
			string strSql;
			string directoryName;
			StreamWriter streamWriter;
			// Title and post time are rewritten only when the replace config asks for it. The text
			// file below is written either way.
			if (replaceConfigInfo_0.UpdateChapterName)
			{
				strSql = "UPDATE [dxb_children_" + num + "] SET [sTitle]=@sTitle,[PostTime]=@PostTime WHERE [sID]='" + novelInfo_0.PutID + "' AND [id]=" + novelInfo_0.LastChapter.PutID;
				MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, strSql, new MySqlParameter[]
				{
					new MySqlParameter("@sTitle", novelInfo_0.LastChapter.ChapterName ?? ""),
					new MySqlParameter("@PostTime", Common.FormatText.GetTime(novelInfo_0.LastChapter.LastTime).ToString())
				});
			}
			// TextMark returns a chapter that replaces LastChapter, so the steps below work on the
			// marked copy.
			if (BaseConfig.TextMarkOfData)
			{
				novelInfo_0.LastChapter = Common.FormatText.TextMark(novelInfo_0.LastChapter);
			}
			novelInfo_0.LastChapter.ChapterText = Common.FormatText.Typesetting(novelInfo_0.LastChapter.ChapterText);
			novelInfo_0.LastChapter.ChapterText = novelInfo_0.LastChapter.ChapterText.Replace("ˉ", "，");
			Common.SpiderException.Debug("出错~~~~~~~~~");
			// Trim also strips leading full-width spaces. A text longer than 300 characters
			// therefore always gets the two full-width-space indent added below, and a shorter one
			// gets none.
			novelInfo_0.LastChapter.ChapterText = novelInfo_0.LastChapter.ChapterText.Trim();
			if (novelInfo_0.LastChapter.ChapterText.Length > 300 && !novelInfo_0.LastChapter.ChapterText.StartsWith("　　"))
			{
				novelInfo_0.LastChapter.ChapterText = "　　" + novelInfo_0.LastChapter.ChapterText;
			}
			// The folder uses integer division by 1000, not the 10000 table bucket. Book 25431
			// writes to TxtDir\25\25431.
			directoryName = Config.TxtDir + "\\" + novelInfo_0.PutID / 1000 + "\\" + novelInfo_0.PutID;
			if (!Directory.Exists(directoryName))
			{
				Directory.CreateDirectory(directoryName);
			}
			// The file is named after the chapter id and is overwritten, not appended to. It is
			// written in the system default ANSI encoding.
			streamWriter = new StreamWriter(directoryName + "\\" + novelInfo_0.LastChapter.PutID + ".txt", false, Encoding.Default);
			streamWriter.Write(novelInfo_0.LastChapter.ChapterText);
			streamWriter.Close();
		}

		/// <summary>
		/// Returns two values: [0] is the id of this book's row at position int_1, or 0 if none; [1]
		/// is the id of this book's row at position int_0 before the move, or -1.
		/// </summary>
		public int[] UpdateChapterOrder(NovelInfo novelInfo_0, int int_0, int int_1)
		{
			int[] array = new int[2];
			// Uses the same table bucket as UpdateChapter, so both methods address the same
			// dxb_children_N table for a given book.
			string num = Math.Ceiling((double)(novelInfo_0.PutID / 10000f)).ToString();
			string text = "SELECT [id] FROM [dxb_children_" + num + "] WHERE [xh]=" + int_1 + " AND [sID]='" + novelInfo_0.PutID + "'";
			MySqlDataReader mySqlDataReader = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, text, null);
			if (mySqlDataReader.Read())
			{
				array[0] = Convert.ToInt32(mySqlDataReader["id"].ToString());
				// The move of the row at int_1 to position int_0 is only prepared here. It runs at
				// the end of the method, so the second lookup still sees the row that sat at int_0
				// before the move.
				text = "UPDATE [dxb_children_" + num + "] SET [xh]=" + int_0 + " WHERE [sID]='" + novelInfo_0.PutID + "' AND [id]=" + array[0];
			}
			else
			{
				array[0] = 0;
			}
			mySqlDataReader.Close();
			// The row found here is not moved by this method. The caller receives its id in the
			// second slot.
			string strSql = "SELECT [id] FROM [dxb_children_" + num + "] WHERE [xh]=" + int_0 + " AND [sID]='" + novelInfo_0.PutID + "'";
			object obj = MySqlHelper.ExecuteScalar(MySqlHelper.ConnectionString, CommandType.Text, strSql, null);
			if (obj != DBNull.Value)
			{
				array[1] = Convert.ToInt32(obj);
			}
			else
			{
				array[1] = -1;
			}
			// If no row was at int_1, text still holds the first SELECT, so this call changes no
			// data.
			MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, text, null);
			return array;
		}

		public void UpdateLastChapter(NovelInfo novelInfo_0)
		{
			string num = Math.Ceiling((double)(novelInfo_0.PutID / 10000f)).ToString();
			// CMS versions below 1.8 link chapters by [sId]; later ones link them by
			// [sTitle_english] and also record [End_Child].
			string text = (BaseConfig.CmsVersionNumber < 1.8) ? ("SELECT p.[End_Paper],c.* FROM [dxb_paper] p,[dxb_children_" + num + "] c WHERE c.[sId]=p.[sId] AND c.[id]=p.[End_Paper] AND p.[sId]='" + novelInfo_0.PutID + "'") : ("SELECT p.[End_Paper],c.* FROM [dxb_paper] p,[dxb_children_" + num + "] c WHERE c.[sID]=p.[sTitle_english] AND c.[id]=p.[End_Paper] AND p.[sTitle_english]='" + novelInfo_0.PutID + "'");
			// The join reads the chapter that the book row's End_Paper currently points to.
			MySqlDataReader mySqlDataReader = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, text, null);
			MySqlParameter[] parameters = null;
			if (mySqlDataReader.Read())
			{
				// Copies that chapter's sTitle and PostTime into the book row and stamps TrueTime
				// with the current time. From version 1.8 on, it also stores the chapter's xh in
				// End_Child. End_Paper is set to the id it was joined on.
				text = ((BaseConfig.CmsVersionNumber < 1.8) ? ("UPDATE [dxb_paper] SET [TrueTime]=" + Common.FormatText.GetNow() + ",[sEnd_Paper]=@sEnd_Paper,[datetime]=@datetime,[End_Paper]=" + mySqlDataReader["id"] + " WHERE [id]=" + novelInfo_0.PutID) : ("UPDATE [dxb_paper] SET [TrueTime]=" + Common.FormatText.GetNow() + ",[sEnd_Paper]=@sEnd_Paper,[datetime]=@datetime,[End_Child]=" + mySqlDataReader["xh"] + ",[End_Paper]=" + mySqlDataReader["id"] + " WHERE [id]=" + novelInfo_0.PutID));
				parameters = new MySqlParameter[]
				{
					new MySqlParameter("@sEnd_Paper", mySqlDataReader["sTitle"]),
					new MySqlParameter("@datetime", mySqlDataReader["PostTime"])
				};
			}
			mySqlDataReader.Close();
			// With no matching row, text is still the SELECT and parameters stay null, so nothing
			// is updated.
			MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, text, parameters);
		}

		/// <summary>
		/// This overload does nothing.
		/// </summary>
		public void UpdateLastChapter(NovelInfo novelInfo_0, ChapterInfo chapterInfo_0)
		{
		}

		public void UpdateNovel(NovelInfo novelInfo_0, bool bool_0, bool bool_1, bool bool_2, bool bool_3, bool bool_4, bool bool_5, bool bool_6)
		{
			// Without a chapter to revise, the book id is looked up by exact title and author. If
			// no row matches, the method returns before writing anything. With ReviseChapter set,
			// the incoming PutID is used as given.
			if (novelInfo_0.ReviseChapter == null)
			{
				string strSql = "SELECT [id] FROM [dxb_paper] WHERE [bTitle]=@bTitle AND [xAuthor]=@xAuthor";
				object obj = MySqlHelper.ExecuteScalar(MySqlHelper.ConnectionString, CommandType.Text, strSql, new MySqlParameter[]
				{
					new MySqlParameter("@bTitle", novelInfo_0.Name ?? ""),
					new MySqlParameter("@xAuthor", novelInfo_0.Author ?? "")
				});
				if (obj == DBNull.Value)
				{
					return;
				}
				novelInfo_0.PutID = Convert.ToInt32(obj);
			}
			int num = 0;
			// The cover is saved as ImageDir\25\25431\25431.jpg for book 25431, but only when
			// Degree is not 1. The image is disposed after saving. num records whether a file was
			// written.
			if (novelInfo_0.Degree != 1 && bool_5 && novelInfo_0.Cover != null)
			{
				string text = Config.ImageDir + "\\" + novelInfo_0.PutID / 1000 + "\\" + novelInfo_0.PutID;
				if (!Directory.Exists(text))
				{
					Directory.CreateDirectory(text);
				}
				novelInfo_0.Cover.Save(Path.GetFullPath(text + "\\" + novelInfo_0.PutID + ".jpg"), ImageFormat.Jpeg);
				novelInfo_0.Cover.Dispose();
				num = 1;
			}
			List<MySqlParameter> list = new List<MySqlParameter>();
			// The title is always written. Each later column is appended only when its flag is set
			// and, where checked, its value is non-null. Values go in as parameters, except the
			// category id and iPics, which are inlined.
			string text2 = "UPDATE [dxb_paper] SET [bTitle]=@bTitle";
			list.Add(new MySqlParameter("@bTitle", novelInfo_0.Name ?? ""));
			if (novelInfo_0.Author != null && bool_0)
			{
				text2 = text2 + ",[xAuthor]=@xAuthor";
				list.Add(new MySqlParameter("@xAuthor", novelInfo_0.Author.ToString()));
			}
			if (novelInfo_0.MIntro != null && bool_1)
			{
				text2 = text2 + ",[sIntro]=@sIntro";
				list.Add(new MySqlParameter("@sIntro", novelInfo_0.MIntro.ToString()));
			}
			if (novelInfo_0.LagerSort != null && bool_3)
			{
				// Writes the new category id into the row and also copies MLagerSortID and
				// MLagerSort over the object's current category, so the caller sees the new one.
				text2 = text2 + ",[tLarge]='" + novelInfo_0.MLagerSortID + "'";
				novelInfo_0.LagerSortID = novelInfo_0.MLagerSortID;
				novelInfo_0.LagerSort = novelInfo_0.MLagerSort;
			}
			if (bool_2)
			{
				text2 = text2 + ",[tState]=@tState";
				// The state column takes MDegree as text, with no null check on the value.
				list.Add(new MySqlParameter("@tState", novelInfo_0.MDegree.ToString()));
			}
			if (novelInfo_0.Keyword != null && bool_6)
			{
				text2 = text2 + ",[sTags]=@sTags";
				list.Add(new MySqlParameter("@sTags", novelInfo_0.Keyword.ToString()));
			}
			if (novelInfo_0.Cover != null && bool_5)
			{
				// Worked case: if Degree is 1 and the cover flag is set with a cover present, no
				// file was saved, num stays 0, and iPics is written as '0'.
				text2 = text2 + ",[iPics]='" + num + "'";
			}
			text2 = text2 + " WHERE [Id]='" + novelInfo_0.PutID + "'";
			MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, text2, list.ToArray());
			if (novelInfo_0.ReviseChapter != null)
			{
				string num2 = Math.Ceiling((double)(novelInfo_0.PutID / 10000f)).ToString();
				// The chapter is matched by id alone in the bucket table of this book. The new
				// title is passed as a parameter.
				string strSql2 = "UPDATE [dxb_children_" + num2 + "] SET [sTitle]=@sTitle WHERE [id]='" + novelInfo_0.ReviseChapterID + "'";
				MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, strSql2, new MySqlParameter[]
				{
					new MySqlParameter("@sTitle", novelInfo_0.ReviseChapter)
				});
				// WriteChapter receives a ChapterInfo that carries only the revised chapter's id.
				WriteChapter(novelInfo_0, new ChapterInfo
				{
					PutID = novelInfo_0.ReviseChapterID
				}, true);
			}
			// The push URL uses LastChapter.PutID, so LastChapter must be set whenever the book
			// qualifies.
			if (IsInBaiduPushList(novelInfo_0))
			{
				string strBaiduPushURL = BaseConfig.StrBaiduPushURL;
				string pinYin = novelInfo_0.PinYin;
				string chapterId = novelInfo_0.LastChapter.PutID.ToString();
				string bookId = novelInfo_0.PutID.ToString();
				// Placeholders: {cid} is the latest chapter ID, {bid} the book ID, {page} the book
				// ID divided by 1000 (25431 gives 25), {py} the pinyin and {py_h} its first three
				// characters (the whole pinyin when it is shorter).
				BaiduPush(strBaiduPushURL.Replace("{cid}", chapterId).Replace("{py}", pinYin.ToString()).Replace("{py_h}", pinYin.Substring(0, Math.Min(3, pinYin.Length)).ToString()).Replace("{bid}", bookId).Replace("{page}", Convert.ToInt32(int.Parse(bookId) / 1000).ToString()));
			}
		}

		/// <summary>
		/// Posts one URL as the plain-text request body. It does this only when pushing is enabled
		/// and both the domain and the token are non-empty. Daily state is kept in bdpush.sqlite
		/// beside the executable. Any exception, from the database, the network or the JSON
		/// parsing, is swallowed and nothing is recorded.
		/// </summary>
		public static void BaiduPush(string urlNovelPush)
		{
			try
			{
				if (BaseConfig.IsEnableBaiduPush)
				{
					string strBaiduPushDomain = BaseConfig.StrBaiduPushDomain;
					string strBaiduPushToken = BaseConfig.StrBaiduPushToken;
					if (strBaiduPushDomain.Length != 0 && strBaiduPushToken.Length != 0)
					{
						// flag means an earlier result row exists. flag2 means the newest row
						// marked an earlier day, so a fresh row is inserted after this push.
						bool flag = false;
						FileInfo fileInfo = new FileInfo(Application.StartupPath + "\\bdpush.sqlite");
						string connStr = "Data Source=" + fileInfo.FullName;
						bool flag2 = false;
						if (!fileInfo.Exists)
						{
							SQLiteConnection.CreateFile(fileInfo.FullName);
							string strSql = "CREATE TABLE [push_success] (  [id] INTEGER NOT NULL,  [success] INTEGER  NOT NULL,  [not_same_host] INTEGER  NULL,  [not_valid] INTEGER  NULL,  [remain] INTEGER  NULL,  [discard] INTEGER  NULL,  [json] text,  [date] TimeStamp  NULL,  PRIMARY KEY ([id]) )";
							Common.SQLiteHelper.ExecuteNonQuery(connStr, strSql, null);
						}
						else
						{
							string strSql2 = "SELECT [id],[not_valid],[date] FROM [push_success] ORDER BY [id] DESC  LIMIT 1";
							DataSet dataSet = Common.SQLiteHelper.ExecuteDataset(connStr, strSql2);
							if (dataSet != null && dataSet.Tables[0].Rows.Count >= 1)
							{
								flag = true;
								string text = dataSet.Tables[0].Rows[0]["id"].ToString();
								// The newest row's id is read here. An id of 0 or less dated today
								// ends the call without posting. The same id with an earlier date
								// sets flag2.
								if (int.Parse(text) <= 0)
								{
									if (DateTime.Parse(dataSet.Tables[0].Rows[0]["date"].ToString()).Date == DateTime.Now.Date)
									{
										return;
									}
									flag2 = true;
								}
							}
						}
						string requestUriString = "http://data.zz.baidu.com/urls?site=" + strBaiduPushDomain + "&token=" + strBaiduPushToken;
						byte[] bytes = Encoding.UTF8.GetBytes(urlNovelPush);
						HttpWebRequest httpWebRequest = WebRequest.Create(requestUriString) as HttpWebRequest;
						httpWebRequest.Method = "POST";
						httpWebRequest.KeepAlive = false;
						httpWebRequest.AllowAutoRedirect = true;
						httpWebRequest.ContentType = "text/plain";
						httpWebRequest.UserAgent = "curl/7.12.1";
						httpWebRequest.ContentLength = (long)bytes.Length;
						Stream requestStream = httpWebRequest.GetRequestStream();
						requestStream.Write(bytes, 0, bytes.Length);
						requestStream.Close();
						HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse;
						Stream responseStream = httpWebResponse.GetResponseStream();
						StreamReader streamReader = new StreamReader(responseStream, Encoding.GetEncoding("UTF-8"));
						string s = streamReader.ReadToEnd();
						string value = s;
						streamReader.Close();
						// The response must contain success and not_valid. If either is missing or
						// not an integer, an exception is thrown, the outer catch drops it, and
						// nothing is written.
						JObject jObject = (JObject)JsonConvert.DeserializeObject(value);
						int num = int.Parse(jObject["success"].ToString());
						int num2 = int.Parse(jObject["not_valid"].ToString());
						if (!flag)
						{
							// Only the date part is compared later.
							string strSql3 = "INSERT INTO [push_success] (success,not_valid,date) VALUES (" + num + "," + num2 + ",'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "')";
							Common.SQLiteHelper.ExecuteNonQuery(connStr, strSql3, null);
						}
						else
						{
							string strSql4 = "";
							if (!flag2)
							{
								// This UPDATE has no WHERE clause, so it rewrites not_valid and
								// date on every row in push_success.
								strSql4 = "UPDATE [push_success] SET [not_valid]=" + num2 + ",date='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'";
							}
							else
							{
								// A new row starts with success 0 and keeps only the not_valid
								// count from this response.
								strSql4 = "INSERT INTO [push_success] (success,not_valid,date) VALUES (0," + num2 + ",'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "')";
							}
							Common.SQLiteHelper.ExecuteNonQuery(connStr, strSql4, null);
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Returns true only if the book's id is among the first IntBaiduPushNum dxb_paper rows of
		/// the configured ranking. With a limit of 50, the book must be one of those 50 ids.
		/// Disabled pushing, an empty domain or token, or a failed query all give false.
		/// </summary>
		private bool IsInBaiduPushList(NovelInfo o)
		{
			bool result;
			if (!BaseConfig.IsEnableBaiduPush)
			{
				result = false;
			}
			else
			{
				string strBaiduPushDomain = BaseConfig.StrBaiduPushDomain;
				string strBaiduPushToken = BaseConfig.StrBaiduPushToken;
				if (strBaiduPushDomain.Length == 0 || strBaiduPushToken.Length == 0)
				{
					result = false;
				}
				else
				{
					int intBaiduPushNum = BaseConfig.IntBaiduPushNum;
					// The default ranking takes the newest ids and skips rows whose iXieJing is 1.
					string text = "SELECT [id],[sid],[sTags] FROM [dxb_paper] WHERE [iXieJing]!=1 ORDER BY [id] DESC LIMIT " + intBaiduPushNum;
					if (BaseConfig.TuijianType != null)
					{
						// Each recognized label swaps in a filter that requires a non-zero view or
						// vote column, together with an ordering. An unrecognized label keeps the
						// default query.
						switch (BaseConfig.TuijianType)
						{
						case "本月更新":
							text = "SELECT [id],[sid],[sTags] FROM [dxb_paper] WHERE [iXieJing]!=1  AND [PageView1]!=0  ORDER BY [id] DESC LIMIT " + intBaiduPushNum;
							break;
						case "总收藏":
							text = "SELECT [id],[sid],[sTags] FROM [dxb_paper] WHERE [iXieJing]!=1  AND [PageView1]!=0  ORDER BY [PageView3] DESC LIMIT " + intBaiduPushNum;
							break;
						case "总推荐":
							text = "SELECT [id],[sid],[sTags] FROM [dxb_paper] WHERE [iXieJing]!=1  AND [PageView4]!=0  ORDER BY [PageView4] DESC LIMIT " + intBaiduPushNum;
							break;
						case "月推荐":
							text = "SELECT [id],[sid],[sTags] FROM [dxb_paper] WHERE [iXieJing]!=1  AND [PageView4]!=0  ORDER BY [PageView1] DESC LIMIT " + intBaiduPushNum;
							break;
						case "总人气":
							text = "SELECT [id],[sid],[sTags] FROM [dxb_paper] WHERE [iXieJing]!=1  AND [PageView]!=0  ORDER BY [PageView] DESC LIMIT " + intBaiduPushNum;
							break;
						case "周人气":
							text = "SELECT [id],[sid],[sTags] FROM [dxb_paper] WHERE [iXieJing]!=1  AND [PageView2]!=0  ORDER BY [PageView2] DESC LIMIT " + intBaiduPushNum;
							break;
						case "月人气":
							text = "SELECT [id],[sid],[sTags] FROM [dxb_paper] WHERE [iXieJing]!=1  AND [PageView1]!=0  ORDER BY [PageView1] DESC LIMIT " + intBaiduPushNum;
							break;
						}
					}
					MySqlDataReader mySqlDataReader = null;
					try
					{
						mySqlDataReader = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, text, null);
						ArrayList arrayList = new ArrayList();
						while (mySqlDataReader.Read())
						{
							arrayList.Add(mySqlDataReader["id"].ToString());
						}
						// The match is done on the string form of the id, so PutID 25431 must
						// equal the text "25431" read back from the column.
						result = arrayList.Contains(o.PutID.ToString());
					}
					catch (Exception)
					{
						result = false;
					}
					finally
					{
						if (mySqlDataReader != null)
						{
							mySqlDataReader.Close();
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// This method does nothing.
		/// </summary>
		public void UpdateVolume(NovelInfo novelInfo_0, int int_0, string string_0)
		{
		}
	}
}
