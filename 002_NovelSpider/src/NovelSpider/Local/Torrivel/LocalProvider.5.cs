/*
 * Builds one WAP chapter page and writes it out as a static file. When pre_next is set, three
 * MySQL queries on the chapter table supply the current chapter's stored name and content column,
 * then the names of the nearest lower-id and higher-id chapters of the same article. The method
 * then fills a page template with novel, site and navigation values and loads the chapter text
 * from the txt store when none was passed in. It filters that text and may swap it for a
 * short-chapter notice. Finally it fills the WAP template file, passes it through ReplaceContents
 * and writes it under the WAP html directory.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using NovelSpider.Config;
using NovelSpider.Entity;
using NovelSpider.Local;
using NovelSpider.Common;
using MySql.Data.MySqlClient;
using PanGu;
using Newtonsoft.Json;
using ICSharpCode.SharpZipLib.Zip;

namespace NovelSpider.Local.Torrivel
{
    public partial class LocalProvider : ILocalProvider
    {
        #region ILocalProvider 成员
        
        /// <summary>
        /// 生成WAP章节
        /// </summary>
        public void CreateWapChapter(NovelInfo novelInfo, ChapterInfo chapterInfo, bool pre_next, int preCID, int nextCID, string strChapterName, string strDesc, string strVolumeName)
        {
            // dbtime stays empty unless the current-chapter query returns a row; later it fills
            // the chapter-time marker in the WAP page.
            string strPreChapterName = "", strNextChapterName = "",dbtime="";

            // With pre_next false no query runs. Both neighbour names stay empty and ChapterName
            // keeps the caller's value.
            if (pre_next)
            {
                // volumeNum is the article id divided by 10000 as a float and rounded up. For
                // example, PutID 12345 gives 1.2345, then 2. The same value is computed again for
                // the neighbour queries.
                string strPreVolumeNum = Math.Ceiling(Convert.ToDouble(novelInfo.PutID / 10000f)).ToString();
                string strPreQuery = Configs.BaseConfig.CmsVersionNumber >= 2.4
                    ? "SELECT * FROM chapter where volumeNum =" + strPreVolumeNum + "  and id =" + chapterInfo.PutID.ToString() + ""
                    : "SELECT * FROM chapter where volumeNum =" + strPreVolumeNum + "  and id =" + chapterInfo.PutID.ToString() + "";
                using (MySqlDataReader reader = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, System.Data.CommandType.Text, strPreQuery, null))
                {
                    // Only the first row is used, and it overwrites the caller's ChapterName with
                    // the stored name. With no row, ChapterName and dbtime are left as they were.
                    if (reader.Read())
                    {
                        chapterInfo.ChapterName = reader["chaptername"].ToString() ;
                        int PreCid = Convert.ToInt32(reader["id"]);
                        string PreX = reader["display"].ToString();
                        dbtime = Configs.BaseConfig.CmsVersionNumber >= 2.4 ? reader["content"].ToString() : reader["content"].ToString();
                    }
                    reader.Close();
                }
                SpiderException.Debug("获取正文完成！");

                string strPreVolume = Math.Ceiling(Convert.ToDouble(novelInfo.PutID / 10000f)).ToString();
                // The previous chapter is the largest id below the current one within the same
                // article and volumeNum, picked by ORDER BY id DESC limit 1.
                string strPreChapterQuery = "SELECT * FROM chapter where volumeNum =" + strPreVolume + " and id <" + chapterInfo.PutID.ToString() + " and articleid=" + novelInfo.PutID.ToString() + " ORDER BY id DESC limit 1";
                using (MySqlDataReader reader = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, System.Data.CommandType.Text, strPreChapterQuery, null))
                {
                    if (reader.Read())
                    {
                        int Cid = Convert.ToInt32(reader["id"]);
                        strPreChapterName = reader["chaptername"].ToString();
                    }
                    else 
                    {
                        // With no earlier chapter, a fixed text takes the place of the
                        // previous-chapter name in the page.
                        strPreChapterName = "没有了！";
                    }
                    reader.Close();
                }
                SpiderException.Debug("上一页完成！");

                string strNextVolumeNum = Math.Ceiling(Convert.ToDouble(novelInfo.PutID / 10000f)).ToString();               
                // The next chapter is the smallest id above the current one within the same
                // article and volumeNum.
                string strNextQuery = "SELECT * FROM chapter where volumeNum =" + strNextVolumeNum + " and id >" + chapterInfo.PutID.ToString() + " and articleid=" + novelInfo.PutID.ToString() + " ORDER BY id limit 1";
                using (MySqlDataReader reader = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, System.Data.CommandType.Text, strNextQuery, null))
                {
                    if (reader.Read())
                    {
                        int nextCid = Convert.ToInt32(reader["id"]);
                        strNextChapterName = reader["chaptername"].ToString();
                    }
                    else
                    {
                        strNextChapterName = "没有了！";
                    }
                    reader.Close();
                }
            }

            // The method returns without writing anything only when the txt file is missing and
            // ChapterName is still null. The path is TxtDir/(PutID/1000)/PutID/chapterId.txt, so
            // article 12345, chapter 678 gives TxtDir/12/12345/678.txt.
            if (!File.Exists(Config.TxtDir + "/" + (novelInfo.PutID / 1000).ToString() + "/" + novelInfo.PutID.ToString() + "/" + chapterInfo.PutID.ToString() + ".txt") && chapterInfo.ChapterName == null)
            {
                return;
            }

            SpiderException.Debug("开始读取章节模板！");

            // The replacements run in order over the whole string, so a later pattern can match
            // text inserted by an earlier one. Here the content tag is first turned into the very
            // marker that the next call replaces with the author.
            string cpContent = Config.TempletsContent
                .Replace("{subarticle:content}", "文章内容")
                .Replace("文章内容", novelInfo.Author)
                .Replace("文章名", novelInfo.Name)
                .Replace("文章章节名", chapterInfo.ChapterName)
                .Replace("文章章节时间", chapterInfo.ChapterName)
                .Replace("文章大分类", novelInfo.LagerSort)
                .Replace("关键词", Config.JieqiDefine["JIEQI_SITE_NAME"].ToString())
                .Replace("字符编码", Config.JieqiCharset)
                .Replace("网站地址", Config.JieqiDefine["JIEQI_URL"].ToString())
                .Replace("文章简介", Config.JieqiDefine["JIEQI_SITE_DESCRIPTION"].ToString())
                .Replace("章节内容", Config.JieqiAuthor)
                .Replace("网站名", Config.JieqiDefine["JIEQI_SITE_NAME"].ToString())
                .Replace("网站版权", Config.JieqiDefine["JIEQI_URL"].ToString())
                .Replace("中文数字", chapterInfo.VolumeName);

            // Several tags are turned into the prepage and nextpage markers, which the navigation
            // steps below resolve to URLs. The lastupdate tag becomes a marker that is later
            // replaced with NextEndHtmlUrl.
            cpContent = cpContent.Replace("{article:updatetime}", "{subarticle:prepage}/").Replace("{subarticle:author}", "{subarticle:prepage}/").Replace("{subarticle:lastchapter}", "{subarticle:nextpage}/").Replace("{subarticle:lastupdate}", "openwaptelecom.sogou{/subarticle:lastupdate}");

            // A null or empty chapter name or description clears its marker, so no marker text is
            // left in the page.
            if (string.IsNullOrEmpty(strChapterName))
                cpContent = cpContent.Replace("章节名", "");
            else
                cpContent = cpContent.Replace("章节名", strChapterName);

            cpContent = string.IsNullOrEmpty(strDesc)
                ? cpContent.Replace("简介名", "")
                : cpContent.Replace("简介名", strDesc);

            // iconv is the article's package number: PutID/1000 with integer division, so 12345
            // gives 12. It fills [articlepack] in the first-page and last-page URLs.
            int iconv = novelInfo.PutID / 1000;

            string PrevFirstHtmlUrl = Configs.BaseConfig.PrevFirstHtmlUrl
                .Replace("[articleid]", novelInfo.PutID.ToString())
                .Replace("[articlepack]", iconv.ToString());

            iconv = novelInfo.PutID/1000;

            string NextEndHtmlUrl = Configs.BaseConfig.NextEndHtmlUrl
                .Replace("[articleid]", novelInfo.PutID.ToString())
                .Replace("[articlepack]", iconv.ToString());

            // A preCID of 0 means there is no previous chapter. The link then points to
            // PrevFirstHtmlUrl and {chapter:prepage} is removed. Otherwise the link is preCID
            // followed by "/" when PrevNextPageSuffix is "/", or else the Jieqi chapter suffix;
            // for example, 677 with ".html" gives "677.html".
            cpContent = preCID == 0
                ? cpContent.Replace("{subarticle:prepage}/", PrevFirstHtmlUrl).Replace("{chapter:prepage}", "")
                : cpContent.Replace("{subarticle:prepage}/",
                    preCID + (Configs.BaseConfig.PrevNextPageSuffix ==
                              "/"
                        ? "/"
                        : Config.JieqiArticleConfigs["JIEQI_CHAPTER_SUFFIX"].ToString()))
                    .Replace("pre_cid", preCID.ToString())
                    .Replace("{chapter:prepage}", preCID + "/");
            // The next link follows the same rule, using NextEndHtmlUrl when nextCID is 0. The
            // chain then fills the remaining id, site-URL and neighbour-name markers; those names
            // are empty when pre_next was false.
            cpContent = (nextCID == 0
                    ? cpContent.Replace("{subarticle:nextpage}/", NextEndHtmlUrl)
                        .Replace("{chapter:nextpage}", "")
                    : cpContent.Replace("{subarticle:nextpage}/",
                        nextCID +
                        (Configs.BaseConfig.PrevNextPageSuffix ==
                         "/"
                            ? "/"
                            : Config.JieqiArticleConfigs["JIEQI_CHAPTER_SUFFIX"].ToString()))
                        .Replace("next_cid", nextCID.ToString())
                        .Replace("{chapter:nextpage}", nextCID + "/"))
                .Replace("{subarticle:nextendpage}", Configs.BaseConfig.NextEndHtmlUrl)
                .Replace("网站版权", Configs.BaseConfig.NextEndHtmlUrl)
                .Replace("openwaptelecom.sogou{/subarticle:lastupdate}", Configs.BaseConfig.NextEndHtmlUrl)
                .Replace("增章节正文", novelInfo.PutID.ToString())
                .Replace("章章节正文", chapterInfo.PutID.ToString())
                .Replace("域名", Config.JieqiDefine["JIEQI_URL"].ToString())
                .Replace("{article:siteurl}", Config.JieqiDefine["JIEQI_URL"] + "/modules/article/")
                .Replace("本站所有小说皆来自互联网,如果侵犯了作者的权益.",
                    Config.JieqiDefine["JIEQI_URL"] + "/modules/article/reader.php?aid=" + novelInfo.PutID)
                .Replace("上一篇", strPreChapterName)
                .Replace("下一篇", strNextChapterName);

            // The catalog marker is filled by CreateNav for the novel's large category id.
            cpContent = cpContent.Replace("{article_catalog}", CreateNav(novelInfo.LagerSortID));


            // URL_DEFINE takes the article config value when it is non-empty; otherwise it takes
            // the site URL plus a fixed content path.
            cpContent =Config.JieqiArticleConfigs["URL_DEFINE"].ToString() != ""
                ? cpContent.Replace("URL_DEFINE", Config.JieqiArticleConfigs["URL_DEFINE"].ToString())
                : cpContent.Replace("URL_DEFINE", Config.JieqiDefine["JIEQI_URL"].ToString() + "/Content/books_new");

            SpiderException.Debug("章节内容处理完成！");

            // TextMark returns a chapter object that replaces chapterInfo, so every later read
            // uses the marked text.
            if (Configs.BaseConfig.TextMarkOfHtml)
            {
                chapterInfo = FormatText.TextMark(chapterInfo);
            }

            // The text is read from the same txt path only when none was supplied. A missing file
            // yields an empty string, and the read uses the system default encoding.
            if (chapterInfo.ChapterText == null)
            {
                string strFile = Config.TxtDir + "/" + (novelInfo.PutID / 1000).ToString() + "/" +
                                 novelInfo.PutID.ToString() + "/" + chapterInfo.PutID.ToString() + ".txt";
                chapterInfo.ChapterText = File.Exists(strFile) ? File.ReadAllText(strFile, Encoding.Default) : "";
                
            }

            string strOutputContent = chapterInfo.ChapterText;
            string strOutputContentWap = chapterInfo.ChapterText;

            // With Translate off, the HTML copy reduces four &nbsp; to two and the WAP copy drops
            // full-width indent spaces.
            if (!Configs.BaseConfig.Translate)
            {
                strOutputContent = strOutputContent.Replace("&nbsp;&nbsp;&nbsp;&nbsp;", "&nbsp;&nbsp;");
                strOutputContentWap = strOutputContentWap.Replace("　　", "");
            }

            // Line breaks are normalised to <br /> plus a full-width indent before Badwords
            // filtering. An empty result is reported through EmptyTXT, but the page is still
            // generated.
            string value = FormatText.Badwords(strOutputContent
                .Replace(@"&NewLine;", "")
                .Replace(@"<br> ", @"<br>　　")
                .Replace(@"<br> ", @"<br>　　")
                .Replace(@"<br> ", @"<br>　　")
                .Replace(@"<br>　　", @"<br />　　"));
            if (value == "")
            {
                SpiderException.EmptyTXT(novelInfo.Name, novelInfo.PutID,
                    chapterInfo.ChapterName, chapterInfo.PutID);
            }
            // The short-chapter notice applies only when it is enabled, its configured text is not
            // blank once newlines are removed, and the original text length is at most
            // SizeNullChapter. The notice then replaces the body, filled with the same site
            // markers and with the package number in place of the article-id marker.
            if (Configs.BaseConfig.OpenNullChapter && Configs.BaseConfig.NullChapter.Replace("\n", "").Trim() != "" && chapterInfo.ChapterText.Length <= Configs.BaseConfig.SizeNullChapter)
            {
                System.Text.Encoding gb = System.Text.Encoding.GetEncoding("gb2312");
                byte[] gbarr = gb.GetBytes(chapterInfo.ChapterText);
                value = Configs.BaseConfig.NullChapter.ToString().Replace("增章节正文",
                        Convert.ToString(novelInfo.PutID / 1000))
                    .Replace("文章内容", novelInfo.Author)
                    .Replace("文章名", novelInfo.Name)
                    .Replace("文章章节名", chapterInfo.ChapterName)
                    .Replace("文章大分类", novelInfo.LagerSort)
                    .Replace("关键词", Config.JieqiDefine["JIEQI_SITE_NAME"].ToString())
                    .Replace("字符编码", Config.JieqiCharset)
                    .Replace("网站地址", Config.JieqiDefine["JIEQI_URL"].ToString())
                    .Replace("文章简介", Config.JieqiDefine["JIEQI_SITE_DESCRIPTION"].ToString())
                    .Replace("章节内容", Config.JieqiAuthor)
                    .Replace("网站名", Config.JieqiDefine["JIEQI_SITE_NAME"].ToString())
                    .Replace("网站版权", Config.JieqiDefine["JIEQI_URL"].ToString());
            }

            string dtext="";
            // The excerpt is the first 70 characters of the WAP text, or all of it when shorter; a
            // 50-character text gives all 50. " …………" is appended when it is used.
            int dlen = strOutputContentWap.Length;
            if (dlen <= 70)
            {
                dtext = strOutputContentWap.Substring(0, dlen);
            }
            else
            {
                dtext = strOutputContentWap.Substring(0, 70);
            }
            cpContent.Replace("简介正文名", value
                    .Replace("&nbsp;","")
                    .Replace("<br>", "<br />")
                    .Replace("<br /><br />", "<br />"))
                .Replace("简介章节名", dtext + " …………")
                .Replace("章节时间", dbtime);

            string wapContent = "";

            string strWapChapterTemplet = Configs.BaseConfig.StrWapChapterTemplate;
            string strWapHtmlDir = Configs.BaseConfig.StrWapHtmlDir;
            string strWapDomain = Configs.BaseConfig.StrWapDomain;

            // The WAP template is read from disk on every call with the system default encoding.
            // The body is inserted with &nbsp; removed and doubled breaks collapsed, followed by
            // the excerpt and dbtime.
            wapContent = File.ReadAllText(strWapChapterTemplet, Encoding.Default);

            wapContent=wapContent
                .Replace(@"http://www.site.example", strWapDomain)
                .Replace("简介正文名", value
                    .Replace("&nbsp;","")
                    .Replace("<br>", "<br />")
                    .Replace("<br /><br />", "<br />"))
                .Replace("文章章节时间", chapterInfo.ChapterName)
                .Replace("简介章节名", dtext + " …………")
                .Replace("章节时间", dbtime);

            // The WAP navigation links use the same preCID and nextCID rules, URLs and suffix
            // choice as the page template above.
            wapContent = preCID == 0
                ? wapContent.Replace("{subarticle:prepage}/", PrevFirstHtmlUrl).Replace("{chapter:prepage}", "")
                : wapContent.Replace("{subarticle:prepage}/", preCID + (Configs.BaseConfig.PrevNextPageSuffix == "/" ? "/" : Config.JieqiArticleConfigs["JIEQI_CHAPTER_SUFFIX"].ToString()))
                    .Replace("pre_cid", preCID.ToString())
                    .Replace("{chapter:prepage}", preCID + "/");
            wapContent = (nextCID == 0
                    ? wapContent.Replace("{subarticle:nextpage}/", NextEndHtmlUrl)
                        .Replace("{chapter:nextpage}", "")
                    : wapContent.Replace("{subarticle:nextpage}/", nextCID + (Configs.BaseConfig.PrevNextPageSuffix == "/" ? "/" : Config.JieqiArticleConfigs["JIEQI_CHAPTER_SUFFIX"].ToString()))
                        .Replace("next_cid", nextCID.ToString())
                        .Replace("{chapter:nextpage}", nextCID + "/"));

                // ReplaceContents runs after the navigation links have been set in the WAP page.
                wapContent = ReplaceContents(wapContent,novelInfo, chapterInfo);

            // The output folder comes from the NumOrPinyinDir pattern: {@nid} is the package
            // number, {@noveldetailid} the article id, and the pinyin markers the novel's pinyin
            // fields. With the pattern "{@nid}/{@noveldetailid}", article 12345 is written under
            // StrWapHtmlDir/12/12345.
            int VolumeNumEarned = novelInfo.PutID / 1000;
            string strVolumePackage = strWapHtmlDir+"/"+Configs.BaseConfig.NumOrPinyinDir
                .Replace("{@nid}", VolumeNumEarned.ToString())
                .Replace("{@noveldetailid}", novelInfo.PutID.ToString())
                .Replace("{$pinyinsan}", novelInfo.PinYinSan.ToString())
                .Replace("{$pinyin}", novelInfo.PinYin.ToString());


            // The folder is created when missing so that the writer can open the file.
            if (!Directory.Exists(strVolumePackage))
            {
                Directory.CreateDirectory(strVolumePackage);
            }
            // The file name is the chapter id plus the Jieqi chapter suffix. An existing file is
            // overwritten because append is false, and the page is written in the system default
            // encoding.
            StreamWriter allHtml = new StreamWriter(strVolumePackage + "/" + chapterInfo.PutID.ToString() + Config.JieqiArticleConfigs["JIEQI_CHAPTER_SUFFIX"].ToString(), false, Encoding.Default);
            allHtml.Write(wapContent);
            allHtml.Close();
        }

        #endregion
    }
}
