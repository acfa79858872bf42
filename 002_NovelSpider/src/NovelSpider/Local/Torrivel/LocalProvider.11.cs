/*
 * Inserts a crawled novel into the MySQL site database, then builds the local records that depend
 * on the new row. InsertNovel builds one of several INSERT statements, chosen by the pinyin option
 * and the CMS version, and runs it. It then reads the row back by name and author to learn its
 * PutID and last chapter, and hands the novel to CreateIndex. Title tags and the cover file both
 * depend on that PutID, so they must come after the read-back. SqlLiteral escapes each text value
 * that is spliced into the statements.
 */
using System;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using MySql.Data.MySqlClient;

using NovelSpider.Common;
using NovelSpider.Config;
using NovelSpider.Entity;

using PanGu;

using StringLookup = StringTable.StringLookup;

namespace NovelSpider.Local.Torrivel
{
    public partial class LocalProvider : ILocalProvider
    {
        #region 实现接口
        /// <summary>
        /// Returns the same NovelInfo it was given, changed in place: IsNew is cleared, PutID,
        /// LastChapter and the pinyin fields come from the stored row, and the cover is saved and
        /// disposed.
        /// </summary>
        public NovelInfo InsertNovel(NovelInfo novelInfo_0)
        {
            #region 获取是否需要采集封面,数据库保存的字段　如果没有封面就没有图片字段
            // num is 1 when there is a usable cover and 0 otherwise. The same value goes into the
            // insert's image field and later decides whether the JPEG is written. A cover 5 pixels
            // high or less counts as missing.
            int num = 0;
            // Any exception while reading the cover, such as a null Cover, leaves num at 0, so a
            // missing image never stops the insert.
            try
            {
                if (novelInfo_0.Cover.Height > 5)
                    num = 1;
                else
                    num = 0;
            }
            catch (Exception)
            {
                num = 0;
            }
            // Cleared first so that when the pinyin branch is not taken, or no row is read back,
            // both pinyin fields stay empty instead of holding stale values.
            novelInfo_0.PinYin = "";
            novelInfo_0.PinYinSan = "";
            #endregion
            // Both conditions must hold: the number-or-pinyin setting must equal the save-pinyin
            // option, and HaveFunction must contain "AddTag". Otherwise the second region runs.
            if (Configs.BaseConfig.NumOrPinyin == "保存拼音".ToString() && !(Configs.HaveFunction.IndexOf("AddTag") < 0))
            {
                #region 保存拼音分类
                string text;
                // The insert depends on CmsVersion: below 1.8, at least 2.4, from 1.8 below 2.4,
                // and one exact version string handled by the last branch.
                if (!(Configs.BaseConfig.CmsVersionNumber >= 1.8))
                {
                    // Each branch joins fragments from the string table with escaped field values
                    // into one SQL text. Branches differ only in the fragments and fields they
                    // include, such as SmallSortID, RuleID and the count of timestamps.
                    text = string.Concat(new string[]
                    {
                        StringLookup.GetString(50688) + FormatText.GetNow().ToString() + StringLookup.GetString(48840) + FormatText.GetNow().ToString(),
                        StringLookup.GetString(48840) + SqlLiteral(novelInfo_0.Name) + StringLookup.GetString(48840) + SqlLiteral(PinyinConverter.Convert4Hz2Py(novelInfo_0.Name)) + StringLookup.GetString(48840) + SqlLiteral(FormatText.ToChineseSpell(novelInfo_0.Name)),
                        StringLookup.GetString(48840) + SqlLiteral(novelInfo_0.Author) + StringLookup.GetString(48850) + novelInfo_0.LagerSortID.ToString(),
                        StringLookup.GetString(48840) + SqlLiteral(novelInfo_0.Intro.Replace("'", "")) + StringLookup.GetString(48900) + FormatText.GetNow().ToString() + StringLookup.GetString(48972) + novelInfo_0.Degree.ToString(),
                        StringLookup.GetString(48840) + num.ToString() + StringLookup.GetString(48990) + SqlLiteral(novelInfo_0.Keyword) + StringLookup.GetString(51382)
                    });
                }
                else if (Configs.BaseConfig.CmsVersionNumber >= 2.4)
                {
                    text = string.Concat(new string[]
                    {
                        StringLookup.GetString(49892) + FormatText.GetNow().ToString() + StringLookup.GetString(48840) + FormatText.GetNow().ToString() + StringLookup.GetString(48840) + FormatText.GetNow().ToString(),
                        StringLookup.GetString(48840) + SqlLiteral(novelInfo_0.Name) + StringLookup.GetString(48840) + SqlLiteral(PinyinConverter.Convert4Hz2Py(novelInfo_0.Name)) + StringLookup.GetString(48840) + SqlLiteral(FormatText.ToChineseSpell(novelInfo_0.Name)),
                        StringLookup.GetString(48840) + SqlLiteral(novelInfo_0.Author) + StringLookup.GetString(50588) + novelInfo_0.LagerSortID.ToString() + StringLookup.GetString(48840) + novelInfo_0.SmallSortID.ToString(),
                        StringLookup.GetString(48840) + SqlLiteral(novelInfo_0.Intro.Replace("'", "")) + StringLookup.GetString(50622) + FormatText.GetNow().ToString() + StringLookup.GetString(48840) + novelInfo_0.Degree.ToString(),
                        StringLookup.GetString(48840) + num.ToString() + StringLookup.GetString(48990) + SqlLiteral(novelInfo_0.Keyword) + StringLookup.GetString(49004) + novelInfo_0.RuleID.ToString() + StringLookup.GetString(49056)
                    });
                }
                else if (!(Configs.BaseConfig.CmsVersion == StringLookup.GetString(39344)))
                {
                    text = string.Concat(new string[]
                    {
                        StringLookup.GetString(49066) + FormatText.GetNow().ToString() + StringLookup.GetString(48840) + FormatText.GetNow().ToString(),
                        StringLookup.GetString(48840) + SqlLiteral(novelInfo_0.Name) + StringLookup.GetString(48840) + SqlLiteral(PinyinConverter.Convert4Hz2Py(novelInfo_0.Name)) + StringLookup.GetString(48840) + SqlLiteral(FormatText.ToChineseSpell(novelInfo_0.Name)),
                        StringLookup.GetString(48840) + SqlLiteral(novelInfo_0.Author) + StringLookup.GetString(48850) + novelInfo_0.LagerSortID.ToString() + StringLookup.GetString(48840) + novelInfo_0.SmallSortID.ToString(),
                        StringLookup.GetString(48840) + SqlLiteral(novelInfo_0.Intro.Replace("'", "")) + StringLookup.GetString(48900) + FormatText.GetNow().ToString() + StringLookup.GetString(48972) + novelInfo_0.Degree.ToString(),
                        StringLookup.GetString(48840) + num.ToString() + StringLookup.GetString(48990) + SqlLiteral(novelInfo_0.Keyword) + StringLookup.GetString(49004) + FormatText.GetNow().ToString() + StringLookup.GetString(49026) + novelInfo_0.RuleID.ToString() + StringLookup.GetString(49056)
                    });
                }
                else
                {
                    text = string.Concat(new string[]
                    {
                        StringLookup.GetString(47988) + FormatText.GetNow().ToString() + StringLookup.GetString(48840) + FormatText.GetNow().ToString() + StringLookup.GetString(48840) + FormatText.GetNow().ToString(),
                        StringLookup.GetString(48840) + SqlLiteral(novelInfo_0.Name) + StringLookup.GetString(48840) + SqlLiteral(PinyinConverter.Convert4Hz2Py(novelInfo_0.Name)) + StringLookup.GetString(48840) + SqlLiteral(FormatText.ToChineseSpell(novelInfo_0.Name)),
                        StringLookup.GetString(48840) + SqlLiteral(novelInfo_0.Author) + StringLookup.GetString(48850) + novelInfo_0.LagerSortID.ToString() + StringLookup.GetString(48840) + novelInfo_0.SmallSortID.ToString(),
                        StringLookup.GetString(48840) + SqlLiteral(novelInfo_0.Intro.Replace("'", "")) + StringLookup.GetString(48900) + FormatText.GetNow().ToString() + StringLookup.GetString(48972) + novelInfo_0.Degree.ToString(),
                        StringLookup.GetString(48840) + num.ToString() + StringLookup.GetString(48990) + SqlLiteral(novelInfo_0.Keyword) + StringLookup.GetString(49004) + FormatText.GetNow().ToString() + StringLookup.GetString(49026) + novelInfo_0.RuleID.ToString() + StringLookup.GetString(49056)
                    });
                }
                // Runs without parameters, because every value is already inlined into the text.
                // Text fields depend on SqlLiteral, and Intro also has its single quotes removed
                // before escaping.
                MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, text, null);
                // Cleared right after the insert, before the read-back, so the flag is false even
                // when no row is found.
                novelInfo_0.IsNew = false;

                // The row is found again by name and author, not by an insert id. If two novels
                // share both, the first row the reader returns decides the PutID.
                string sql = StringLookup.GetString(51396) + SqlLiteral(novelInfo_0.Name) + StringLookup.GetString(51602) + SqlLiteral(novelInfo_0.Author) + "'";
                using (MySqlDataReader mySqlDataReader = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, sql, null))
                {
                    // When no row matches, PutID keeps whatever value the caller supplied, no
                    // index is built, and the tag and cover steps below still use that PutID.
                    if (mySqlDataReader.Read())
                    {
                        novelInfo_0.PinYin = mySqlDataReader["Pin"].ToString();
                        // Keeps at most the first three characters of the stored pinyin. For
                        // example, "zhangsan" becomes "zha", and "ab" stays "ab".
                        novelInfo_0.PinYinSan = novelInfo_0.PinYin.Length > 3 ? novelInfo_0.PinYin.Substring(0, 3) : novelInfo_0.PinYin;
                        novelInfo_0.PutID = Convert.ToInt32(mySqlDataReader["PutID"]);
                        // LastChapter is filled from the stored row's "Chinese" column, and its
                        // volume gets the fixed manual-add label, before CreateIndex reads the
                        // novel.
                        novelInfo_0.LastChapter.ChapterName = mySqlDataReader["Chinese"].ToString();
                        novelInfo_0.LastChapter.VolumeName = "手动添加";
                        // Every output format flag comes from BaseConfig, so which files are
                        // generated is set by configuration, not by this method.
                        CreateIndex(novelInfo_0, Configs.BaseConfig.IndexHtml, Configs.BaseConfig.FullHtml, Configs.BaseConfig.CreateOPF, Configs.BaseConfig.CreateZIP, Configs.BaseConfig.CreateTXT, Configs.BaseConfig.CreateUMD, Configs.BaseConfig.CreateJAR, Configs.BaseConfig.CreateCHM, false, false, 0);
                    }
                }
                #endregion
            }
            else
            {
                #region 保存拼音分类2

                string text2;
                // Same version split as the first region. Here the lowest-version statement
                // carries only the ToChineseSpell form of the name, not the Convert4Hz2Py form.
                if (!(Configs.BaseConfig.CmsVersionNumber >= 1.8))
                {
                    text2 = string.Concat(new string[]
                    {
                        StringLookup.GetString(51686) + FormatText.GetNow().ToString() + StringLookup.GetString(48840) + FormatText.GetNow().ToString(),
                        StringLookup.GetString(48840) + SqlLiteral(novelInfo_0.Name) + StringLookup.GetString(48840) + SqlLiteral(FormatText.ToChineseSpell(novelInfo_0.Name)),
                        StringLookup.GetString(48840) + SqlLiteral(novelInfo_0.Author) + StringLookup.GetString(52352) + novelInfo_0.LagerSortID.ToString(),
                        StringLookup.GetString(48840) + SqlLiteral(novelInfo_0.Intro.Replace("'", "")) + StringLookup.GetString(48900) + FormatText.GetNow().ToString() + StringLookup.GetString(48972) + novelInfo_0.Degree.ToString(),
                        StringLookup.GetString(48840) + num.ToString() + StringLookup.GetString(48990) + SqlLiteral(novelInfo_0.Keyword) + StringLookup.GetString(51382)
                    });
                }
                else if (Configs.BaseConfig.CmsVersionNumber >= 2.4)
                {
                    text2 = string.Concat(new string[]
                    {
                        StringLookup.GetString(49892) + FormatText.GetNow().ToString() + StringLookup.GetString(48840) + FormatText.GetNow().ToString() + StringLookup.GetString(48840) + FormatText.GetNow().ToString(),
                        StringLookup.GetString(48840) + SqlLiteral(novelInfo_0.Name) + StringLookup.GetString(48840) + SqlLiteral(PinyinConverter.Convert4Hz2Py(novelInfo_0.Name)) + StringLookup.GetString(48840) + SqlLiteral(FormatText.ToChineseSpell(novelInfo_0.Name)),
                        StringLookup.GetString(48840) + SqlLiteral(novelInfo_0.Author) + StringLookup.GetString(50588) + novelInfo_0.LagerSortID.ToString() + StringLookup.GetString(48840) + novelInfo_0.SmallSortID.ToString(),
                        StringLookup.GetString(48840) + SqlLiteral(novelInfo_0.Intro.Replace("'", "")) + StringLookup.GetString(50622) + FormatText.GetNow().ToString() + StringLookup.GetString(48840) + novelInfo_0.Degree.ToString(),
                        StringLookup.GetString(48840) + num.ToString() + StringLookup.GetString(48990) + SqlLiteral(novelInfo_0.Keyword) + StringLookup.GetString(49004) + novelInfo_0.RuleID.ToString() + StringLookup.GetString(49056)
                    });
                }
                else if (!(Configs.BaseConfig.CmsVersion == StringLookup.GetString(39344)))
                {
                    text2 = string.Concat(new string[]
                    {
                        StringLookup.GetString(49066) + FormatText.GetNow().ToString() + StringLookup.GetString(48840) + FormatText.GetNow().ToString(),
                        StringLookup.GetString(48840) + SqlLiteral(novelInfo_0.Name) + StringLookup.GetString(48840) + SqlLiteral(PinyinConverter.Convert4Hz2Py(novelInfo_0.Name)) + StringLookup.GetString(48840) + SqlLiteral(FormatText.ToChineseSpell(novelInfo_0.Name)),
                        StringLookup.GetString(48840) + SqlLiteral(novelInfo_0.Author) + StringLookup.GetString(48850) + novelInfo_0.LagerSortID.ToString() + StringLookup.GetString(48840) + novelInfo_0.SmallSortID.ToString(),
                        StringLookup.GetString(48840) + SqlLiteral(novelInfo_0.Intro.Replace("'", "")) + StringLookup.GetString(48900) + FormatText.GetNow().ToString() + StringLookup.GetString(48972) + novelInfo_0.Degree.ToString(),
                        StringLookup.GetString(48840) + num.ToString() + StringLookup.GetString(48990) + SqlLiteral(novelInfo_0.Keyword) + StringLookup.GetString(49004) + FormatText.GetNow().ToString() + StringLookup.GetString(49026) + novelInfo_0.RuleID.ToString() + StringLookup.GetString(49056)
                    });
                }
                else
                {
                    text2 = string.Concat(new string[]
                    {
                        StringLookup.GetString(47988) + FormatText.GetNow().ToString() + StringLookup.GetString(48840) + FormatText.GetNow().ToString() + StringLookup.GetString(48840) + FormatText.GetNow().ToString(),
                        StringLookup.GetString(48840) + SqlLiteral(novelInfo_0.Name) + StringLookup.GetString(48840) + SqlLiteral(PinyinConverter.Convert4Hz2Py(novelInfo_0.Name)) + StringLookup.GetString(48840) + SqlLiteral(FormatText.ToChineseSpell(novelInfo_0.Name)),
                        StringLookup.GetString(48840) + SqlLiteral(novelInfo_0.Author) + StringLookup.GetString(48850) + novelInfo_0.LagerSortID.ToString() + StringLookup.GetString(48840) + novelInfo_0.SmallSortID.ToString(),
                        StringLookup.GetString(48840) + SqlLiteral(novelInfo_0.Intro.Replace("'", "")) + StringLookup.GetString(48900) + FormatText.GetNow().ToString() + StringLookup.GetString(48972) + novelInfo_0.Degree.ToString(),
                        StringLookup.GetString(48840) + num.ToString() + StringLookup.GetString(48990) + SqlLiteral(novelInfo_0.Keyword) + StringLookup.GetString(49004) + FormatText.GetNow().ToString() + StringLookup.GetString(49026) + novelInfo_0.RuleID.ToString() + StringLookup.GetString(49056)
                    });
                }
                MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, text2, null);
                novelInfo_0.IsNew = false;

                // Uses a different lookup fragment from the first region, and only PutID and
                // Chinese are read. PinYin and PinYinSan therefore stay empty on this path.
                string sql2 = StringLookup.GetString(52400) + SqlLiteral(novelInfo_0.Name) + StringLookup.GetString(51602) + SqlLiteral(novelInfo_0.Author) + "'";
                using (MySqlDataReader mySqlDataReader2 = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, sql2, null))
                {
                    if (mySqlDataReader2.Read())
                    {
                        novelInfo_0.PutID = Convert.ToInt32(mySqlDataReader2["PutID"]);
                        novelInfo_0.LastChapter.ChapterName = mySqlDataReader2["Chinese"].ToString();
                        novelInfo_0.LastChapter.VolumeName = "手动添加";
                        CreateIndex(novelInfo_0, Configs.BaseConfig.IndexHtml, Configs.BaseConfig.FullHtml, Configs.BaseConfig.CreateOPF, Configs.BaseConfig.CreateZIP, Configs.BaseConfig.CreateTXT, Configs.BaseConfig.CreateUMD, Configs.BaseConfig.CreateJAR, Configs.BaseConfig.CreateCHM, false, false, 0);
                    }
                }
                #endregion
            }
            // The id is captured once, after the read-back, and every tag row below is keyed to
            // it.
            int num2 = novelInfo_0.PutID;
            if (Configs.BaseConfig.InnerTagLink)
            {
                // Loads the PanGu dictionaries before a Segment instance is built and asked to
                // split the title.
                Segment.Init();
                new StringBuilder();
                foreach (WordInfo wordInfo in new Segment().DoSegment(novelInfo_0.Name))
                {
                    // Single-character words and null entries are skipped, so only words of two or
                    // more characters become tags.
                    if (wordInfo != null && wordInfo.Word.Length > 1)
                    {
                        // A word joins linkTitles only when the list already exists, is non-empty
                        // and lacks the word. An empty or null list is never seeded here.
                        if (this.linkTitles != null && this.linkTitles.Count > 0 && !this.linkTitles.Contains(wordInfo.Word))
                        {
                            this.linkTitles.Add(wordInfo.Word);
                        }
                        // nid and tagSize are numbers concatenated into the text, while the word
                        // itself goes through the @tags parameter. INSERT IGNORE makes MySQL skip
                        // a row that would break a unique key, so repeat words or reruns do not
                        // raise errors.
                        string text3 = "Insert Ignore Into `xs_tags` set nid = " + num2.ToString() + ",tags = @tags, tagSize = " + wordInfo.Word.Length.ToString() + ", addtime = 0;";
                        MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, text3, new MySqlParameter[] { new MySqlParameter("@tags", wordInfo.Word) });
                    }
                }
            }
            // Only covers that passed the height check at the top are written.
            if (num != 0)
            {
                // Images are grouped into thousand-sized buckets by integer division. PutID 12345
                // gives ImageDir\12\12345, and the file inside is 12345.jpg.
                string path = Config.ImageDir + "\\" + (novelInfo_0.PutID / 1000).ToString() + "\\" + novelInfo_0.PutID.ToString();
                if (!Directory.Exists(path))
                {
                    // CreateDirectory also creates any missing parent folders, so the bucket
                    // directory need not exist beforehand.
                    Directory.CreateDirectory(path);
                }
                // The image is re-encoded as JPEG whatever its source format, and any existing
                // file at that path is overwritten.
                novelInfo_0.Cover.Save(path + "\\" + novelInfo_0.PutID.ToString() + ".jpg", ImageFormat.Jpeg);
                // The cover is disposed once saved, so callers must not use novelInfo_0.Cover
                // after this method returns when a cover was written.
                novelInfo_0.Cover.Dispose();
            }
            return novelInfo_0;
        }
        /// <summary>
        /// Does nothing with the novel or string_0 and returns 0 on every call.
        /// </summary>
        public int InsertVolume(NovelInfo novelInfo_0, string string_0)
        {
            return 0;
        }

        /// <summary>
        /// Turns a null value into an empty string, and escapes any other value so it can sit
        /// between single quotes in the hand-built SQL. The global:: prefix ties the call to the
        /// MySql.Data library's MySqlHelper, not to the MySqlHelper used above for ConnectionString
        /// and the execute calls.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            return value == null ? "" : global::MySql.Data.MySqlClient.MySqlHelper.EscapeString(value);
        }
        #endregion
    }
}
