/*
 * Maintains a novel site's local store in MySQL and on disk: it builds category navigation HTML,
 * deletes single chapters or whole novels, and reads chapter details, lists and text. Chapter rows
 * live in a table named chapter plus the ceiling of the novel id divided by 10000, and each method
 * recomputes that suffix from the novel id before querying. Chapter text files sit at
 * TxtDir\(novel id / 1000)\novel id\chapter id.txt, and html pages under HtmlDir follow the
 * NumOrPinyinDir template. BaseConfig.CmsVersionNumber picks which size column and listing table
 * are used. DeleteChapter finishes by passing the removed chapter's previous and next chapter ids
 * to WriteChapter.
 */
using System;
using System.Collections;
using System.Data;
using MySql.Data.MySqlClient;
using NovelSpider.Config;
using static NovelSpider.Config.Configs;
using NovelSpider.Entity;
using System.Text.RegularExpressions;
using NovelSpider.Common;
using System.IO;

namespace NovelSpider.Local.Torrivel
{
	public partial class LocalProvider : ILocalProvider
	{
        #region 生成导航栏的内容
        /// <summary>
        /// Builds one li link per sort code, marking as active the one whose index equals novelid.
        /// Index 0 of JieqiSortcode is skipped, so a novelid of 0 or one past the array marks no
        /// link active. For example, novelid 3 gives the fourth array entry, index 3, the active
        /// class. Each JieqiSort entry is cut to its first two characters, so any entry shorter
        /// than two characters makes Substring throw.
        /// </summary>
        public string CreateNav(int novelid)
        {
            string navStr = "";
            for (int i = 1; i < Config.JieqiSortcode.Length; i++)
            {
                if (novelid == i)
                {
                    navStr += @"<li><a href=""/" + Config.JieqiSortcode[i] + @"/"" class=""active"">" + Config.JieqiSort[i].Substring(0, 2) + @"</a></li>";
                }
                else
                {
                    navStr += @"<li><a href=""/" + Config.JieqiSortcode[i] + @"/"">" + Config.JieqiSort[i].Substring(0, 2) + @"</a></li>";
                }
            }
            return navStr;
        }
        #endregion

        #region 删除章节
        public void DeleteChapter(NovelInfo novelInfo, int cId, int sId, bool deleteFile, bool updatesize)
        {
            // Without deleteFile, only the chapter row is removed: no files are touched, the
            // novels row is left as it is and no neighbour is rewritten.
            if (!deleteFile)
            {
                //小说状态为断更
                SpiderException.Debug("小说状态为断更");
                float putIDOne = novelInfo.PutID;
                // Picks the chapter table from the novel id, e.g. PutID 12345 gives 1.2345,
                // rounded up to 2, so table chapter2; PutID 10000 gives exactly 1, so chapter1.
                float putIDTwo = putIDOne / 10000;
                string putIDThree = Math.Ceiling(putIDTwo).ToString();
                string sql = "delete from chapter" + putIDThree + " where putid=" + sId.ToString() + "";
                MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, sql, null);
                return;
            }
            // In the code below, cId is used as the novel's id (novelid, the novels putid and the
            // html directory), and sId as the chapter's putid.
            if (!updatesize)
            {
                //删除章节文件
                SpiderException.Debug("删除章节文件");
                //hTML目录
                int id = cId / 1000;
                // The html path comes from the NumOrPinyinDir template, with its placeholders
                // swapped for cId / 1000, cId and the two pinyin fields. The file name is the
                // chapter id plus the configured htmlfile suffix, as WriteChapter names the page.
                string htmlPath = Config.HtmlDir + "\\" + BaseConfig.NumOrPinyinDir.Replace("{@nid}", id.ToString()).Replace("{@noveldetailid}", cId.ToString()).Replace("{$pinyinsan}", novelInfo.PinYinSan.ToString()).Replace("{$pinyin}", novelInfo.PinYin.ToString()) + @"\" + sId.ToString() + Config.JieqiArticleConfigs["htmlfile"].ToString();

                // Each file is deleted only when present, so a chapter without an html page or txt
                // file does not throw.
                if (File.Exists(htmlPath))
                {
                    File.Delete(htmlPath);
                }
                //txt目录
                string txtPath = Config.TxtDir + @"\" + (novelInfo.PutID / 1000) + @"\" + novelInfo.PutID + @"\" + sId.ToString() + ".txt";
                if (File.Exists(txtPath))
                {
                    File.Delete(txtPath);
                }
            }
            //删除数据库记录
            SpiderException.Debug("删除数据库记录");
            int firstCid = 0;
            int firstId = 0;
            int siteId = 0;
            float putID = novelInfo.PutID;
            float putIDT = putID / 10000;
            string putIDTh = Math.Ceiling(putIDT).ToString();
            // The chapter's siteid is its position, used to find its neighbours. If the row is
            // already gone, siteId stays 0, so the previous-chapter query searches below 0 and the
            // next-chapter query takes the first chapter.
            string lsql = @"select siteid from chapter" + putIDTh + " where putid=" + sId + "";

            MySqlDataReader lastChapterdr = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, lsql, null);
            if (lastChapterdr.Read())
            {
                siteId = Convert.ToInt32(lastChapterdr["siteid"]);
            }
            lastChapterdr.Close();
            float putIDTeemp = putID / 10000;
            string putIDTeempt = Math.Ceiling(putIDTeemp).ToString();

            string fcSql = "select putid from chapter" + putIDTeempt + " where siteid<" + siteId + " and novelid=" + cId + " and status<>1 order by siteid desc limit 1";
            // This is the previous chapter by siteid order, volume headings (status 1) skipped.
            // When no row matches, the result converts to 0, so firstCid stays 0.
            object fcObj = MySqlHelper.ExecuteScalar(MySqlHelper.ConnectionString, CommandType.Text, fcSql, null);
            if (fcObj != DBNull.Value)
            {
                firstCid = Convert.ToInt32(fcObj);
            }


            // This is the next chapter by siteid order, with the same skip and fallback to 0.
            string fCVnameSql = "select putid from chapter" + putIDTeempt + " where siteid>" + siteId + " and novelid=" + cId + " and status<>1 order by siteid asc limit 1";
            object fcVnameObj = MySqlHelper.ExecuteScalar(MySqlHelper.ConnectionString, CommandType.Text, fCVnameSql, null);
            if (fcVnameObj != DBNull.Value)
            {
                firstId = Convert.ToInt32(fcVnameObj);
            }

            string sqlOne = "delete from chapter" + putIDTeempt + " where putid=" + sId + "";
            MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, sqlOne, null);
            // WriteChapter takes the neighbours' links from jieqi_article_chapter, so its row goes too.
            string sqlTwo = "delete from jieqi_article_chapter where articleid=@articleid and chapterorder=@chapterorder";
            MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, sqlTwo, new MySqlParameter("@articleid", cId), new MySqlParameter("@chapterorder", sId));
            int fsid = 0;
            int fVolumeId = 0;
            ChapterInfo fChapterInfo = null;
            // After the delete, the remaining row with the highest putid becomes the novel's last
            // chapter, volume rows included. Its siteid is written as the chapters count, e.g. a
            // last siteid of 57 stores chapters=57.
            string sLsql = "select * from chapter" + putIDTeempt + " where novelid=" + cId + " order by putid desc  limit 1";
            MySqlDataReader lsLastChapterdr = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, sLsql, null);
            if (lsLastChapterdr.Read())
            {
                fChapterInfo = new ChapterInfo { ChapterName = lsLastChapterdr["chaptername"].ToString(), PutID = Convert.ToInt32(lsLastChapterdr["putid"]) };

                fsid = Convert.ToInt32(lsLastChapterdr["siteid"]);
            }
            lsLastChapterdr.Close();
            if (fChapterInfo != null)
            {
                float putIDTeemp2 = putID / 10000;
                string putIDTeempt2 = Math.Ceiling(putIDTeemp2).ToString();
                // Latest volume heading by putid; if the novel has none, fVolumeId stays 0 and
                // VolumeName keeps the value ChapterInfo starts with.
                string ssql = "select * from chapter" + putIDTeempt2 + " where novelid=" + cId + " and status=1 order by putid desc limit 1";
                MySqlDataReader ssLastChapterdr = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, ssql, null);
                if (ssLastChapterdr.Read())
                {
                    fChapterInfo.VolumeName = ssLastChapterdr["chaptername"].ToString();
                    fVolumeId = Convert.ToInt32(ssLastChapterdr["putid"]);
                }
                ssLastChapterdr.Close();
            }
            SpiderException.Debug("更新小说记录");
            if (fChapterInfo != null)
            {
                // The size column depends on CmsVersion. Below 1.8 it is size, from 1.8 up to 2.4
                // it is words, and from 2.4 on it is allsize.
                string usql = !(BaseConfig.CmsVersionNumber >= 1.8)
                    ? "update novels set lastvolumeid=" + fVolumeId + ",lastvolume=@volumename,lastchapterid=" + fChapterInfo.PutID + ",lastchapter=@chaptername,chapters=" + fsid + ",size=" + novelInfo.Size + " where putid=" + cId + ""
                    : BaseConfig.CmsVersionNumber >= 2.4
                        ? "update novels set lastvolumeid=" + fVolumeId + ",lastvolume=@volumename,lastchapterid=" + fChapterInfo.PutID + ",lastchapter=@chaptername,chapters=" + fsid + ",allsize=" + novelInfo.Size + " where putid=" + cId + ""
                        : "update novels set lastvolumeid=" + fVolumeId + ",lastvolume=@volumename,lastchapterid=" + fChapterInfo.PutID + ",lastchapter=@chaptername,chapters=" + fsid + ",words=" + novelInfo.Size + " where putid=" + cId + "";
                MySqlParameter[] up = { new MySqlParameter("@volumename", fChapterInfo.VolumeName), new MySqlParameter("@chaptername", fChapterInfo.ChapterName) };
                MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, usql, up);
            }
            else
            {
                float putIDTemp = putID / 10000;
                string putIDTe = Math.Ceiling(putIDTemp).ToString();
                // No chapter row was found for the novel, so its last-volume and last-chapter
                // fields are cleared to 0 and empty strings while the size column still gets
                // novelInfo.Size.
                string atomSql = "delete from chapter" + putIDTe + " where novelid=" + cId + "";
                MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, atomSql, null);
                string resetSql = !(BaseConfig.CmsVersionNumber >= 1.8)
                    ? "update novels set lastvolumeid=0,lastvolume='',lastchapterid=0,lastchapter='',chapters=0,size=" + novelInfo.Size + " where putid=" + cId + ""
                    : BaseConfig.CmsVersionNumber >= 2.4
                        ? "update novels set lastvolumeid=0,lastvolume='',lastchapterid=0,lastchapter='',chapters=0,allsize=" + novelInfo.Size + " where putid=" + cId + ""
                        : "update novels set lastvolumeid=0,lastvolume='',lastchapterid=0,lastchapter='',chapters=0,words=" + novelInfo.Size + " where putid=" + cId + "";
                MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, resetSql, null);
            }

            // Only PutID is set on these neighbours; when a neighbour was not found its PutID is 0
            // and it is still passed to WriteChapter.
            ChapterInfo preChapterInfo = new ChapterInfo { PutID = firstCid };
            ChapterInfo postChapterInfo = new ChapterInfo { PutID = firstId };
            WriteChapter(novelInfo, preChapterInfo, false);
            WriteChapter(novelInfo, postChapterInfo, false);
        }
        #endregion

        #region 删除指定数组中的序列
        /// <summary>
        /// 删除指定数组中的序列
        /// </summary>
        /// <param name="strArray">字符串数组</param>
        /// <param name="index">删除索引</param>
        /// <returns></returns>
        public string[] DeleteStr(string[] strArray, int index)
        {
            // Copies every element except the one at index, keeping order, e.g. ["a","b","c"] with
            // index 1 gives ["a","c"]. An index that is negative or past the end matches nothing
            // and returns a full copy.
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            for (int i = 0; i < strArray.Length; i++)
            {
                if (i != index) list.Add(strArray[i]);
            }
            return (string[])list.ToArray(typeof(string));
        }
        #endregion

        #region 删除卷
        public void DeleteVolume(NovelInfo novelInfo, int id)
        {
        }
        #endregion

        #region 删除小说
        /// <summary>
        /// 删除小说
        /// </summary>
        /// <param name="id">小说Id</param>
        public void DeteleNovel(int id)
        {
            // Database rows are removed first, the listing row among them, then the image, html
            // and txt directories. Each directory is deleted recursively and only if it exists.
            string sql = "delete from articlerss where articleid=" + id;
            MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, sql, null);

            float putID = id;
            float putIDT = putID / 10000;
            string putIDTh = Math.Ceiling(putIDT).ToString();
            // Same chapter-table rule as elsewhere, e.g. id 25000 gives 2.5, rounded up to 3, so
            // chapter3.
            sql = "delete from chapter" + putIDTh + " where novelid=" + id;
            MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, sql, null);

            sql = "delete from novels where putid=" + id;
            MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, sql, null);

            // The listing table that GetNovelInfo reads: s_article from CmsVersion 1.8 on.
            sql = "delete from " + (BaseConfig.CmsVersionNumber >= 1.8 ? "s_article" : "jieqi_article_article") + " where articleid=@articleid";
            MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, sql, new MySqlParameter("@articleid", id));

            SpiderException.Debug("删除图片目录");
            // Integer division groups by thousands, e.g. id 12345 gives ImageDir\12\12345.
            string imgPath = Config.ImageDir + @"\" + (id / 1000) + @"\" + (id);

            if (Directory.Exists(imgPath))
            {
                Directory.Delete(imgPath, true);
            }
            SpiderException.Debug("删除章节文件");
            int pid = id / 1000;
            // Only the {@nid} and {@noveldetailid} placeholders are replaced here.
            string htmlPath = Config.HtmlDir + "\\" + BaseConfig.NumOrPinyinDir.Replace("{@nid}", pid.ToString()).Replace("{@noveldetailid}", id.ToString());
            if (Directory.Exists(htmlPath))
            {
                Directory.Delete(htmlPath, true);
            }

            //txt目录
            string txtPath = Config.TxtDir + @"\" + (id / 1000) + @"\" + (id);
            if (Directory.Exists(txtPath))
            {
                Directory.Delete(txtPath, true);
            }

        }
        #endregion

        #region 得到article的章节信息
        public NovelInfo GetChapterInfo(NovelInfo novelInfo)
        {

            // Copies only the name and text of the stored chapter into novelInfo.LastChapter and
            // returns the same instance it was given. When no row matches, the values copied are
            // those the new ChapterInfo starts with.
            ChapterInfo chapterInfo = GetChapterInfo(novelInfo.PutID, novelInfo.LastChapter.PutID);

            novelInfo.LastChapter.ChapterName = chapterInfo.ChapterName;
            novelInfo.LastChapter.ChapterText = chapterInfo.ChapterText;

            return novelInfo;
        }
        #endregion

        #region 得到指定小说的章节信息
        /// <summary>
        /// 得到指定小说的章节信息
        /// </summary>
        /// <param name="nId">小说Id</param>
        /// <param name="cId">章节Id</param>
        /// <returns></returns>
        public ChapterInfo GetChapterInfo(int nId, int cId)
        {
            // This NovelInfo only carries nId for building the txt path below.
            NovelInfo novelInfo = new NovelInfo { PutID = nId };

            ChapterInfo chapterInfo = new ChapterInfo { PutID = cId };
            float putID = nId;
            float putIDT = putID / 10000;
            string putIDTh = Math.Ceiling(putIDT).ToString();

            string sql = "select  * from chapter" + putIDTh + " where putid=" + chapterInfo.PutID + "";
            MySqlDataReader dr = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, sql, null);
            if (dr.Read())
            {
                // postdate holds seconds since 1970. Appending seven zeros multiplies it by 10^7
                // to get 100-nanosecond ticks, e.g. "86400" gives 864000000000 ticks, one day
                // after the epoch start shifted into the local time zone. An empty value parses as
                // 0, and a non-numeric one makes long.Parse throw.
                string durationStr = dr["postdate"].ToString();
                DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
                long lTime = long.Parse(durationStr + "0000000");
                TimeSpan toNow = new TimeSpan(lTime);
                chapterInfo.LastTime = dtStart.Add(toNow);
                chapterInfo.ChapterName = dr["chaptername"].ToString();

                // A chapter row without a txt file yields empty text rather than an error; the
                // file is read with the system default encoding.
                if (!File.Exists(Config.TxtDir + "\\" + (novelInfo.PutID / 1000) + "\\" + novelInfo.PutID + "\\" + chapterInfo.PutID + ".txt"))
                {
                    chapterInfo.ChapterText = "";
                }
                else
                {
                    chapterInfo.ChapterText = File.ReadAllText(Config.TxtDir + "\\" + (novelInfo.PutID / 1000) + "\\" + novelInfo.PutID + "\\" + chapterInfo.PutID + ".txt", System.Text.Encoding.Default);
                }


            }
            dr.Close();

            return chapterInfo;
        }
        #endregion
        #region 得到指定小说的章节列表
        /// <summary>
        /// 得到指定小说的章节列表
        /// </summary>
        /// <param name="nId">小说Id</param>
        /// <returns></returns>
        public ChapterInfo[] GetChapterList(int nId)
        {
            ArrayList arrayList = new ArrayList();
            string name = "";
            float putID = nId;
            float putIDT = putID / 10000;
            string putIDTh = Math.Ceiling(putIDT).ToString();
            // Rows come in putid order, which matters because each volume heading must come before
            // the chapters it names.
            string sql = "select * from chapter" + putIDTh + " where novelid=" + nId + " order by putid;";
            MySqlDataReader dr = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, sql, null);
            while (dr.Read())
            {
                // Status 1 rows are volume headings. Their name is carried into the VolumeName of
                // every following chapter, and they are left out of the list. Chapters before the
                // first heading get an empty VolumeName.
                if (Convert.ToInt32(dr["status"]) == 1)
                {
                    name = dr["chaptername"].ToString();
                    continue;
                }
                ChapterInfo chapterInfo = new ChapterInfo
                {
                    PutID = Convert.ToInt32(dr["putid"]),
                    Size = BaseConfig.CmsVersionNumber >= 2.4 ? Convert.ToInt32(dr["chapterallsize"]) : Convert.ToInt32(dr["size"]),
                    ItemIndex = Convert.ToInt32(dr["siteid"]),
                    Name = dr["url"].ToString(),
                    VolumeName = name,
                    ChapterName = dr["chaptername"].ToString(),
                    LastTime = FormatText.GetTime((long)Convert.ToInt32(dr["postdate"])),
                    PostTime = FormatText.GetTime((long)Convert.ToInt32(dr["intotime"]))
                };
                arrayList.Add(chapterInfo);
            }
            dr.Close();
            return (ChapterInfo[])arrayList.ToArray(typeof(ChapterInfo));
        }
        #endregion

        #region 得到文章章节内容
        /// <summary>
        /// 得到文章章节内容
        /// </summary>
        /// <param name="novelInfo">小说实体</param>
        public string GetChapterText(NovelInfo novelInfo,bool on)
        {
            string text = string.Empty;
            // With on set, the text comes from LastChapter.ChapterText already in memory. It is
            // stripped of line breaks and the two page markers, passed through
            // FormatText.Typesetting, and then has its remaining full-width spaces turned into
            // &nbsp;.
            if (on)
            {
                text = FormatText.Typesetting(Regex.Replace(novelInfo.LastChapter.ChapterText.Replace("\r\n", "").Replace("　　", ""), @"本章未完，请点击下一页继续阅读。|\(本章完\)", ""))
                       .Replace("　", "&nbsp;");
                // Every full-width space was already turned into &nbsp;, so only the length
                // decides here: text over 300 characters gets two full-width spaces put in front,
                // shorter text is left as it is.
                if (text.Length > 300 && !text.StartsWith("　　"))
                {
                    text = "　　" + text;
                }
                return text;
            }
            // With on false, the raw file is returned unchanged, or an empty string when the file
            // does not exist.
            string path = Config.TxtDir + "\\" + (novelInfo.PutID / 1000) + "\\" + novelInfo.PutID + "\\" + novelInfo.LastChapter.PutID + ".txt";
            if (File.Exists(path)) text = File.ReadAllText(path, System.Text.Encoding.Default);
            return text;

        }
        #endregion
    }
}
