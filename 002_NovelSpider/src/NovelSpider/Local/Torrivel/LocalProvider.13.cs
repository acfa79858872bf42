/*
 * Renders one chapter of a novel as a static HTML page, and optionally a WAP page, by filling a
 * template with data from the jieqi_article_chapter MySQL table, links to the neighbouring
 * chapters, lists of recommended books and the chapter text from the TXT store. WriteChapter first
 * reads the current chapter's row, then finds the previous and next chapters by chapterorder, then
 * runs a long chain of placeholder replacements on Config.TempletsContent, and finally writes the
 * file under Config.HtmlDir. The novelLj and novelTj caches on NovelInfo are filled on demand, and
 * c.ChapterName and c.ChapterText are overwritten in place. A call with isCurrent true calls
 * itself once with isCurrent false for each existing neighbour, which stops the recursion after
 * one level.
 */
using MySql.Data.MySqlClient;
using NovelSpider.Common;
using NovelSpider.Config;
using NovelSpider.Entity;
using PanGu;
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
namespace NovelSpider.Local.Torrivel
{
    public partial class LocalProvider : ILocalProvider
    {
        /// <summary>
        /// 生成指定的章节
        /// </summary>
        /// <param name="n">小说信息</param>
        /// <param name="c">章节信息</param>
        /// <param name="isCurrent">是否是当前章节</param>
        private void WriteChapter(NovelInfo n, ChapterInfo c, bool isCurrent)
        {
            // TXT files are grouped into folders by the novel id divided by 1000 (integer
            // division). For example, novel 12345, chapter 7 gives TxtDir/12/12345/7.txt.
            string txtFilePath = Config.TxtDir + "/" + (n.PutID / 1000) + "/" + n.PutID + "/" + c.PutID + ".txt";
            // Returns silently only when the TXT file is missing and the caller also gave no
            // chapter name. Neighbour calls made at the end of this method pass only a PutID, so
            // they stop here when their TXT file is absent.
            if (!File.Exists(txtFilePath) && c.ChapterName == null)
            {
                return;
            }
            SpiderException.Debug("发布静态章节TXT时间(静态txt存储文件夹是否有存在这个文件)");
            // A value of 0 in PrevId or NextId means there is no neighbour. Later steps use 0 to
            // switch to the first or last page URLs and to skip the recursive calls.
            int PrevId = 0, NextId = 0;
            string PrevTitle = "", NextTitle = "", ChapterContent, timeFormat = "", chapterSize = "0";
            int chapterId = 0;
            long NovelPutId = n.PutID; string dirName = NovelPutId.ToString();
            bool isWapGen = Configs.BaseConfig.IsEnableWapGen;
            // c.PutID is matched against chapterorder, not against the row id. From
            // CmsVersionNumber 2.4 upward, isvip is also selected. If no row matches,
            // c.ChapterName keeps the caller's value, timeFormat stays "" and chapterSize stays
            // "0".
            string sql = Configs.BaseConfig.CmsVersionNumber >= 2.4 ? ("select id,title,chaptershowtitle,chaptersize,postdate,isvip from jieqi_article_chapter where articleid=" + dirName + " and chapterorder=" + c.PutID + " order by chapterid asc limit 1") : ("select id,title,chaptershowtitle,chaptersize,postdate from jieqi_article_chapter where articleid=" + dirName + " and chapterorder=" + c.PutID + " order by chapterid asc limit 1");
            using (MySqlDataReader nextReader = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, sql, null))
            {
                // Because of limit 1, at most one row is read.
                while (nextReader.Read())
                {
                    c.ChapterName = nextReader["title"].ToString();
                    Convert.ToInt32(nextReader["id"]);
                    // postdate holds a numeric timestamp. FormatText.GetTime turns it into a date,
                    // and the formatted text later fills {$lastsave}.
                    timeFormat = FormatText.GetTime(Convert.ToInt64(nextReader["postdate"])).ToString("yyyy-MM-dd HH:mm:ss");
                    // chapterSize must hold an integer, because the template step converts it with
                    // Convert.ToInt32 and halves it.
                    chapterSize = Configs.BaseConfig.CmsVersionNumber >= 2.4 ? nextReader["chaptersize"].ToString() : nextReader["chaptersize"].ToString();
                }
            }

            // Runs the same filter again to capture the row id in chapterId. The neighbour queries
            // below use that id to leave the current row out.
            sql = "select id,title,chaptersize from jieqi_article_chapter where articleid=" + dirName + " and chapterorder=" + c.PutID + " order by chapterid asc limit 1";
            using (MySqlDataReader nextReader = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, sql, null))
            {
                while (nextReader.Read())
                {
                    c.ChapterName = nextReader["title"].ToString();
                    chapterId = Convert.ToInt32(nextReader["id"]);
                }
            }
            SpiderException.Debug("发布静态章节TXT检测内部缓存");

            //previd
            sql = "select jieqi_article_chapter.id,title,chapterorder from jieqi_article_chapter  where articleid=" + dirName + " and jieqi_article_chapter.chapterorder<" + c.PutID.ToString() + " and jieqi_article_chapter.id<>" + chapterId.ToString() + " order by chapterorder desc limit 1";
            // The previous chapter is the row with the highest chapterorder below c.PutID. PrevId
            // stores its chapterorder, not its id, because page and TXT file names are keyed by
            // chapterorder.
            using (MySqlDataReader nextReader = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, sql, null))
            {
                if (nextReader.Read())
                {
                    PrevTitle = nextReader["title"].ToString();
                    PrevId = Convert.ToInt32(nextReader["chapterorder"]);
                }
                else
                {
                    // When there is no earlier chapter, the fixed message placed in PrevTitle ends
                    // up in {$prechapter} and {$preview}.
                    PrevId = 0;
                    PrevTitle = "已更新到第一章节";
                }
            }
            SpiderException.Debug("读取上一章");

            //nextid
            sql = "select jieqi_article_chapter.id,title,chapterorder from jieqi_article_chapter  where articleid=" + dirName + " and jieqi_article_chapter.chapterorder>" + c.PutID.ToString() + " and jieqi_article_chapter.id<>" + chapterId.ToString() + " order by chapterorder asc limit 1";
            // The next chapter is the row with the lowest chapterorder above c.PutID, excluding
            // the current row id.
            using (MySqlDataReader nextReader = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, sql, null))
            {
                if (nextReader.Read())
                {
                    NextTitle = nextReader["title"].ToString();
                    NextId = Convert.ToInt32(nextReader["chapterorder"]);
                }
                else
                {
                    // When there is no later chapter, a fixed message fills the next-chapter title
                    // slots.
                    NextId = 0;
                    NextTitle = "已更新到最新章节";
                }
            }
            SpiderException.Debug("读取下一章");

            // Fills the fields for the novel, the chapter and the site. {$chapter} and {$subject}
            // both get the chapter name. {$sautowords} gets chaptersize halved with integer
            // division, for example 6001 becomes 3000.
            ChapterContent = Config.TempletsContent
                            .Replace("{$siteurl}", Config.JieqiDefine["url"].ToString())
                            .Replace("{$author}", n.Author)
                            .Replace("{$class}", n.Name)
                            .Replace("{$chapter}", c.ChapterName)
                            .Replace("{$subject}", c.ChapterName)
                            .Replace("{$class2}", n.LagerSort)
                            .Replace("{$classid}", Config.JieqiDefine["articleid"].ToString())
                            .Replace("{$charsetname}", Config.JieqiCharset)
                            .Replace("{$action}", Config.JieqiDefine["jieqiaction"].ToString())
                            .Replace("{$url}", Config.JieqiDefine["jieqiurl"].ToString())
                            .Replace("{$jieqiauthor}", Config.JieqiAuthor)
                            .Replace("{$charset}", Config.JieqiDefine["jieqicharset"].ToString())
                            .Replace("{$host}", Config.JieqiDefine["htmldir"].ToString())
                            .Replace("{$volume}", c.VolumeName)
                            .Replace("{$sautowords}", (Convert.ToInt32(chapterSize) / 2).ToString());

            // The related-books list is built only when ChapterNeighbor is nonzero and {$listlink}
            // appears after position 0 of the template. A match at index 0 counts as absent, and
            // in that case the placeholder is simply removed.
            if (Configs.BaseConfig.ChapterNeighbor != 0 && Config.TempletsContent.IndexOf("{$listlink}") > 0)
            {

                // novelLj is cached on the NovelInfo. It is fetched again only when it is missing
                // or its length differs from the configured count, so the recursive neighbour
                // calls reuse it.
                if (n.novelLj == null || n.novelLj.Length != Configs.BaseConfig.ChapterNeighbor)
                {
                    n.novelLj = GetNovelLj(n, Configs.BaseConfig.ChapterNeighbor);
                }
                string njTemp = "";
                // This is the default row markup. A non-blank TuijianTemplates replaces it, and
                // each row's {bookviewurl}, {bookname} and {bookFm} are filled below.
                string njRow = "<a href=\"{bookviewurl}\">{bookname}</a>&nbsp;&nbsp;&nbsp;";
                if (Configs.BaseConfig.TuijianTemplates.Trim() != string.Empty)
                { njRow = Configs.BaseConfig.TuijianTemplates; }
                // Each entry is a caret-separated "bkId^cId^bkName". An entry with fewer than
                // three fields throws IndexOutOfRangeException.
                foreach (var item in n.novelLj)
                {
                    string bkId = item.Split('^')[0];
                    string cId = item.Split('^')[1];
                    string bkName = item.Split('^')[2];

                    string njTemp1 = njTemp;
                    // In InternalLinkUrl, {$pinyin} gets bkId, {$pinyinsan} gets up to its first
                    // three characters, {@noveldetailid} gets cId and {@nid} gets cId/1000. For
                    // example, "xiyouji" with "2048" gives "xiy" and "2". cId must parse as an
                    // int.
                    string url = Configs.BaseConfig.InternalLinkUrl.Replace("{$pinyin}", bkId.ToString()).Replace("{$pinyinsan}", bkId.Substring(0, Math.Min(3, bkId.Length)).ToString()).Replace("{@noveldetailid}", cId.ToString()).Replace("{@nid}", Convert.ToInt32(int.Parse(cId) / 1000).ToString()); ;
                    string title = bkName.ToString();
                    // The cover image uses the same thousand-based folders, for example
                    // /files/article/image/2/2048/2048s.jpg.
                    string imgurl = "/files/article/image/" + Convert.ToInt32(int.Parse(cId) / 1000) + "/" + cId.ToString() + "/" + cId.ToString() + "s.jpg";
                    // Rows are joined in list order with no separator, so any spacing must come
                    // from the row markup.
                    njTemp = njTemp1 + njRow.Replace("{bookviewurl}", url).Replace("{bookname}", title).Replace("{bookFm}", imgurl);


                }
                ChapterContent = ChapterContent.Replace("{$listlink}", njTemp);
            }
            else
            {
                ChapterContent = ChapterContent.Replace("{$listlink}", "");
            }
            // The VIP recommendation block needs LicenseVip, a nonzero ChapterTuijian and
            // {$viplistlink} after position 0 of the template. Otherwise the placeholder is
            // cleared.
            if (Configs.BaseConfig.LicenseVip && Configs.BaseConfig.ChapterTuijian != 0 && Config.TempletsContent.IndexOf("{$viplistlink}") > 0)
            {
                // Unlike novelLj, novelTj is fetched only when it is null and is never refreshed
                // when the configured count changes.
                if (n.novelTj == null)
                {
                    n.novelTj = GetNovelTj(n, Configs.BaseConfig.ChapterTuijian);
                }
                string njTemp = "";
                // The number of picks is capped at the array length. For example, ChapterTuijian
                // 10 with 6 cached entries yields 6 rows.
                int length = Configs.BaseConfig.ChapterTuijian; string[] numAll = n.novelTj;
                if (n.novelTj.Length < Configs.BaseConfig.ChapterTuijian)
                {
                    length = n.novelTj.Length;
                }
                string njRow = "<a href=\"{url}\">{title}</a>&nbsp;&nbsp;&nbsp;";
                if (Configs.BaseConfig.TuijianTemplates.Trim() != string.Empty)
                { njRow = Configs.BaseConfig.TuijianTemplates; }
                // Entries are chosen at random. After each pick numAll is replaced by
                // DeleteStr(numAll, nj), and the next draw uses the length of the new array.
                Random num = new Random();
                for (int j = 0; j < length; j++)
                {
                    int nj = num.Next(numAll.Length);
                    string item = numAll[nj];
                    string bkId = item.Split('^')[0];
                    string cId = item.Split('^')[1];
                    string bkName = item.Split('^')[2];

                    string njTemp1 = njTemp;
                    // Unlike the list above, {$pinyinsan} takes Substring(0, 3) with no cap, so
                    // every bkId here needs at least three characters or
                    // ArgumentOutOfRangeException is thrown.
                    string url = Configs.BaseConfig.InternalLinkUrl.Replace("{$pinyin}", bkId.ToString()).Replace("{$pinyinsan}", bkId.Substring(0, 3).ToString()).Replace("{@noveldetailid}", cId.ToString()).Replace("{@nid}", Convert.ToInt32(int.Parse(cId) / 1000).ToString()); ;
                    string title = bkName.ToString();
                    string imgurl = "/files/article/image/" + Convert.ToInt32(int.Parse(cId) / 1000) + "/" + cId.ToString() + "/" + cId.ToString() + "s.jpg";
                    njTemp = njTemp1 + njRow.Replace("{bookviewurl}", url).Replace("{bookname}", title).Replace("{bookFm}", imgurl);
                    numAll = DeleteStr(numAll, nj);
                }
                ChapterContent = ChapterContent.Replace("{$viplistlink}", njTemp);
            }
            else
            {
                ChapterContent = ChapterContent.Replace("{$viplistlink}", "");
            }



            // Maps alias placeholders to canonical ones: {$tjlist1} and {$purl} become
            // {$sautoindex}, {$nurl} becomes {$sautolast}, and {$tjlist2} becomes {$indexurl}.
            // This must run before the prev/next step so that one replacement fills every alias.
            ChapterContent = ChapterContent.Replace("{$tjlist1}", "{$sautoindex}")
                            .Replace("{$purl}", "{$sautoindex}")
                            .Replace("{$nurl}", "{$sautolast}")
                            .Replace("{$nurl}", "{$sautolast}")
                            .Replace("{$tjlist2}", "{$indexurl}");

            // Empty titles produce an empty string. Otherwise the neighbour title, or the fixed
            // message chosen above, is inserted.
            ChapterContent = String.IsNullOrEmpty(PrevTitle) ?
                                ChapterContent.Replace("{$prechapter}", "")
                                : ChapterContent.Replace("{$prechapter}", PrevTitle);

            ChapterContent = String.IsNullOrEmpty(NextTitle) ?
                                ChapterContent.Replace("{$nextchapter}", "")
                                : ChapterContent.Replace("{$nextchapter}", NextTitle);

            // Thousand-based folder number for the novel, used as {@nid}.
            int section = n.PutID / 1000;

            // These are the fallback targets when there is no previous or next chapter. For novel
            // 12345, {@noveldetailid} becomes "12345" and {@nid} becomes "12".
            string setup1FirstHtmlUrl = Configs.BaseConfig.PrevFirstHtmlUrl.Replace("{@noveldetailid}", n.PutID.ToString()).Replace("{@nid}", section.ToString());
            section = n.PutID / 1000;
            string setup2LastHtmlUrl = Configs.BaseConfig.NextEndHtmlUrl.Replace("{@noveldetailid}", n.PutID.ToString()).Replace("{@nid}", section.ToString());

            // With no previous chapter, {$sautoindex} points to the first-page URL and the literal
            // /read/{$aid}/{$cid}.html is removed. Otherwise the link is relative: PrevId plus "/"
            // when PrevNextPageSuffix is "/", else plus the htmlfile extension (PrevId 6 with
            // ".html" gives "6.html"). {$beforechapter} gets the bare number.
            ChapterContent = PrevId == 0 ?
                                                        ChapterContent.Replace("{$sautoindex}", setup1FirstHtmlUrl).Replace("{$purl}", setup1FirstHtmlUrl).Replace("/read/{$aid}/{$cid}.html", "").Replace("/read/{$aid}/{$cid}.html", "")
                                                        : ChapterContent.Replace("{$sautoindex}", PrevId.ToString() + (Configs.BaseConfig.PrevNextPageSuffix == "/" ? "/" : Config.JieqiArticleConfigs["htmlfile"].ToString())).Replace("{$purl}", PrevId.ToString() + (Configs.BaseConfig.PrevNextPageSuffix == "/" ? "/" : Config.JieqiArticleConfigs["htmlfile"].ToString())).Replace("{$beforechapter}", PrevId.ToString()).Replace("/read/{$aid}/{$cid}.html", PrevId.ToString() + "/");
            // Mirrors the previous-chapter step, then fills the index links with NextEndHtmlUrl as
            // configured, without id substitution. {$aid} and {$cid} are replaced only after this
            // point, so the /read/{$aid}/... literals above still match when they are removed or
            // rewritten.
            ChapterContent = (NextId == 0 ?
                                                                                  ChapterContent.Replace("{$sautolast}", setup2LastHtmlUrl).Replace("{$nurl}", setup2LastHtmlUrl).Replace("/read/{$aid}/{$nextid}.html", "").Replace("/read/{$aid}/{$nextid}.html", "")
                                                                                  : ChapterContent.Replace("{$sautolast}", NextId.ToString() + (Configs.BaseConfig.PrevNextPageSuffix == "/" ? "/" : Config.JieqiArticleConfigs["htmlfile"].ToString())).Replace("{$nurl}", NextId.ToString() + (Configs.BaseConfig.PrevNextPageSuffix == "/" ? "/" : Config.JieqiArticleConfigs["htmlfile"].ToString())).Replace("{$afterchapter}", NextId.ToString()).Replace("/read/{$aid}/{$nextid}.html", NextId.ToString() + "/"))

                                                                                  .Replace("{$bookurl}", Configs.BaseConfig.NextEndHtmlUrl)
                                                                                  .Replace("{$indexlink}", Configs.BaseConfig.NextEndHtmlUrl)
                                                                                  .Replace("{$indexurl}", Configs.BaseConfig.NextEndHtmlUrl)
                                                                                  .Replace("{$aid}", n.PutID.ToString())
                                                                                  .Replace("{$cid}", c.PutID.ToString())
                                                                                  .Replace("{$jiepwd}", Config.JieqiDefine["htmldir"].ToString())
                                                                                  .Replace("{$jieptk}", Config.JieqiDefine["htmldir"].ToString() + "/cache")
                                                                                  .Replace("{$jiepjk}", Config.JieqiDefine["htmldir"].ToString() + "/cache/js_" + n.PutID.ToString());

            // {$preview} receives the previous chapter's title and {$pretitle} receives the next
            // chapter's title.
            ChapterContent = ChapterContent.Replace("{$preview}", PrevTitle);
            ChapterContent = ChapterContent.Replace("{$pretitle}", NextTitle);

            // {$file} uses the fakefile setting when it is non-empty, otherwise
            // htmldir/index.html.
            ChapterContent = Config.JieqiArticleConfigs["fakefile"].ToString() == "" ? ChapterContent.Replace("{$file}", Config.JieqiDefine["htmldir"].ToString() + "/index.html") : ChapterContent.Replace("{$file}", Config.JieqiArticleConfigs["fakefile"].ToString());
            SpiderException.Debug("替换pinyin");

            // TextMark returns a ChapterInfo that replaces c, so every later read of the name and
            // text uses the marked copy.
            if (Configs.BaseConfig.TextMarkOfHtml)
            { c = FormatText.TextMark(c); }
            // When the caller supplied no text, it is read from the same TXT path as at the start.
            // A missing file yields the marker "@empty;", which later checks look for.
            if (c.ChapterText == null)
            {
                string c_filePath = Config.TxtDir + "/" + (n.PutID / 1000) + "/" + n.PutID + "/" + c.PutID + ".txt";
                if (File.Exists(c_filePath))
                    c.ChapterText = File.ReadAllText(c_filePath, Encoding.Default);
                else
                    c.ChapterText = "@empty;";
            }
            SpiderException.Debug("创建内容");
            // Removes closing head, html and body tags. _ChapterText feeds the page body, while
            // ChapterText feeds the short excerpt.
            string _ChapterText = c.ChapterText.Replace("</head>", "").Replace("</html>", "").Replace("</body>", "");
            string ChapterText = _ChapterText;
            // Unless Translate is set, each newline becomes "<br />\n" in both copies.
            if (!Configs.BaseConfig.Translate)
            {
                _ChapterText = _ChapterText.Replace("\n", "<br />\n");
                ChapterText = ChapterText.Replace("\n", "<br />\n");
            }
            // Tabs are dropped, CRLF is normalised to LF, and every LF becomes "<br />" before
            // bad-word filtering. With Translate off, a line break therefore ends as "<br /><br
            // />".
            string ChapterTextColor = FormatText.Badwords(_ChapterText.Replace("	", "")
                                    .Replace("\r\n", "\n")
                                    .Replace("\r\n", "\n")
                                    .Replace("\r\n", "\n")
                                    .Replace("\n", "<br />")
                                    );
            // When "<html" appears after position 0, the body is treated as markup, and the empty
            // marker and every "<br />" are removed.
            if (ChapterTextColor.ToLower().IndexOf("<html") > 0)
            {
                ChapterTextColor = ChapterTextColor.Replace("@empty;", "").Replace("<br />", "");
            }
            if (Configs.BaseConfig.InnerTagLink)
            {
                SpiderException.Debug("替换内链文章内容");
                ChapterTextColor = InnerLinkReplace(ChapterTextColor);
            }
            // Also fills the novelTj cache when internal links are enabled, even if the VIP block
            // above was skipped.
            if (n.novelTj == null && Configs.BaseConfig.InternalLink)
            {
                n.novelTj = GetNovelTj(n, Configs.BaseConfig.ChapterTuijian);
            }

            // A body that starts with "@empty;" and contains no "<html" after position 0 is
            // reported through EmptyTXT, but writing continues.
            if (ChapterTextColor.ToLower().IndexOf("@empty;") == 0 && ChapterTextColor.ToLower().IndexOf("<html") < 1)
            {
                SpiderException.EmptyTXT(n.Name, n.PutID, c.ChapterName, c.PutID);
            }
            // Because && binds tighter than ||, the body is replaced when either (OpenNullChapter
            // is on, NullChapter is non-blank and the body starts with "@empty;") or (the raw text
            // is at most SizeNullChapter characters long and NullChapter is non-blank).
            if (Configs.BaseConfig.OpenNullChapter && Configs.BaseConfig.NullChapter.Replace(" ", "").Trim() != "" && ChapterTextColor.ToLower().IndexOf("@empty;") == 0 || (c.ChapterText.Length <= Configs.BaseConfig.SizeNullChapter && Configs.BaseConfig.NullChapter.Replace(" ", "").Trim() != ""))
            {
                byte[] data = Encoding.GetEncoding("GB2312").GetBytes(c.ChapterText);
                // The placeholder template fills {chaptertxtnum} with the novel's thousand-based
                // folder number, plus the same novel and site fields as the main template.
                ChapterTextColor = Configs.BaseConfig.NullChapter.ToString().Replace("{chaptertxtnum}", Convert.ToString(n.PutID / 1000))
                    .Replace("{$author}", n.Author)
                    .Replace("{$class}", n.Name)
                    .Replace("{$chapter}", c.ChapterName)
                    .Replace("{$class2}", n.LagerSort)
                    .Replace("{$classid}", Config.JieqiDefine["articleid"].ToString())
                    .Replace("{$charsetname}", Config.JieqiCharset)
                    .Replace("{$action}", Config.JieqiDefine["jieqiaction"].ToString())
                    .Replace("{$url}", Config.JieqiDefine["jieqiurl"].ToString())
                    .Replace("{$jieqiauthor}", Config.JieqiAuthor)
                    .Replace("{$charset}", Config.JieqiDefine["jieqicharset"].ToString())
                    .Replace("{$host}", Config.JieqiDefine["htmldir"].ToString());
            }
            // The excerpt for {$acodespos} is at most the first 70 characters of ChapterText, with
            // "..." appended.
            int len = ChapterText.Length > 70 ? 70 : ChapterText.Length;
            ChapterText = ChapterText.Substring(0, len);
            // Puts the body into {$article}, turning {ads} script sources into the gg.js path and
            // the @nbsp; and @quot; escapes into HTML entities. {$lastsave} gets the post time, or
            // "" if no row was found.
            string ChapterContentstring = ChapterContent.Replace("{$article}",
                                    ChapterTextColor.Replace("src=\"{ads}", "src=\"/files/article/script/gg.js")
                                    .Replace("@nbsp;", "&nbsp;")
                                        .Replace("@quot;", "&quot;")).Replace("{$acodespos}", ChapterText + "...")
                                     .Replace("{$lastsave}", timeFormat);
            string ChapterContentstring2 = "";
            // The WAP page is built from its own template file. It gets the same body and excerpt,
            // but only the {$sautoindex} and {$sautolast} link forms. {$lastchaptername} receives
            // the post time.
            if (isWapGen)
            {
                string webWapTemplatesfile = Configs.BaseConfig.StrWapChapterTemplate;
                string webWapPath = Configs.BaseConfig.StrWapHtmlDir;
                string webWapDomain = Configs.BaseConfig.StrWapDomain;

                // The WAP template is read from disk on every call, including the recursive
                // neighbour calls.
                ChapterContentstring2 = File.ReadAllText(webWapTemplatesfile, Encoding.Default);
                ChapterContentstring2 = ChapterContentstring2.Replace("{内容域名}", webWapDomain)
                                .Replace("{$article}", ChapterTextColor.Replace("src=\"{ads}", "src=\"/files/article/script/gg.js")
                                        .Replace("@nbsp;", "&nbsp;")
                                        .Replace("@quot;", "&quot;"))
                                        .Replace("{$subject}", c.ChapterName)
                                        .Replace("{$acodespos}", ChapterText + "...")
                                        .Replace("{$lastsave}", timeFormat)
                                        .Replace("{$lastchaptername}", timeFormat);
                ChapterContentstring2 = PrevId == 0 ?
                                        ChapterContentstring2.Replace("{$sautoindex}", setup1FirstHtmlUrl).Replace("/read/{$aid}/{$cid}.html", "")
                                        : ChapterContentstring2.Replace("{$sautoindex}", PrevId.ToString() + (Configs.BaseConfig.PrevNextPageSuffix == "/" ? "/" : Config.JieqiArticleConfigs["htmlfile"].ToString())).Replace("{$beforechapter}", PrevId.ToString()).Replace("/read/{$aid}/{$cid}.html", PrevId.ToString() + "/");
                ChapterContentstring2 = NextId == 0 ?
                                                ChapterContentstring2.Replace("{$sautolast}", setup2LastHtmlUrl).Replace("/read/{$aid}/{$nextid}.html", "")
                                                : ChapterContentstring2.Replace("{$sautolast}", NextId.ToString() + (Configs.BaseConfig.PrevNextPageSuffix == "/" ? "/" : Config.JieqiArticleConfigs["htmlfile"].ToString())).Replace("{$afterchapter}", NextId.ToString()).Replace("/read/{$aid}/{$nextid}.html", NextId.ToString() + "/");


                // ReplaceContents runs last on both the WAP and the main page, after all local
                // placeholders are filled.
                ChapterContentstring2 = ReplaceContents(ChapterContentstring2, n, c);
                section = n.PutID / 1000;
                // The output folder comes from NumOrPinyinDir with {@nid}, {@noveldetailid},
                // {$pinyinsan} and {$pinyin} filled. n.PinYinSan and n.PinYin must not be null.
                string dhtmlPath = webWapPath + "/" + Configs.BaseConfig.NumOrPinyinDir.Replace("{@nid}", section.ToString()).Replace("{@noveldetailid}", n.PutID.ToString()).Replace("{$pinyinsan}", n.PinYinSan.ToString()).Replace("{$pinyin}", n.PinYin.ToString());
                //判断HTML目录是否存在
                if (!System.IO.Directory.Exists(dhtmlPath))
                {
                    // CreateDirectory also creates any missing parent folders.
                    System.IO.Directory.CreateDirectory(dhtmlPath);
                }
                // Overwrites any existing file. The file name is the chapterorder plus the
                // htmlfile extension, for example 7.html.
                StreamWriter fs = new StreamWriter(dhtmlPath + "/" + c.PutID + Config.JieqiArticleConfigs["htmlfile"].ToString(), false, Encoding.Default);
                fs.Write(ChapterContentstring2);
                fs.Close();

            }


            SpiderException.Debug("HTML模板取代文字");

            // The main page gets its final replacement pass here, mirroring the WAP page.
            string ChapterStr = ReplaceContents(ChapterContentstring, n, c);
            SpiderException.Debug("写入内容");

            int shtml = n.PutID / 1000;

            // The main page folder uses the same NumOrPinyinDir pattern, but rooted at
            // Config.HtmlDir.
            string HtmlPath = Config.HtmlDir + "/" + Configs.BaseConfig.NumOrPinyinDir.Replace("{@nid}", shtml.ToString()).Replace("{@noveldetailid}", n.PutID.ToString()).Replace("{$pinyinsan}", n.PinYinSan.ToString()).Replace("{$pinyin}", n.PinYin.ToString());
            //判断HTML目录是否存在
            if (!System.IO.Directory.Exists(HtmlPath))
            {
                System.IO.Directory.CreateDirectory(HtmlPath);
            }
            // Overwrites the chapter page written by any earlier run, using Encoding.Default.
            StreamWriter sw = new StreamWriter(HtmlPath + "/" + c.PutID + Config.JieqiArticleConfigs["htmlfile"].ToString(), false, Encoding.Default);
            sw.Write(ChapterStr);
            sw.Close();
            // Only the primary call regenerates the neighbours, so their prev/next links can point
            // at this chapter. Passing false stops further recursion. The new ChapterInfo has only
            // PutID set, so its name comes from the database, and the call returns early if its
            // TXT file is missing.
            if (isCurrent)
            {
                if (NextId != 0)
                {
                    SpiderException.Debug("发布静态章节TXT时间(更新下一章静态页面时间)"); ChapterInfo ci = new ChapterInfo();
                    ci.PutID = NextId;
                    WriteChapter(n, ci, false);
                }
                if (PrevId != 0)
                {
                    SpiderException.Debug("发布静态章节TXT时间(更新上一章静态页面时间)");
                    ChapterInfo ci = new ChapterInfo();
                    ci.PutID = PrevId;
                    WriteChapter(n, ci, false);
                }
            }
        }
    }
}
