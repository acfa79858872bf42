/*
 * Stores one newly fetched chapter of a book in the v9_books tables and in a text file, and
 * returns the updated chapter. InsertChapter first reads the book's existing rows from its chapter
 * table to find the next list order and the last entry. It may insert a volume heading row, then
 * inserts the chapter row and reads back its database id, which names the text file. Finally it
 * updates the book row with size, chapter count, last chapter and status. Each SQL statement has
 * branches chosen by CmsVersionNumber and CmsVersion, and novelInfo and its LastChapter are
 * changed in place.
 */
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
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
        /// 增加章节，并返回章节实体
        /// </summary>
        /// <param name="novelInfo">小说信息</param>
        /// <param name="taskConfigInfo">任务配置</param>
        public ChapterInfo InsertChapter(NovelInfo novelInfo, TaskConfigInfo taskConfigInfo)
        {
            SpiderException.Debug("文件更新，<插入章节>");

            #region 得到章节内容表id
            // Ends up as the list order for the next inserted row; it starts at the book's current
            // row count plus one.
            int chapterPartID = 0; //内容id，默认为0

            float chapterPartDirID = novelInfo.PutID;

            // Books are spread over chapter tables by id range: the suffix is the ceiling of PutID
            // / 10000, so PutID 12345 gives 1.2345, rounds up to 2 and selects v9_books_2, while
            // PutID 10000 selects v9_books_1.
            float chapterPartDirIDFload = (chapterPartDirID / 10000);
            string chapterPartDirIDInt = Math.Ceiling(chapterPartDirIDFload).ToString();

            string strChapterCountSql = "select count(chapterid) from v9_books_" + chapterPartDirIDInt + " where bookid=" + novelInfo.PutID.ToString();

            object idObj = MySqlHelper.ExecuteScalar(MySqlHelper.ConnectionString, CommandType.Text, strChapterCountSql, null);
            // A DBNull result leaves the count at 0, so a book with no rows gets list order 1.
            if (idObj != DBNull.Value)
            {
                chapterPartID = Convert.ToInt32(idObj);
            }
            chapterPartID += 1;
            #endregion

            #region 得到章节树id
            string chapterTreePrevious = "";//上一章的卷
            int chapterTreePreviousChapterID = 0;//上一章


            // Collects every existing row name, volumes and chapters alike, joined by full-width
            // spaces, so the volume check below can search it.
            string previousChapter = "";

            string strDirVolumeSql = "select chaptername,chapterid from v9_books_" + chapterPartDirIDInt + " where bookid=" + novelInfo.PutID.ToString() + " order by listorder";


            MySqlDataReader sdrDire = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, strDirVolumeSql, null);
            // Rows come back in list order, so after the loop the two "previous" fields hold the
            // name and id of the last row, which is the entry just before the new chapter.
            while (sdrDire.Read())
            {
                previousChapter = previousChapter + sdrDire["chaptername"].ToString().Trim() + "　";
                chapterTreePrevious = sdrDire["chaptername"].ToString();//最后一章是上一章
                chapterTreePreviousChapterID = Convert.ToInt32(sdrDire["chapterid"]);//最后一章ID是上一章
            }
            previousChapter.TrimEnd('`');
            sdrDire.Close();
            #endregion

            SpiderException.Debug("文件更新，<插入目录>");
            #region 如果列表页末尾卷名不为空且与已有卷名不同时，插入卷名记录
            // A volume row is inserted only when volumes are not prohibited, when the chapter name
            // passes the volume keyword filters (CheckVolume off, no match on KeyWord_CheckVpl, or
            // a match on KeyWord_CheckVpl_Out), and when CompareToChapter does not find the volume
            // name among the existing row names.
            if (!taskConfigInfo.ProhibitionVolume
                && ((!taskConfigInfo.CheckVolume || !Regex.IsMatch(novelInfo.LastChapter.ChapterName, Configs.BaseConfig.KeyWord_CheckVpl)) || Regex.IsMatch(novelInfo.LastChapter.ChapterName, Configs.BaseConfig.KeyWord_CheckVpl_Out))
                && !FormatText.CompareToChapter(previousChapter, novelInfo.LastChapter.VolumeName) && !taskConfigInfo.ProhibitionVolume)
            {
                #region  插入
                // The last-chapter id written to the book row becomes the incoming
                // LastChapter.PutID value instead of the last row read from the table.
                chapterTreePreviousChapterID = novelInfo.LastChapter.PutID;
                float chapterTreeDirIDFload = (chapterPartDirID / 10000);
                string chapterTreeDirIDInt = Math.Ceiling(chapterTreeDirIDFload).ToString();

                MySqlParameter[] chapterTreeParameters = new MySqlParameter[]
                {
                    new MySqlParameter("@bookname", novelInfo.Name),
                    new MySqlParameter("@chaptername", novelInfo.LastChapter.VolumeName)
                };

                string strInsertChapterTreeSql;
                // The three SQL branches differ only in their extra columns: "1.8中文版" and versions
                // below 1.8 add nothing, other versions from 1.8 up to below 2.4 add attribute=0,
                // and 2.4 and above add an empty strchapterid; chaptertype 1 marks the row as a
                // volume heading.
                if (Configs.BaseConfig.CmsVersionNumber >= 1.8)
                {
                    if (Configs.BaseConfig.CmsVersionNumber < 2.4)
                    {
                        if (Configs.BaseConfig.CmsVersion == "1.8中文版")
                        {
                            strInsertChapterTreeSql = "insert into v9_books_" + chapterTreeDirIDInt + " (bookid,bookname,lastupdate,postdate,chaptername,listorder,chaptertype) values("
                              + novelInfo.PutID.ToString() + ",@bookname," + FormatText.GetNow() + "," + FormatText.GetNow() + ",@chaptername," + chapterPartID.ToString() + ",1)";
                        }
                        else
                        {
                            strInsertChapterTreeSql = "insert into v9_books_" + chapterTreeDirIDInt + " (bookid,bookname,lastupdate,postdate,chaptername,listorder,chaptertype,attribute) values("
                              + novelInfo.PutID.ToString() + ",@bookname," + FormatText.GetNow() + "," + FormatText.GetNow() + ",@chaptername," + chapterPartID.ToString() + ",1,0)";
                        }
                    }
                    else
                    {
                        strInsertChapterTreeSql = "insert into v9_books_" + chapterTreeDirIDInt + " (bookid,bookname,lastupdate,postdate,chaptername,listorder,chaptertype,strchapterid) values("
                         + novelInfo.PutID.ToString() + ",@bookname," + FormatText.GetNow() + "," + FormatText.GetNow() + ",@chaptername," + chapterPartID.ToString() + ",1,'')";
                    }
                }
                else
                {
                    strInsertChapterTreeSql = "insert into v9_books_" + chapterTreeDirIDInt + " (bookid,bookname,lastupdate,postdate,chaptername,listorder,chaptertype) values("
                     + novelInfo.PutID.ToString() + ",@bookname," + FormatText.GetNow() + "," + FormatText.GetNow() + ",@chaptername," + chapterPartID.ToString() + ",1)";
                }

                MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, strInsertChapterTreeSql, chapterTreeParameters);


                // The volume row took list order chapterPartID, so the chapter that follows moves
                // up one; with 5 existing rows the volume gets 6 and the chapter 7.
                novelInfo.LastChapter.PutID++;
                chapterPartID++;
                // From here on the book row's last-chapter text is the new volume name rather than
                // the last existing row's name.
                chapterTreePrevious = novelInfo.LastChapter.VolumeName;
                #endregion
            }
            #endregion

            #region 文章存库
            SpiderException.Debug("文件更新，<插入文章内容>");
            float chapterTreeDirIDFload2 = (chapterPartDirID / 10000);
            string chapterTreeDirIDInt2 = Math.Ceiling(chapterTreeDirIDFload2).ToString();

            MySqlParameter[] chapterPartParameters = new MySqlParameter[]
            {
                new MySqlParameter("@bookname", novelInfo.Name),
                new MySqlParameter("@chaptername", novelInfo.LastChapter.ChapterName)
            };

            string strInsertChapterPartSql;
            // Same version branching as the volume insert, but chaptertype is 0 and a size column
            // is filled from the chapter text.
            if (Configs.BaseConfig.CmsVersionNumber >= 1.8)
            {
                if (Configs.BaseConfig.CmsVersionNumber < 2.4)
                {
                    if (Configs.BaseConfig.CmsVersion == "1.8中文版")
                    {
                        // Size below 2.4 is twice the text length after full-width spaces,
                        // newlines, spaces, carriage returns and tabs are removed; for "ab cd\n"
                        // that is 4 characters, so size 8.
                        strInsertChapterPartSql = "insert into v9_books_" + chapterTreeDirIDInt2 + " (bookid,bookname,lastupdate,postdate,chaptername,listorder,size,chaptertype) values("
                     + novelInfo.PutID.ToString() + ",@bookname," + FormatText.GetNow() + "," + FormatText.GetNow() + ",@chaptername," + chapterPartID.ToString() + ","
                     + novelInfo.LastChapter.ChapterText.Replace("　", "").Replace("\n", "").Replace(" ", "").Replace("\r", "").Replace("\t", "").Length * 2 + ",0)";
                    }
                    else
                    {
                        strInsertChapterPartSql = "insert into v9_books_" + chapterTreeDirIDInt2 + " (bookid,bookname,lastupdate,postdate,chaptername,listorder,size,chaptertype,attribute) values("
                      + novelInfo.PutID.ToString() + ",@bookname," + FormatText.GetNow() + "," + FormatText.GetNow() + ",@chaptername," + chapterPartID.ToString() + ","
                      + novelInfo.LastChapter.ChapterText.Replace("　", "").Replace("\n", "").Replace(" ", "").Replace("\r", "").Replace("\t", "").Length * 2 + ",0,0)";
                    }
                }
                else
                {
                    // From 2.4 on, the <p>, </p> and <br> tags are also stripped and the length is
                    // stored without doubling.
                    strInsertChapterPartSql = "insert into v9_books_" + chapterTreeDirIDInt2 + " (bookid,bookname,lastupdate,postdate,chaptername,listorder,size,chaptertype,strchapterid) values("
                  + novelInfo.PutID.ToString() + ",@bookname," + FormatText.GetNow() + "," + FormatText.GetNow() + ",@chaptername," + chapterPartID.ToString() + ","
                  + novelInfo.LastChapter.ChapterText.Replace("　", "").Replace("\n", "").Replace(" ", "").Replace("\r", "").Replace("\t", "").Replace("<p>", "").Replace("</p>", "").Replace("<br>", "").Length + ",0,'')";
                }
            }
            else
            {
                strInsertChapterPartSql = "insert into v9_books_" + chapterTreeDirIDInt2 + " (bookid,bookname,lastupdate,postdate,chaptername,listorder,size,chaptertype) values("
              + novelInfo.PutID.ToString() + ",@bookname," + FormatText.GetNow() + "," + FormatText.GetNow() + ",@chaptername," + chapterPartID.ToString() + ","
              + novelInfo.LastChapter.ChapterText.Replace("　", "").Replace("\n", "").Replace(" ", "").Replace("\r", "").Replace("\t", "").Length * 2 + ",0)";
            }

            MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, strInsertChapterPartSql, chapterPartParameters);
            #endregion

            #region 再次从数据库得到正确的ComicPartChapterID
            // Takes the highest chapterid for the book as the id of the row just inserted.
            string sqlComicPartChapter = "select chapterid from v9_books_" + chapterTreeDirIDInt2 + " where bookid=" + novelInfo.PutID.ToString() + " order by chapterid desc limit 1";

            object objtChapterPartID = MySqlHelper.ExecuteScalar(MySqlHelper.ConnectionString, CommandType.Text, sqlComicPartChapter, null);
            if (objtChapterPartID == DBNull.Value)
            {
                // A DBNull result aborts the method with an exception naming the book and chapter,
                // after the database rows are written but before any file is written or the book
                // row is updated.
                throw new ApplicationException("文章入库后无法返回，小说名：" + novelInfo.Name + "，章节：" + novelInfo.LastChapter.ChapterName);
            }
            else
            {
                // Replaces the chapter's PutID with the real database id, which names the text
                // file and is stored as strlastchapterid.
                novelInfo.LastChapter.PutID = Convert.ToInt32(objtChapterPartID);
            }
            #endregion

            if (Configs.BaseConfig.TextMarkOfData)
            {
                // TextMark runs on the whole chapter object, so it may replace LastChapter and not
                // only its text.
                novelInfo.LastChapter = FormatText.TextMark(novelInfo.LastChapter);
            }

            novelInfo.LastChapter.ChapterText = FormatText.Typesetting(novelInfo.LastChapter.ChapterText);
            // Encoded line-break tags left after Typesetting are turned into Windows newlines.
            novelInfo.LastChapter.ChapterText = novelInfo.LastChapter.ChapterText.Replace("&lt;br /&gt;", "\r\n");

            SpiderException.Debug("文章更新，<排版处理完毕>");

            novelInfo.LastChapter.ChapterText = novelInfo.LastChapter.ChapterText.Trim();
            // Texts longer than 300 characters get a two-character full-width space indent if they
            // lack one; shorter texts are saved unchanged.
            if (novelInfo.LastChapter.ChapterText.Length > 300 && novelInfo.LastChapter.ChapterText.StartsWith("　　") == false)
            {
                novelInfo.LastChapter.ChapterText = "　　" + novelInfo.LastChapter.ChapterText;
            }
            #region 保存文章到分类目录

            // Files go to TxtDir, then a folder for PutID / 1000, then a folder for the book id,
            // so each group folder holds a range of books.
            string savedir = Config.TxtDir + "/" + (novelInfo.PutID / 1000) + "/" + novelInfo.PutID;
            if (Directory.Exists(savedir) == false)
            {
                Directory.CreateDirectory(savedir);
            }
            // Overwrites any existing file of the same chapter id and writes with the system
            // default encoding.
            StreamWriter swArticle = new StreamWriter(savedir + "/" + novelInfo.LastChapter.PutID + ".txt", false, Encoding.Default);
            swArticle.Write(novelInfo.LastChapter.ChapterText);
            swArticle.Close();
            #endregion

            SpiderException.Debug("章节更新，<更新章节完成>");
            #region


            // Status 2 is written for books whose task asks to hide them, otherwise 0.
            int statusId = 0;
            if (taskConfigInfo.Hidebook)
            {
                statusId = 2;
            }


            // The running book size grows by twice the final saved text length, measured after
            // typesetting and indenting, unlike the stripped size stored in the chapter row.
            novelInfo.Size = Convert.ToInt32(novelInfo.Size + novelInfo.LastChapter.ChapterText.Length * 2);
            novelInfo.LastupDate = FormatText.GetNow();

            MySqlParameter[] updateNovelParameters = new MySqlParameter[]
            {
                new MySqlParameter("@lastchapter", chapterTreePrevious),
                new MySqlParameter("@lastupdate", novelInfo.LastChapter.ChapterName)
            };

            string strUpdateNovelSql;
            // Versions from 1.8 up to below 2.4 also reset booktype to 0 and set lastvisit to now;
            // the other branches update the same remaining fields.
            if (Configs.BaseConfig.CmsVersionNumber >= 1.8)
            {
                if (Configs.BaseConfig.CmsVersionNumber < 2.4)
                {
                    // chapters receives chapterPartID, the list order of the inserted chapter,
                    // which is also the book's new row count including any volume row.
                    strUpdateNovelSql = "update v9_books set updatedate=" + FormatText.GetNow() + ",lastchapterid=" + chapterTreePreviousChapterID + ",lastchapter=@lastchapter,strlastchapterid='" + novelInfo.LastChapter.PutID
                        + "',lastupdate=@lastupdate,size=" + novelInfo.Size + ",chapters=" + chapterPartID + ",booktype=0,lastvisit=" + FormatText.GetNow() + ",isclose=0,status=" + statusId + " where bookid=" + novelInfo.PutID;
                }
                else
                {
                    strUpdateNovelSql = "update v9_books set updatedate=" + FormatText.GetNow() + ",lastchapterid=" + chapterTreePreviousChapterID + ",lastchapter=@lastchapter,strlastchapterid='" + novelInfo.LastChapter.PutID
                        + "',lastupdate=@lastupdate,size=" + novelInfo.Size + ",chapters=" + chapterPartID + ",isclose=0,status=" + statusId + " where bookid=" + novelInfo.PutID;
                }
            }
            else
            {
                strUpdateNovelSql = "update v9_books set updatedate=" + FormatText.GetNow() + ",lastchapterid=" + chapterTreePreviousChapterID + ",lastchapter=@lastchapter,strlastchapterid='" + novelInfo.LastChapter.PutID
                    + "',lastupdate=@lastupdate,size=" + novelInfo.Size + ",chapters=" + chapterPartID + ",isclose=0,status=" + statusId + " where bookid=" + novelInfo.PutID;
            }

            MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, strUpdateNovelSql, updateNovelParameters);
            #endregion
            // Returns the same LastChapter object, or the one TextMark produced, now carrying the
            // database id and the final saved text.
            return novelInfo.LastChapter;
        }

    }
}
