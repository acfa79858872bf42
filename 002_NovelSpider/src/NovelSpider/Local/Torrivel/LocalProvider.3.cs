/*
 * Renders one chapter of a novel into a static HTML page, and optionally a mobile page, by filling
 * placeholder tokens in a configured template. When pre_next is set, it first queries the MySQL
 * content table for this chapter's number and for the names of the neighboring chapters. It then
 * substitutes site, novel and chapter values, builds optional link lists, and resolves
 * previous/next URLs from preCID and nextCID. Next it loads, cleans and filters the chapter text.
 * Finally it passes the page through ReplaceContents and writes it under a directory built from
 * NumOrPinyinDir.
 */
using ICSharpCode.SharpZipLib.Zip;
using MySql.Data.MySqlClient;
using NovelSpider.Common;
using NovelSpider.Config;
using NovelSpider.Entity;
using NovelSpider.Local;
using System;
using System.Data;
using System.IO;
using System.Text;

namespace NovelSpider.Local.Torrivel
{
    public partial class LocalProvider : ILocalProvider
    {
        /// <summary>
        /// Renders and writes the chapter page. preCID or nextCID of 0 means there is no neighbor,
        /// so the configured first-page or end-page URL is used instead. strChapterName and
        /// string_1 fill {#CHAPTER_NAME} and {#CHAPTER_NUM}, with a fixed fallback when empty.
        /// </summary>
        public void CreateSingleChapter(NovelInfo novelInfo_0, ChapterInfo chapterInfo_0, bool pre_next, int preCID, int nextCID, string strChapterName, string string_1, string strVolumeName)
        {
            // Previous and next chapter names and the chapter number stay empty unless pre_next is
            // true.
            string s_Prev_Url_ES_VID = "";
            string s_Next_Url_ES_VID = "";
            string s_Ci = "";
            if (pre_next)
            {
                // Content tables are split per ten thousand novel ids: PutID 12345 gives 1.2345,
                // which rounds up to 2 and selects ay_2_content; PutID 10000 gives exactly 1 and
                // selects ay_1_content.
                float num = (float)novelInfo_0.PutID;
                float num2 = num / 10000f;
                string s_NID2 = Math.Ceiling(num2).ToString();
                string str = (Configs.BaseConfig.CmsVersionNumber >= 2.4) ? ("SELECT articleid, id, num, chaptername, chapterorder, vipchapter FROM ay_" + s_NID2 + "_content WHERE id = " + (chapterInfo_0.PutID).ToString() + " LIMIT 1;") : ("SELECT articleid, id, chaptername, chapterorder, vipchapter FROM ay_" + s_NID2 + "_content WHERE id = " + (chapterInfo_0.PutID).ToString() + " LIMIT 1;");
                MySqlDataReader mySqlDataReader = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, str, null);
                if (mySqlDataReader.Read())
                {
                    chapterInfo_0.ChapterName = mySqlDataReader["chaptername"].ToString();
                    Convert.ToInt32(mySqlDataReader["chapterorder"]);
                    mySqlDataReader["vipchapter"].ToString();
                    // The chapter number shown on the page comes from num on version 2.4 and
                    // later, otherwise from the chapter order column.
                    s_Ci = ((Configs.BaseConfig.CmsVersionNumber >= 2.4) ? mySqlDataReader["num"].ToString() : mySqlDataReader["ChapterOrder"].ToString());
                }
                mySqlDataReader.Close();
                SpiderException.Debug("前章:\u3000");
                float num3 = (float)novelInfo_0.PutID;
                float num4 = num3 / 10000f;
                string s_NID = Math.Ceiling(num4).ToString();
                // The previous chapter is the row of the same novel with the largest id below this
                // chapter's id.
                string str2 = "SELECT id, chaptername FROM ay_" + s_NID + "_content WHERE id < " + (chapterInfo_0.PutID).ToString() + " AND articleid = " + (novelInfo_0.PutID).ToString() + " ORDER BY id DESC LIMIT 1;";
                MySqlDataReader mySqlDataReader2 = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, str2, null);
                if (mySqlDataReader2.Read())
                {
                    Convert.ToInt32(mySqlDataReader2["id"]);
                    s_Prev_Url_ES_VID = mySqlDataReader2["chaptername"].ToString();
                }
                else
                {
                    // With no earlier chapter, a fixed text stands in for the previous chapter
                    // name.
                    s_Prev_Url_ES_VID = "没有了";
                }
                mySqlDataReader2.Close();
                SpiderException.Debug("前章名:\u3000");
                float num5 = (float)novelInfo_0.PutID;
                float num6 = num5 / 10000f;
                string s_NID3 = Math.Ceiling(num6).ToString();
                // The next chapter is the row of the same novel with the smallest id above this
                // chapter's id.
                string str3 = "SELECT id, chaptername FROM ay_" + s_NID3 + "_content WHERE id > " + (chapterInfo_0.PutID).ToString() + " AND articleid = " + (novelInfo_0.PutID).ToString() + " ORDER BY id LIMIT 1;";
                MySqlDataReader mySqlDataReader3 = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, str3, null);
                if (mySqlDataReader3.Read())
                {
                    Convert.ToInt32(mySqlDataReader3["id"]);
                    s_Next_Url_ES_VID = mySqlDataReader3["chaptername"].ToString();
                }
                else
                {
                    s_Next_Url_ES_VID = "没有了";
                }
                mySqlDataReader3.Close();
            }
            // Rendering stops only when both the chapter's TXT file is absent and the chapter name
            // is null. Either one alone lets rendering continue.
            if (!File.Exists(Config.TxtDir + "/" + System.Convert.ToString(novelInfo_0.PutID / 1000) + "/" + novelInfo_0.PutID + "/" + chapterInfo_0.PutID + ".txt") && chapterInfo_0.ChapterName == null)
            {
                return;
            }
            SpiderException.Debug("开始生成HTML文件");
            // {#booktype} is turned into {#author} before {#author} is replaced, so both tokens
            // end up holding the author. {#PINYIN} gets "/" plus PutID / 1000, for example "/12"
            // for 12345.
            string nextText = Config.TempletsContent.Replace("{#booktype}", "{#author}").Replace("{#author}", novelInfo_0.Author).Replace("{#articlename}", novelInfo_0.Name).Replace("{#title}", chapterInfo_0.ChapterName).Replace("{#subject}", chapterInfo_0.ChapterName).Replace("{#sortid}", novelInfo_0.LagerSort).Replace("{#articleid}", Config.JieqiDefine["articleid"].ToString()).Replace("{#INCLUDE_CSS}", Config.JieqiCharset).Replace("{#INCLUDE_JS}", Config.JieqiDefine["js_dir"].ToString()).Replace("{#siteurl}", Config.JieqiDefine["url"].ToString()).Replace("{#INCLUDE_HEANDER}", Config.JieqiAuthor).Replace("{#sitename}", Config.JieqiDefine["sitename"].ToString()).Replace("{#lastUpdate}", Config.JieqiDefine["lastupdate"].ToString()).Replace("{#pagetitle}", chapterInfo_0.VolumeName).Replace("{#AUTHORSIDE}", novelInfo_0.Name).Replace("{#LAGER_SORT}", novelInfo_0.LagerSort).Replace("{#PINYIN}", "/" + Convert.ToString(novelInfo_0.PutID / 1000));
            // The neighbor link list is built only when ChapterNeighbor is non-zero and IndexOf
            // finds {#Template_Link} at a positive position. Otherwise the token is blanked.
            if (Configs.BaseConfig.ChapterNeighbor != 0 && Config.TempletsContent.IndexOf("{#Template_Link}") > 0)
            {
                // The list cached on the novel is reused unless its length differs from the
                // configured count.
                if (novelInfo_0.novelLj == null || novelInfo_0.novelLj.Length != Configs.BaseConfig.ChapterNeighbor)
                {
                    novelInfo_0.novelLj = GetNovelLj(novelInfo_0, Configs.BaseConfig.ChapterNeighbor);
                }
                string text = "";
                string[] array = novelInfo_0.novelLj;
                foreach (string text2 in array)
                {
                    // Each entry has three '^'-separated fields: a pinyin string, a numeric id and
                    // a chapter name.
                    string text3 = text2.Split('^')[0];
                    string str4 = text2.Split('^')[1];
                    string str5 = text2.Split('^')[2];
                    string str6 = text;
                    string text4 = "<li><a href=\"{#INCLUDE_URL}\" title=\"{#ARTICLE_NAME} {#CHAPTER_NAME}\">{#ARTICLE_NAME}：{#CHAPTER_NAME}</a></li>\r\n";
                    if (Configs.BaseConfig.TuijianTemplates.Trim() != string.Empty)
                    {
                        text4 = Configs.BaseConfig.TuijianTemplates;
                    }
                    // For the entry "abcdef^12345^Name", {$pinyin} becomes "abcdef", {$pinyinsan}
                    // becomes "abc", {@noveldetailid} becomes "12345" and {@nid} becomes 12.
                    // Math.Min keeps {$pinyinsan} valid for pinyin shorter than three characters.
                    text = str6 + text4.Replace("{#INCLUDE_URL}", Configs.BaseConfig.InternalLinkUrl.Replace("{$pinyin}", text3.ToString()).Replace("{$pinyinsan}", text3.Substring(0, Math.Min(3, text3.Length)).ToString()).Replace("{@noveldetailid}", str4.ToString()).Replace("{@nid}", System.Convert.ToInt32(int.Parse(str4) / 1000).ToString())).Replace("{#CHAPTER_NAME}", str5.ToString());
                }
                nextText = nextText.Replace("{#Template_Link}", text);
            }
            else
            {
                nextText = nextText.Replace("{#Template_Link}", "");
            }
            // Recommendation links need both LicenseVip and a non-zero ChapterTuijian, plus the
            // token in the template.
            if (Configs.BaseConfig.LicenseVip && Configs.BaseConfig.ChapterTuijian != 0 && Config.TempletsContent.IndexOf("{#Template_Link_Tuijian}") > 0)
            {
                if (novelInfo_0.novelTj == null)
                {
                    novelInfo_0.novelTj = GetNovelTj(novelInfo_0, Configs.BaseConfig.ChapterTuijian);
                }
                string text5 = "";
                int num7 = Configs.BaseConfig.ChapterTuijian;
                string[] array2 = novelInfo_0.novelTj;
                // The number of picks is capped at the pool size: a setting of 10 with 4 entries
                // gives 4 picks.
                if (novelInfo_0.novelTj.Length < Configs.BaseConfig.ChapterTuijian)
                {
                    num7 = novelInfo_0.novelTj.Length;
                }
                Random random = new Random();
                for (int j = 0; j < num7; j++)
                {
                    // Each pick takes a random index into the current pool.
                    int num8 = random.Next(array2.Length);
                    string text6 = array2[num8];
                    string text7 = text6.Split('^')[0];
                    string str7 = text6.Split('^')[1];
                    string str8 = text6.Split('^')[2];
                    string str9 = text5;
                    string text8 = "<li><a href=\"{#INCLUDE_URL}\" title=\"{#ARTICLE_NAME} {#CHAPTER_NAME}\">{#ARTICLE_NAME}：{#CHAPTER_NAME}</a></li>\r\n";
                    if (Configs.BaseConfig.TuijianTemplates.Trim() != string.Empty)
                    {
                        text8 = Configs.BaseConfig.TuijianTemplates;
                    }
                    text5 = str9 + text8.Replace("{#INCLUDE_URL}", Configs.BaseConfig.InternalLinkUrl.Replace("{#s_VID}", text7.ToString()).Replace("{#s_NID}", text7.Substring(0, 3).ToString()).Replace("{#es_vid}", str7.ToString()).Replace("{#s_CID}", System.Convert.ToInt32(int.Parse(str7) / 1000).ToString())).Replace("{#CHAPTER_NAME}", str8.ToString());
                    // The pool is replaced by DeleteStr's result for the picked index, so later
                    // picks draw from that array.
                    array2 = DeleteStr(array2, num8);
                }
                nextText = nextText.Replace("{#Template_Link_Tuijian}", text5);
            }
            else
            {
                nextText = nextText.Replace("{#Template_Link_Tuijian}", "");
            }
            nextText = nextText.Replace("{#CURPAGENO}", "{#PREURL}").Replace("{#PAGENO}", "{#PREURL}").Replace("{#NUMBER}", "{#NEXTURL}").Replace("{#NEXTPAGEINFO}", "-NEXT-PAGE-INFO-");

            // The whole page text is carried forward here. Only the chapter-name token changes.
            var chapterName = string.IsNullOrEmpty(strChapterName) ? nextText.Replace("{#CHAPTER_NAME}", "未命名章节") : nextText.Replace("{#CHAPTER_NAME}", strChapterName);
            var volumeName = string.IsNullOrEmpty(string_1) ? chapterName.Replace("{#CHAPTER_NUM}", "未命名章节") : chapterName.Replace("{#CHAPTER_NUM}", string_1);

            string s_CID = (novelInfo_0.PutID / 1000).ToString();
            // These first-page and end-page URLs are used whenever a neighbor id is 0. Both the
            // desktop and mobile pages use them.
            string str20 = Configs.BaseConfig.PrevFirstHtmlUrl.Replace("{#es_vid}", novelInfo_0.PutID.ToString()).Replace("{#s_CID}", s_CID.ToString());
            string s_CID2 = (novelInfo_0.PutID / 1000).ToString();
            string str22 = Configs.BaseConfig.NextEndHtmlUrl.Replace("{#es_vid}", novelInfo_0.PutID.ToString()).Replace("{#s_CID}", s_CID2.ToString());
            // A non-zero preCID becomes the id plus a suffix. With PrevNextPageSuffix "/", preCID
            // 5012 gives "5012/"; otherwise the suffix is the configured ".htm" entry.
            string str24 = (preCID == 0) ? volumeName.Replace("{#PREURL}", str20).Replace("{#PREPAGEID}", "") : volumeName.Replace("{#PREURL}", preCID + ((Configs.BaseConfig.PrevNextPageSuffix == "/") ? "/" : Config.JieqiArticleConfigs[".htm"].ToString())).Replace("{#PREPAGECID}", preCID.ToString()).Replace("{#PREPAGEID}", preCID + "/");
            string text9 = (nextCID == 0) ? str24.Replace("{#NEXTURL}", str22).Replace("{#NEXTPAGEID}", "") : str24.Replace("{#NEXTURL}", nextCID + ((Configs.BaseConfig.PrevNextPageSuffix == "/") ? "/" : Config.JieqiArticleConfigs[".htm"].ToString())).Replace("{#NEXTPAGECID}", nextCID.ToString()).Replace("{#NEXTPAGEID}", nextCID + "/");
            // {#TOPURL}, {#nextUrl} and the next-page marker all receive NextEndHtmlUrl.
            // {#PUBDATE} gets the last-update value, a space and the novel id.
            text9 = text9.Replace("{#TOPURL}", Configs.BaseConfig.NextEndHtmlUrl).Replace("{#nextUrl}", Configs.BaseConfig.NextEndHtmlUrl).Replace("-NEXT-PAGE-INFO-", Configs.BaseConfig.NextEndHtmlUrl).Replace("{#ARTICLE_ID}", novelInfo_0.PutID.ToString()).Replace("{#CHAPTER_ID}", chapterInfo_0.PutID.ToString()).Replace("{#POSTDATE}", Config.JieqiDefine["lastupdate"].ToString()).Replace("{#LASTUPDATE}", (string)Config.JieqiDefine["lastupdate"] + " ").Replace("{#PUBDATE}", (string)Config.JieqiDefine["lastupdate"] + " " + novelInfo_0.PutID);
            // These two custom tokens receive the previous and next chapter names read at the
            // start. They are empty when pre_next is false.
            text9 = text9.Replace("{#寒梅技术网上一页占位符}", s_Prev_Url_ES_VID);
            text9 = text9.Replace("{#寒梅技术网下一页占位符}", s_Next_Url_ES_VID);
            text9 = text9.Replace("{#LAGER_SORT_LINK}", CreateNav(novelInfo_0.LagerSortID));
            // An empty "link" setting falls back to the site name plus a fixed suffix.
            text9 = ((!(Config.JieqiArticleConfigs["link"].ToString() == "")) ? text9.Replace("{#SITE_NAME}", Config.JieqiArticleConfigs["link"].ToString()) : text9.Replace("{#SITE_NAME}", Config.JieqiDefine["sitename"].ToString() + "书友收藏夹"));
            SpiderException.Debug("结束HTML");
            string strPicContents;
            if (Configs.BaseConfig.TextMarkOfHtml)
            {
                // TextMark returns the chapter object that every later step reads.
                chapterInfo_0 = FormatText.TextMark(chapterInfo_0);
            }
            // When no text was supplied, it is read from the TXT store using the same path as the
            // early-return check. A missing file yields a fixed placeholder text.
            if (chapterInfo_0.ChapterText == null)
            {
                string path = Config.TxtDir + "/" + System.Convert.ToString(novelInfo_0.PutID / 1000) + "/" + novelInfo_0.PutID + "/" + chapterInfo_0.PutID + ".txt";
                if (System.IO.File.Exists(path))
                {
                    chapterInfo_0.ChapterText = System.IO.File.ReadAllText(path, System.Text.Encoding.Default);
                }
                else
                {
                    chapterInfo_0.ChapterText = "该章节为空章，小说目录显示存在章节，但访问时显示该章节不存在！";
                }
            }
            strPicContents = chapterInfo_0.ChapterText;
            // text15 becomes the short plain excerpt used for {#METACONTENTS_NOTAG}.
            // strPicContents becomes the page body.
            string text15 = chapterInfo_0.ChapterText;
            // Without translation, each run of eight &nbsp; becomes two ideographic spaces in the
            // body, and <p> tags are dropped from the excerpt.
            if (!Configs.BaseConfig.Translate)
            {
                strPicContents = strPicContents.Replace("&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;", "\u3000\u3000");
                text15 = text15.Replace("<p>", "");
            }
            // All line endings are normalized to \n, and each newline is followed by two
            // ideographic spaces to indent paragraphs. Bad words are then filtered.
            string text16 = FormatText.Badwords(strPicContents.Replace("<br />", "").Replace("\r\n", "\n").Replace("\r", "\n").Replace("\r", "\n").Replace("\n", "\n\u3000\u3000"));
            // The placeholder text at the very start of the filtered body reports the chapter as
            // empty. Rendering still continues.
            if (text16.ToLower().IndexOf("该章节为空章，小说目录显示存在章节，但访问时显示该章节不存在！".ToLower()) == 0)
            {
                SpiderException.EmptyTXT(novelInfo_0.Name, novelInfo_0.PutID, chapterInfo_0.ChapterName, chapterInfo_0.PutID);
            }
            // Short chapters, at or below SizeNullChapter characters, have their whole body
            // replaced by the configured NullChapter template. That template gets its own token
            // substitution here.
            if (Configs.BaseConfig.OpenNullChapter && Configs.BaseConfig.NullChapter.Replace("\r\n", "").Trim() != "" && chapterInfo_0.ChapterText.Length <= Configs.BaseConfig.SizeNullChapter)
            {
                Encoding.GetEncoding("GBK").GetBytes(chapterInfo_0.ChapterText);
                text16 = Configs.BaseConfig.NullChapter.ToString().Replace("{#ID}", System.Convert.ToString(novelInfo_0.PutID / 1000)).Replace("{#author}", novelInfo_0.Author).Replace("{#articlename}", novelInfo_0.Name).Replace("{#AUTHORSIDE}", novelInfo_0.Name).Replace("{#title}", chapterInfo_0.ChapterName).Replace("{#sortid}", novelInfo_0.LagerSort).Replace("{#LAGER_SORT}", novelInfo_0.LagerSort).Replace("{#articleid}", Config.JieqiDefine["articleid"].ToString()).Replace("{#INCLUDE_CSS}", Config.JieqiCharset).Replace("{#INCLUDE_JS}", Config.JieqiDefine["js_dir"].ToString()).Replace("{#siteurl}", Config.JieqiDefine["url"].ToString()).Replace("{#INCLUDE_HEANDER}", Config.JieqiAuthor).Replace("{#sitename}", Config.JieqiDefine["sitename"].ToString()).Replace("{#lastUpdate}", Config.JieqiDefine["lastupdate"].ToString());
            }
            // The excerpt is cut to at most 70 characters. A 50-character text is kept whole.
            var length = text15.Length > 70 ? 70 : text15.Length;
            text15 = text15.Substring(0, length);
            
            // The body, excerpt and chapter number are inserted last, so text inside the chapter
            // is not touched by the earlier token replacements.
            string strContents = text9.Replace("{#PICCONTENTS}", text16.Replace(",", ",").Replace("?", "？").Replace(";", ";"))
                .Replace("{#METACONTENTS_NOTAG}", text15 + " ...... ")
                .Replace("{#chaptercontents}", s_Ci);
            
            bool isEnableWapGen = Configs.BaseConfig.IsEnableWapGen;
            // The mobile page reads its own template file but reuses the processed body, excerpt,
            // chapter number and first/end URLs.
            if (isEnableWapGen)
            {
                string path = Configs.BaseConfig.StrWapChapterTemplate; //手机自动链接生成模板  
                string text19 = Configs.BaseConfig.StrWapHtmlDir;    //手机地址生成地址  
                string wapPath = Configs.BaseConfig.StrWapDomain;    //手机访问域名配置  
                string contents = System.IO.File.ReadAllText(path, Encoding.Default);
                contents = contents.Replace("{#wapPath}", wapPath).Replace("{#PICCONTENTS}", text16.Replace(",", ",").Replace("?", "？").Replace(";", ";")).Replace("{#subject}", chapterInfo_0.ChapterName).Replace("{#METACONTENTS_NOTAG}", text15 + " ...... ").Replace("{#chaptercontents}", s_Ci).Replace("{#chapternum}", s_Ci);

                contents = preCID == 0 ? (contents).Replace("{#PREURL}", str20).Replace("{#PREPAGEID}", "") : (contents).Replace("{#PREURL}", preCID + ((Configs.BaseConfig.PrevNextPageSuffix == "/") ? "/" : Config.JieqiArticleConfigs[".htm"].ToString())).Replace("{#PREPAGECID}", preCID.ToString()).Replace("{#PREPAGEID}", preCID + "/");
                contents = nextCID == 0 ? (contents).Replace("{#NEXTURL}", str22).Replace("{#NEXTPAGEID}", "") : (contents).Replace("{#NEXTURL}", nextCID + ((Configs.BaseConfig.PrevNextPageSuffix == "/") ? "/" : Config.JieqiArticleConfigs[".htm"].ToString())).Replace("{#NEXTPAGECID}", nextCID.ToString()).Replace("{#NEXTPAGEID}", nextCID + "/");


                contents = ReplaceContents(contents, novelInfo_0, chapterInfo_0);

                string text20 = Configs.BaseConfig.NumOrPinyinDir.Replace("{@nid}", (novelInfo_0.PutID / 1000).ToString()).Replace("{@noveldetailid}", novelInfo_0.PutID.ToString()).Replace("{$pinyinsan}", novelInfo_0.PinYinSan.ToString()).Replace("{$pinyin}", novelInfo_0.PinYin.ToString());
                string text21 = text19 + "/" + text20;
                // Missing output directories are created before the writer opens the file.
                if (!Directory.Exists(text21))
                {
                    Directory.CreateDirectory(text21);
                }
                string path2 = text21 + "/" + chapterInfo_0.PutID.ToString() + Config.JieqiArticleConfigs[".htm"].ToString();
                // The writer overwrites any existing file, using the system default encoding.
                StreamWriter streamWriter = new StreamWriter(path2, false, Encoding.Default);
                streamWriter.Write(contents);
                streamWriter.Close();
            }
            SpiderException.Debug("开始HTML缓存替换。");
            // The final ReplaceContents pass runs after all local substitutions.
            string text23 = ReplaceContents(strContents, novelInfo_0, chapterInfo_0);
            SpiderException.Debug("结束HTML缓存替换。");
            int s_CID3 = novelInfo_0.PutID / 1000;
            // The desktop page goes under HtmlDir, in the same relative directory as the mobile
            // page.
            string text24 = Config.HtmlDir + "/" + Configs.BaseConfig.NumOrPinyinDir.Replace("{@nid}", s_CID3.ToString()).Replace("{@noveldetailid}", novelInfo_0.PutID.ToString()).Replace("{$pinyinsan}", novelInfo_0.PinYinSan.ToString()).Replace("{$pinyin}", novelInfo_0.PinYin.ToString());
            if (!Directory.Exists(text24))
            {
                Directory.CreateDirectory(text24);
            }
            // The file name is the chapter id plus the configured ".htm" entry. The file is
            // overwritten with the default encoding.
            StreamWriter streamWriter2 = new StreamWriter(text24 + "/" + chapterInfo_0.PutID.ToString() + Config.JieqiArticleConfigs[".htm"].ToString(), false, Encoding.Default);
            streamWriter2.Write(text23);
            streamWriter2.Close();
        }
    }
}
