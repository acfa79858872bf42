/*
 * Renders one novel chapter into a static HTML page, filling a content template with site
 * settings, link lists, neighbour links and the chapter text, then writing the result under the
 * HTML directory. When pre_next is set, it first reads three rows from the MySQL chapter table
 * picked from the novel id: the current chapter's name and order, the name of the first later
 * chapter, and the name of the second row at or after the current one. Page generation then needs
 * either the local .txt file or a chapter name. The neighbour and recommendation lists are cached
 * on the NovelInfo object and reused by later calls for the same novel. The last step hands the
 * page to ReplaceContents before writing it to disk.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Security.Cryptography;

using MySql.Data.MySqlClient;

using NovelSpider.Common;
using NovelSpider.Entity;
using NovelSpider.Config;
using static NovelSpider.Config.Configs;
using NovelSpider.Local;
using System.Data.Common;

namespace NovelSpider.Local.Torrivel
{
    public partial class LocalProvider : ILocalProvider
    {
        /// <summary>
        /// preCID and nextCID are the ids of the previous and next chapters, with 0 meaning there
        /// is none. strChapterName and preChapterTitle are the next and previous chapter titles.
        /// strVolumeName is not read in the code shown; the volume placeholder takes
        /// chapterInfo.VolumeName.
        /// </summary>
        public void CreateNoWapChapter(NovelInfo novelInfo, ChapterInfo chapterInfo, bool pre_next, int preCID, int nextCID, string strChapterName, string preChapterTitle, string strVolumeName)
        {
            // preCcPageTitle, nextCcPageTitle and preCcPageUrl stay empty unless pre_next is true;
            // they later fill {$buildtime}, {$chapternum} and {$pagenum}.
            string preCcPageTitle = "";
            string nextCcPageTitle = "";
            string preCcPageUrl = "";
            #region 变量初始

            if (pre_next)
            {
                float chapterNum = novelInfo.PutID;
                // The table suffix is the novel id divided by 10000 and rounded up. For example,
                // id 12345 gives 1.2345, which becomes table 2, and id 10000 gives table 1.
                float firstChapter = chapterNum / 10000f;
                string firstSumStr = Math.Ceiling(firstChapter).ToString();//计算在哪张小说目录表里面(编号大于0)
                // Version 2.4 and later name the table chapter_N, while older versions use
                // chapterN. The same rule is applied inline in the two queries that follow.
                string sql = BaseConfig.CmsVersionNumber >= 2.4 ? "SELECT * FROM chapter_" + firstSumStr + " where chapterId = " + chapterInfo.PutID + " limit 0, 1;" : "SELECT * FROM chapter" + firstSumStr + " where chapterId = " + chapterInfo.PutID + " limit 0, 1;";
                MySqlDataReader readerSumChapter = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, sql, null);
                if (readerSumChapter.Read())
                {
                    // When a row is found, this overwrites the chapter name, which makes the
                    // ChapterName != null check below succeed even if no .txt file exists.
                    chapterInfo.ChapterName = readerSumChapter["chapterName"].ToString();
                    int prechapterid = Convert.ToInt32(readerSumChapter["chapterId"]);
                    string aidss = readerSumChapter["novelId"].ToString();
                    // The column name's letter case depends on the CMS version.
                    preCcPageTitle = BaseConfig.CmsVersionNumber >= 2.4 ? readerSumChapter["chapterOrder"].ToString() : readerSumChapter["chapterorder"].ToString();
                }
                readerSumChapter.Close();
                SpiderException.Debug("查询上一章开始");

                float nextChapter = chapterNum / 10000f;
                string nextSumStr = Math.Ceiling(nextChapter).ToString();//计算在哪张小说目录表里面
                // This takes the first row MySQL returns with a larger chapterId for this novel.
                // The query has no ORDER BY.
                sql = "SELECT * FROM chapter" + (BaseConfig.CmsVersionNumber >= 2.4 ? "_" : "") + nextSumStr + " where chapterId > " + chapterInfo.PutID + " and novelId = " + novelInfo.PutID + " limit 0, 1;";
                MySqlDataReader readerNextIDChapter = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, sql, null);
                if (readerNextIDChapter.Read())
                {

                    int postid = Convert.ToInt32(readerNextIDChapter["chapterId"]);
                    preCcPageUrl = readerNextIDChapter["chapterName"].ToString();
                }
                else
                {
                    // When no later chapter exists, the fixed text 没有了 ("none left") fills
                    // {$pagenum}.
                    preCcPageUrl = "没有了";
                }
                readerNextIDChapter.Close();

                SpiderException.Debug("下一章查询结束");

                float ChapterSize = chapterNum / 10000f;
                string ChapterFilename = Math.Ceiling(ChapterSize).ToString();//计算在哪张小说目录表里面(编号大于0)
                // LIMIT 1, 1 skips the first row at or after the current id, so on a table
                // returning ascending ids this is the row following the current chapter.
                sql = "SELECT * FROM chapter" + (BaseConfig.CmsVersionNumber >= 2.4 ? "_" : "") + ChapterFilename + " where chapterId >= " + chapterInfo.PutID + " and novelId = " + novelInfo.PutID + " limit 1, 1;";
                MySqlDataReader readerChapterSum = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, sql, null);
                if (readerChapterSum.Read())
                {
                    int postnextid = Convert.ToInt32(readerChapterSum["chapterId"]);
                    nextCcPageTitle = readerChapterSum["chapterName"].ToString();
                }
                else
                {
                    nextCcPageTitle = "没有了";
                }
                readerChapterSum.Close();
            }
            #endregion 变量初始

            // For example, novel 12345 and chapter 678 give the path TxtDir/12/12345/678.txt.
            if (File.Exists(Config.TxtDir + "/" + novelInfo.PutID / 1000 + "/" + novelInfo.PutID + "/" + chapterInfo.PutID + ".txt") || chapterInfo.ChapterName != null)
            {
                SpiderException.Debug("判断章节内容文件是否存在");

                string ContentsTemplets = Config.TempletsContent;

                // Order matters in this chain. {$authorname} is rewritten to {$articleauthor}
                // before that tag is replaced, so both tags get the author. The previous, next and
                // index aliases are folded into {$prevlink}, {$nextlink} and {$tocurl}, which are
                // resolved later.
                ContentsTemplets = ContentsTemplets.Replace("{$authorname}", "{$articleauthor}").Replace("{$articleauthor}", novelInfo.Author).Replace("{$articlename}", novelInfo.Name).Replace("{$chaptername}", chapterInfo.ChapterName).Replace("{$title}", chapterInfo.ChapterName).Replace("{$articleclass}", novelInfo.LagerSort).Replace("{$sitename}", Config.JieqiDefine[("JIEQI_SITE_NAME")].ToString()).Replace("{$charset}", Config.JieqiCharset).Replace("{$siteurl}", Config.JieqiDefine[("JIEQI_URL")].ToString()).Replace("{$cptitle}", Config.JieqiDefine[("JIEQI_CHAPTER_NAME")].ToString()).Replace("{$author}", Config.JieqiAuthor).Replace("{$thistitle}", Config.JieqiDefine[("JIEQI_WEB_TITLE")].ToString()).Replace("{$rootpath}", Config.JieqiDefine[("JIEQI_ROOT_PATH")].ToString()).Replace("{$jieqiinfowords}", chapterInfo.VolumeName).Replace("{$preid}", "{$prevlink}").Replace("{$prevurl}", "{$prevlink}").Replace("{$nextid}", "{$nextlink}").Replace("{$indexurl}", "{$tocurl}");
                //兼容模板内有{$neareast}标签
                if (BaseConfig.ChapterNeighbor != 0 && Config.TempletsContent.IndexOf("{$neareast}") > 0)
                {
                    // The cached list is refetched when it is missing or its length no longer
                    // matches the configured count.
                    if (novelInfo.novelLj == null || novelInfo.novelLj.Length != BaseConfig.ChapterNeighbor)
                    {
                        novelInfo.novelLj = GetNovelLj(novelInfo, BaseConfig.ChapterNeighbor);
                    }
                    string linktemp = "";
                    foreach (string lj in novelInfo.novelLj)
                    {
                        // Each entry has the form novelId^chapterId^chapterName.
                        string lj_novelId = lj.Split('^')[0];
                        string lj_chapterId = lj.Split('^')[1];
                        string lj_chapterName = lj.Split('^')[2];
                        // {$html} becomes InternalLinkUrl with the novel id, its first three
                        // characters at most, the chapter id, and the chapter id divided by 1000.
                        // For example, the entry 12345^678901^Name gives 12345, 123, 678901 and
                        // 678.
                        linktemp += (string.IsNullOrWhiteSpace(BaseConfig.TuijianTemplates) ? "<dt>[<a href='" + Config.JieqiDefine[("JIEQI_URL")] + "/" + "{$html}" + "'>" + "{$chapterName}" + "</a>]</dt>" : BaseConfig.TuijianTemplates).Replace("{$html}", BaseConfig.InternalLinkUrl.Replace("{$pinyin}", lj_novelId.ToString()).Replace("{$pinyinsan}", lj_novelId.Substring(0, Math.Min(3, lj_novelId.Length)).ToString()).Replace("{@noveldetailid}", lj_chapterId.ToString()).Replace("{@nid}", Convert.ToInt32(int.Parse(lj_chapterId) / 1000).ToString()))
                            .Replace("{$chapterName}", lj_chapterName.ToString());
                    }
                    ContentsTemplets = ContentsTemplets.Replace("{$neareast}", linktemp);
                }
                else
                {
                    ContentsTemplets = ContentsTemplets.Replace("{$neareast}", "");
                }
                //这里是嵌入推荐小说列表
                if (BaseConfig.LicenseVip && BaseConfig.ChapterTuijian != 0 && Config.TempletsContent.IndexOf("{$randtuijian}") > 0)  //嵌入推荐小说列表
                {
                    // Unlike the neighbour list, this cache is filled only once per NovelInfo and
                    // is not refetched.
                    if (novelInfo.novelTj == null)
                    {
                        novelInfo.novelTj = GetNovelTj(novelInfo, BaseConfig.ChapterTuijian);
                    }
                    string linktemp = "";
                    int maxV = BaseConfig.ChapterTuijian;
                    string[] tj = novelInfo.novelTj;
                    // The draw count is capped by the number of cached entries, so a cache of 3
                    // with ChapterTuijian set to 5 yields 3 links.
                    if (novelInfo.novelTj.Length < BaseConfig.ChapterTuijian)
                    {
                        maxV = novelInfo.novelTj.Length;
                    }
                    Random random = new Random();
                    for (int i = 0; i < maxV; i++)
                    {
                        int the = random.Next(tj.Length);
                        string lj = tj[the];
                        string lj_novelId = lj.Split('^')[0];
                        string lj_chapterId = lj.Split('^')[1];
                        string lj_chapterName = lj.Split('^')[2];
                        // This path uses a different placeholder set from the neighbour links:
                        // {$novelId}, {$subNovelId}, {$chapterId} and {$fileDir}.
                        linktemp += (string.IsNullOrWhiteSpace(BaseConfig.TuijianTemplates) ? "<dt>[<a href='" + "{$siteurl}" + "/" + "{$html}" + "'>" + "{$chapterName}" + "</a>]</dt>" : BaseConfig.TuijianTemplates).Replace("{$html}", BaseConfig.InternalLinkUrl.Replace("{$novelId}", lj_novelId.ToString()).Replace("{$subNovelId}", lj_novelId.Substring(0, 3).ToString()).Replace("{$chapterId}", lj_chapterId.ToString()).Replace("{$fileDir}", Convert.ToInt32(int.Parse(lj_chapterId) / 1000).ToString()))
                             .Replace("{$chapterName}", lj_chapterName.ToString());
                        // The next draw picks from DeleteStr's result for the chosen index.
                        tj = DeleteStr(tj, the);
                    }
                    ContentsTemplets = ContentsTemplets.Replace("{$randtuijian}", linktemp);
                }
                else
                {
                    ContentsTemplets = ContentsTemplets.Replace("{$randtuijian}", "");
                }
                // This repeats the alias folding, so aliases that come in through the inserted
                // link fragments also resolve to the canonical tags.
                ContentsTemplets = ContentsTemplets.Replace("{$preid}", "{$prevlink}").Replace("{$prevurl}", "{$prevlink}").Replace("{$nextid}", "{$nextlink}").Replace("{$indexurl}", "{$tocurl}");

                ContentsTemplets = string.IsNullOrEmpty(strChapterName) ? ContentsTemplets.Replace("{$nextchapter}", "") : ContentsTemplets.Replace("{$nextchapter}", strChapterName);
                ContentsTemplets = string.IsNullOrEmpty(preChapterTitle) ? ContentsTemplets.Replace("{$prevchapter}", "") : ContentsTemplets.Replace("{$prevchapter}", preChapterTitle);


                int chapterDirSize = novelInfo.PutID / 1000;
                // This is the fallback target when there is no previous chapter. {$chapterId}
                // takes the novel id and {$fileDir} takes the novel id divided by 1000.
                string firstUrl = BaseConfig.PrevFirstHtmlUrl.Replace("{$chapterId}", novelInfo.PutID.ToString()).Replace("{$fileDir}", chapterDirSize.ToString());

                chapterDirSize = novelInfo.PutID / 1000;
                string endUrl = BaseConfig.NextEndHtmlUrl.Replace("{$chapterId}", novelInfo.PutID.ToString()).Replace("{$fileDir}", chapterDirSize.ToString());

                //章节的上一章和下一章的链接地址是基于URL规则来写的
                string pre = preCID == 0 ? ContentsTemplets.Replace("{$prevlink}", firstUrl).Replace("{$prevpage}", "") : ContentsTemplets.Replace("{$prevlink}", preCID.ToString() + (BaseConfig.PrevNextPageSuffix == "/" ? "/" : Config.JieqiArticleConfigs[("TOC_URL")].ToString())).Replace("{$pretitle}", preCID.ToString()).Replace("{$prevpage}", preCID.ToString() + "/");
                // This mirrors the previous-link rule for the next chapter, using endUrl when
                // nextCID is 0.
                string next = nextCID == 0 ? pre.Replace("{$nextlink}", endUrl).Replace("{$nextpage}", "") : pre.Replace("{$nextlink}", nextCID.ToString() + (BaseConfig.PrevNextPageSuffix == "/" ? "/" : Config.JieqiArticleConfigs[("TOC_URL")].ToString())).Replace("{$nexttitle}", nextCID.ToString()).Replace("{$nextpage}", nextCID.ToString() + "/"); ;
                // These table-of-contents tags get the raw NextEndHtmlUrl setting, without the
                // {$chapterId} and {$fileDir} substitution applied to endUrl.
                next = next.Replace("{$tablelist}", BaseConfig.NextEndHtmlUrl)
                    .Replace("{$tocpage}", BaseConfig.NextEndHtmlUrl)
                    .Replace("{$tocurl}", BaseConfig.NextEndHtmlUrl)
                    .Replace("{$articleid}", novelInfo.PutID.ToString())
                    .Replace("{$chapterid}", chapterInfo.PutID.ToString())
                    .Replace("{$jieqi_recommendset_method}", Config.JieqiDefine[("JIEQI_ROOT_PATH")].ToString())
                    .Replace("{$jieqi_recommendset_methodname}", Config.JieqiDefine[("JIEQI_ROOT_PATH")] + "NAME")
                    .Replace("{$jieqi_recommendset_methodfunc}", Config.JieqiDefine[("JIEQI_ROOT_PATH")] + "FUNC" + novelInfo.PutID.ToString());

                next = next.Replace("{$pagenum}", preCcPageUrl);
                next = next.Replace("{$chapternum}", nextCcPageTitle);

                // Only the tag with a leading space is matched.
                next = next.Replace(" {$navgation}", CreateNav(novelInfo.LagerSortID));

                // An empty URL setting falls back to the root path plus the article list script.
                next = Config.JieqiArticleConfigs[("URL")].ToString() != "" ? next.Replace("{$url_articlelist}", Config.JieqiArticleConfigs[("URL")].ToString()) : next.Replace("{$url_articlelist}", Config.JieqiDefine[("JIEQI_ROOT_PATH")].ToString() + "/modules/article/articlelist.php");

                SpiderException.Debug("开始替换内容模板里面的内容");

                if (BaseConfig.TextMarkOfHtml)
                {
                    // The marked-up chapter replaces chapterInfo, so the text checks below see the
                    // marked text.
                    chapterInfo = NovelSpider.Common.FormatText.TextMark(chapterInfo);
                }
                // Text that is not already loaded comes from the .txt file. If the file is
                // missing, a marker text meaning "local chapter text does not exist" takes its
                // place and is detected further down.
                if (chapterInfo.ChapterText == null)
                {
                    string ChapterFilename = Config.TxtDir + "/" + novelInfo.PutID / 1000 + "/" + novelInfo.PutID + "/" + chapterInfo.PutID + ".txt";
                    if (File.Exists(ChapterFilename))
                    {
                        chapterInfo.ChapterText = File.ReadAllText(ChapterFilename, Encoding.Default);
                    }
                    else
                    {
                        chapterInfo.ChapterText = "【章节内容本地文本不存在】";
                    }
                }
                // There are two copies: bodytext becomes the page body, and bodyText becomes the
                // short excerpt.
                string bodytext = chapterInfo.ChapterText;
                string bodyText = chapterInfo.ChapterText;
                if (!BaseConfig.Translate)
                {
                    // When Translate is off, each full-width double-space paragraph indent becomes
                    // a div break in the body.
                    bodytext = bodytext.Replace("　　", "<div class=\"chapter_content\"></div>"); ;
                    bodyText = bodyText.Replace("步<R>", "");
                }
                // CRLF pairs are removed outright rather than turned into breaks. The three
                // halving passes reduce runs of up to eight newlines to one (8 becomes 4, then 2,
                // then 1), and each remaining newline becomes a div before Badwords filtering.
                string textstr = NovelSpider.Common.FormatText.Badwords(bodytext.Replace("\r\n", "")
                    .Replace("\n\n", "\n")
                    .Replace("\n\n", "\n")
                    .Replace("\n\n", "\n")
                    .Replace("\n", "<div class=\"chapter_content\"></div>"));

                // A body that starts with the missing-text marker is reported through
                // SpiderException.EmptyTXT, but the page is still written.
                if (textstr.ToLower().IndexOf("【章节内容本地文本不存在】") == 0)
                {
                    SpiderException.EmptyTXT(novelInfo.Name, novelInfo.PutID, chapterInfo.ChapterName, chapterInfo.PutID);
                }

                // The substitute text is used only when the NullChapter setting holds more than
                // {$null} and whitespace, and the raw chapter text is no longer than
                // SizeNullChapter.
                if (BaseConfig.OpenNullChapter && BaseConfig.NullChapter.Replace("{$null}", "").Trim() != "" && chapterInfo.ChapterText.Length <= BaseConfig.SizeNullChapter) //文本为空
                {
                    // {$subarticleid} is the novel id divided by 1000.
                    textstr = BaseConfig.NullChapter.ToString().Replace("{$subarticleid}", Convert.ToString((novelInfo.PutID) / 1000)).Replace("{$articleauthor}", novelInfo.Author).Replace("{$articlename}", novelInfo.Name).Replace("{$chaptername}", chapterInfo.ChapterName).Replace("{$articleclass}", novelInfo.LagerSort).Replace("{$sitename}", Config.JieqiDefine[("JIEQI_SITE_NAME")].ToString()).Replace("{$charset}", Config.JieqiCharset).Replace("{$siteurl}", Config.JieqiDefine[("JIEQI_URL")].ToString()).Replace("{$cptitle}", Config.JieqiDefine[("JIEQI_CHAPTER_NAME")].ToString()).Replace("{$author}", Config.JieqiAuthor).Replace("{$thistitle}", Config.JieqiDefine[("JIEQI_WEB_TITLE")].ToString()).Replace("{$rootpath}", Config.JieqiDefine[("JIEQI_ROOT_PATH")].ToString());
                }



                int bodTextLen = bodyText.Length;
                // The excerpt keeps at most 70 characters before "..." is appended. A
                // 200-character text gives 70 characters plus "...", and shorter text is kept
                // whole.
                bodyText = bodTextLen > 70 ? bodyText.Substring(0, 70) : bodyText.Substring(0, bodTextLen);
                // CDATA markers and the script opening tag are stripped from the body.
                // {$buildtime} receives the chapter order read by the first query.
                string body = next.Replace("{$articlecontent}", textstr.Replace("//<![CDATA[", "").Replace("//]]>", "").Replace("<script type=text/javascript>", "")).Replace("{$bodytext}", bodyText + "...").Replace("{$buildtime}", preCcPageTitle);

                SpiderException.Debug("完成替换内容模板里面的内容");


                //新版模板里面的替换
                string generatedBody = ReplaceContents(body, novelInfo, chapterInfo);

                SpiderException.Debug("完成新版模板里面额外字段的替换");
                //写文件
                int Filename = novelInfo.PutID / 1000;
                // The directory rule takes the novel id divided by 1000, the novel id and the two
                // pinyin fields. For example, novel 12345 with the rule {@nid}/{@noveldetailid}
                // gives HtmlDir/12/12345.
                string Filepath = Config.HtmlDir + "/" + BaseConfig.NumOrPinyinDir.Replace("{@nid}", Filename.ToString()).Replace("{@noveldetailid}", novelInfo.PutID.ToString()).Replace("{$pinyinsan}", novelInfo.PinYinSan.ToString()).Replace("{$pinyin}", novelInfo.PinYin.ToString());

                if (!Directory.Exists(Filepath))
                {
                    Directory.CreateDirectory(Filepath);
                }

                // The file name is the chapter id plus the TOC_URL setting. Any existing file is
                // overwritten, using the system default encoding.
                StreamWriter sw = new StreamWriter(Filepath + "/" + chapterInfo.PutID.ToString() + Config.JieqiArticleConfigs[("TOC_URL")].ToString(), false, Encoding.Default);
                sw.Write(generatedBody);
                sw.Close();

            }

        }
    }
}
