/*
 * Writes one scraped chapter of a book into a CMS's MySQL tables and a text file, and adds a
 * volume row first when the chapter opens a new volume. The sharded dc_N table is chosen from the
 * book's PutID. The last row at the given order supplies the current volume name and id. After the
 * chapter row is inserted, its dcid is read back and becomes the chapter's PutID, which names the
 * TXT file and is written into the books table. The SQL columns differ by configured CMS version
 * number and name, in three (volume, chapter) or three (books) branches.
 */
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NovelSpider.Common;
using NovelSpider.Config;
using NovelSpider.Entity;
using NovelSpider.Local;
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace NovelSpider.Local.Torrivel
{
    public partial class LocalProvider : ILocalProvider
    {
        /// <summary>
        /// 索引方式写入数据
        /// </summary>
        public ChapterInfo InsertChapterByOrder(NovelInfo novelInfo, TaskConfigInfo taskConfigInfo, int order)
        {
            // Working copy of the order: it moves one step past a newly inserted volume row, so
            // the chapter row follows it.
            int Order = order;
            //需要更新记录的最后卷名
            string volumeName = "";

            //小说最后卷的ID
            int volumedid = 0;

            // Shard number is ceil(PutID / 10000): PutID 12345 gives 1.2345, rounded up to 2, so
            // table dc_2; PutID 10000 gives dc_1.
            float dcnum = novelInfo.PutID;
            float dc = dcnum / 10000;
            string dd = Math.Ceiling(dc).ToString();
            string select = "SELECT dcchaptername,dcdid FROM dc_" + dd + " WHERE dcbookname = " + novelInfo.PutID + " AND dcordernum = " + order.ToString() + " ORDER BY dcaddtime DESC LIMIT 1";
            using MySqlDataReader myda = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, select);

            // With no row at this order, volumeName stays "" and volumedid stays 0, and the volume
            // test below then always passes when volumes are allowed.
            if (myda.Read())
            {
                volumeName = myda["dcchaptername"].ToString();
                volumedid = Convert.ToInt32(myda["dcdid"]);
            }
            myda.Close();

            // A volume row is added only if volumes are not prohibited, and the volume check
            // passes: checking is off, the chapter name fails CheckVolumeRegex, or it matches the
            // comparison regex. The current volume must also differ from the one read above, or no
            // volume id has been found.
            SpiderException.Debug("向 [dc_vol] 表中插入记录");
            //插入本次记录的卷信息
            if (!taskConfigInfo.ProhibitionVolume && (!taskConfigInfo.CheckVolume || !Regex.IsMatch(novelInfo.LastChapter.ChapterName, taskConfigInfo.CheckVolumeRegex) || Regex.IsMatch(novelInfo.LastChapter.ChapterName, taskConfigInfo.CheckVolumeComparisonRegex)) && ((!FormatText.CompareToChapter(volumeName, novelInfo.LastChapter.VolumeName) || volumedid == 0) && !taskConfigInfo.ProhibitionVolume))
            {
                // The volume id recorded for the books update is the chapter's PutID as it stood
                // before this insert, not an id read back from the database.
                volumedid = novelInfo.LastChapter.PutID;
                float jw = dcnum / 10000;
                string vo = Math.Ceiling(jw).ToString();
                string volume;
                // Columns depend on version: 1.8 to below 2.4 adds keepgoing and strongpush, and
                // the "Torrivel52" name also adds switchable. 2.4 and up adds switchable only.
                // Dctype 5 marks the row as a volume.
                if (Configs.BaseConfig.CmsVersionNumber >= 1.8
                                && Configs.BaseConfig.CmsVersionNumber < 2.4)
                {
                    if (Configs.BaseConfig.CmsVersion == "Torrivel52")
                    {
                        volume = "INSERT INTO dc_" + vo + " (dcbookname,dctitle,dcaddtime,dcuptime,dcchaptername,dcordernum,dctype,progress,switchable,downloadable,selecttext,keepgoing,strongpush) VALUES('" + novelInfo.PutID + "',@name,'" + FormatText.GetNow() + "','" + FormatText.GetNow() + "',@volumename,'" + Order + "',5,1,1,0,0,0,0)";
                    }
                    else
                    {
                        volume = "INSERT INTO dc_" + vo + " (dcbookname,dctitle,dcaddtime,dcuptime,dcchaptername,dcordernum,dctype,progress,downloadable,selecttext,keepgoing,strongpush) VALUES('" + novelInfo.PutID + "',@name,'" + FormatText.GetNow() + "','" + FormatText.GetNow() + "',@volumename,'" + Order + "',5,1,1,0,0,0)";
                    }
                }
                else if (Configs.BaseConfig.CmsVersionNumber >= 2.4)
                {
                    volume = "INSERT INTO dc_" + vo + " (dcbookname,dctitle,dcaddtime,dcuptime,dcchaptername,dcordernum,dctype,progress,switchable,downloadable,selecttext) VALUES('" + novelInfo.PutID + "',@name,'" + FormatText.GetNow() + "','" + FormatText.GetNow() + "',@volumename,'" + Order + "',5,1,1,1,0)";
                }
                else
                {
                    volume = "INSERT INTO dc_" + vo + " (dcbookname,dctitle,dcaddtime,dcuptime,dcchaptername,dcordernum,dctype,progress,downloadable,selecttext,keepgoing,strongpush) VALUES('" + novelInfo.PutID + "',@name,'" + FormatText.GetNow() + "','" + FormatText.GetNow() + "',@volumename,'" + Order + "',5,1,1,0,0,0)";
                }
                // Book and volume names go in as parameters; the other values are joined into the
                // SQL text.
                MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, volume,
                    new MySqlParameter("@name", novelInfo.Name ?? ""),
                    new MySqlParameter("@volumename", novelInfo.LastChapter.VolumeName ?? ""));
                // Both counters step past the volume row so the chapter row below gets the next
                // order number.
                novelInfo.LastChapter.PutID++;
                Order++;
                // Keeps the books update in step with the volume just written, instead of the one
                // read before.
                volumeName = novelInfo.LastChapter.VolumeName;
            }

            SpiderException.Debug("向 [dc_] 表中插入记录");
            //插入正文信息
            string str;
            // Chapter rows use dctype 4 and store twice the raw text length in dcurl; the same
            // doubled length later becomes dctopchapterfee.
            if (Configs.BaseConfig.CmsVersionNumber >= 1.8
                && Configs.BaseConfig.CmsVersionNumber < 2.4)
            {
                if (Configs.BaseConfig.CmsVersion == "Torrivel52")
                {
                    str = "INSERT INTO dc_" + dd + " (dcbookname,dctitle,dcaddtime,dcuptime,dcchaptername,dcordernum,dcurl,dctype,progress,switchable,downloadable,selecttext,dcintro,keepgoing,strongpush) VALUES('" + novelInfo.PutID + "',@name,'" + FormatText.GetNow() + "','" + FormatText.GetNow() + "',@chaptername,'" + Order + "','" + (novelInfo.LastChapter.ChapterText.Length * 2) + "',4,1,1,1,0,8,0,0)";
                }
                else
                {
                    str = "INSERT INTO dc_" + dd + " (dcbookname,dctitle,dcaddtime,dcuptime,dcchaptername,dcordernum,dcurl,dctype,progress,downloadable,selecttext,dcintro,keepgoing,strongpush) VALUES('" + novelInfo.PutID + "',@name,'" + FormatText.GetNow() + "','" + FormatText.GetNow() + "',@chaptername,'" + Order + "','" + (novelInfo.LastChapter.ChapterText.Length * 2) + "',4,1,1,0,8,0,0)";
                }
            }
            else if (Configs.BaseConfig.CmsVersionNumber >= 2.4)
            {
                str = "INSERT INTO dc_" + dd + " (dcbookname,dctitle,dcaddtime,dcuptime,dcchaptername,dcordernum,dcurl,dctype,progress,switchable,downloadable,selecttext,dcintro) VALUES('" + novelInfo.PutID + "',@name,'" + FormatText.GetNow() + "','" + FormatText.GetNow() + "',@chaptername,'" + Order + "','" + (novelInfo.LastChapter.ChapterText.Length * 2) + "',4,1,1,1,0,8)";
            }
            else
            {
                str = "INSERT INTO dc_" + dd + " (dcbookname,dctitle,dcaddtime,dcuptime,dcchaptername,dcordernum,dcurl,dctype,progress,downloadable,selecttext,dcintro) VALUES('" + novelInfo.PutID + "',@name,'" + FormatText.GetNow() + "','" + FormatText.GetNow() + "',@chaptername,'" + Order + "','" + (novelInfo.LastChapter.ChapterText.Length * 2) + "',4,1,1,0,8)";
            }

            MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, str,
                new MySqlParameter("@name", novelInfo.Name ?? ""),
                new MySqlParameter("@chaptername", novelInfo.LastChapter.ChapterName ?? ""));

            //获取正文在CMS中的ID
            str = "SELECT dcid FROM dc_" + dd + " WHERE dcbookname = " + novelInfo.PutID + " ORDER BY dcaddtime DESC, dcid DESC LIMIT 1";
            // The new chapter's ID is taken as the newest row for this book by dcaddtime, then by
            // dcid, because the volume row inserted in the same second has the same dcaddtime.
            // This relies on no later row for the book being added in between.
            object o = MySqlHelper.ExecuteScalar(MySqlHelper.ConnectionString, CommandType.Text, str);
            // If no id can be read back, an exception stops the method before any file is written
            // or the books row is updated.
            if (o == DBNull.Value)
            {
                throw new ApplicationException("未找到新插入章节记录：" + novelInfo.Name + ":" + novelInfo.LastChapter.ChapterName);
            }
            // From here the chapter's PutID is the database id, used both as the TXT file name and
            // as the top chapter id.
            novelInfo.LastChapter.PutID = Convert.ToInt32(o);

            // Optional text marking runs on the whole chapter object before typesetting, and its
            // result replaces LastChapter.
            if (Configs.BaseConfig.TextMarkOfData)
            {
                novelInfo.LastChapter = FormatText.TextMark(novelInfo.LastChapter);
            }

            //排版
            novelInfo.LastChapter.ChapterText = FormatText.Typesetting(novelInfo.LastChapter.ChapterText);
            // Each HTML line break becomes CRLF plus two full-width spaces, giving every paragraph
            // after the first a Chinese-style indent.
            novelInfo.LastChapter.ChapterText = novelInfo.LastChapter.ChapterText.Replace("<br />", "\r\n　　");

            SpiderException.Debug("创建TXT文件");

            //排版完之后再次排版
            //去开头的空格
            novelInfo.LastChapter.ChapterText = novelInfo.LastChapter.ChapterText.Trim();

            // Trimming removed the first paragraph's indent, so it is put back, but only for texts
            // over 300 characters; shorter texts stay unindented.
            if (novelInfo.LastChapter.ChapterText.Length > 300 && !novelInfo.LastChapter.ChapterText.StartsWith("　　"))
            {
                novelInfo.LastChapter.ChapterText = "　　" + novelInfo.LastChapter.ChapterText;
            }

            //写小说到TXT文件
            //txt文件存储位置
            string txtfile = Config.TxtDir + "/" + novelInfo.PutID / 1000 + "/" + novelInfo.PutID;
            // Files sit under TxtDir, then a folder from PutID / 1000, then a folder named by
            // PutID, with one file per chapter id.
            if (!Directory.Exists(txtfile))
            {
                Directory.CreateDirectory(txtfile);
            }
            using StreamWriter sw = new StreamWriter(txtfile + "/" + novelInfo.LastChapter.PutID + ".txt", false, Encoding.Default);
            sw.Write(novelInfo.LastChapter.ChapterText);
            sw.Close();

            SpiderException.Debug("执行CMS更新SQL语句");
            //更新torrivel数据库小说最后更新信息
            string updatebooks;
            // The books table is updated last. In 1.8 to below 2.4 the chapter id goes to
            // dctopchapterid and editdate is set. In 2.4 and up it goes to dccontentid, also with
            // editdate. Older versions use dccontentid without editdate. Dccomplete receives the
            // final order value.
            if (Configs.BaseConfig.CmsVersionNumber >= 1.8
                            && Configs.BaseConfig.CmsVersionNumber < 2.4)
            {
                updatebooks =
                "UPDATE " + Config.CmsTableName + "books SET " +
                "dcuptime='" + FormatText.GetNow() + "'," +
                "dcvid='" + volumedid + "'," +
                "dcvolume=@volumename," +
                "dctopchapterid='" + novelInfo.LastChapter.PutID + "'," +
                "dctopchapter=@chaptername," +
                "dctopchapterfee='" + novelInfo.LastChapter.ChapterText.Length * 2 + "'," +
                "dccomplete='" + Order + "'," +
                "editdate='" + FormatText.GetNow() + "' " +
                "where bookid=" + novelInfo.PutID;
            }
            else if (Configs.BaseConfig.CmsVersionNumber >= 2.4)
            {
                updatebooks =
                "UPDATE " + Config.CmsTableName + "books SET " +
                "dcuptime='" + FormatText.GetNow() + "'," +
                "dcvid='" + volumedid + "'," +
                "dcvolume=@volumename," +
                "dccontentid='" + novelInfo.LastChapter.PutID + "'," +
                "dctopchapter=@chaptername," +
                "dctopchapterfee='" + novelInfo.LastChapter.ChapterText.Length * 2 + "'," +
                "dccomplete='" + Order + "'," +
                "editdate='" + FormatText.GetNow() + "' " +
                "where bookid=" + novelInfo.PutID;
            }
            else
            {
                updatebooks =
                "UPDATE " + Config.CmsTableName + "books SET " +
                "dcuptime='" + FormatText.GetNow() + "'," +
                "dcvid='" + volumedid + "'," +
                "dcvolume=@volumename," +
                "dccontentid='" + novelInfo.LastChapter.PutID + "'," +
                "dctopchapter=@chaptername," +
                "dctopchapterfee='" + novelInfo.LastChapter.ChapterText.Length * 2 + "'," +
                "dccomplete='" + Order + "' " +
                "where bookid=" + novelInfo.PutID;
            }
            // volumeName is the name read at the start unless a volume row was just inserted.
            MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, updatebooks,
                new MySqlParameter("@volumename", volumeName ?? ""),
                new MySqlParameter("@chaptername", novelInfo.LastChapter.ChapterName ?? ""));
            // The returned chapter is the same object as novelInfo.LastChapter, now holding the
            // database id and the typeset text.
            return novelInfo.LastChapter;
        }
    }
}
