/*
 * Fills one chapter's page template by running an ordered series of literal string replacements
 * and a few regex-driven ones over the template text. Values come from the shared configuration
 * tables (JieqiDefine, JieqiArticleConfigs, the sort tables, URLs and charset) and from the
 * NovelInfo and ChapterInfo passed in. The CMS version settings in BaseConfig decide which
 * placeholders are filled and how links are built. Some steps write new placeholders that later
 * steps fill, so the order of the steps matters. The method returns the new text and also sets
 * novelInfo.LagerSortID to 1 when it was 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using static NovelSpider.Config.Configs;
using NovelSpider.Entity;
using NovelSpider.Common;

namespace NovelSpider.Local.Torrivel
{
    public partial class LocalProvider : ILocalProvider
    {
        /// <summary>
        /// Returns the template with placeholders filled. A placeholder whose step is skipped or
        /// finds no value stays in the text unchanged.
        /// </summary>
        public string ReplaceContents(string contents, NovelInfo novelInfo, ChapterInfo chapterInfo)
        {
            // Stays empty and is only passed as the last argument of each SpiderException.Show
            // call.
            string path = "";
            
            // The first seven replacements each sit in their own try block. If the lookup or
            // ToString throws, the error is reported through SpiderException.Show, that
            // placeholder stays in the text, and the remaining steps still run.
            try
            {
                contents = contents.Replace("{/lang}", Config.JieqiDefine["lang"].ToString());
            }
            catch
            {
                SpiderException.Show("本地化替换{/lang}错误", novelInfo, false, path);
            }
            try
            {
                contents = contents.Replace("{$template_dir}", Config.JieqiDefine["template_dir"].ToString());
            }
            catch
            {
                SpiderException.Show("本地化替换{$template_dir}错误", novelInfo, false, path);
            }
            try
            {
                contents = contents.Replace("{$image_dir}", Config.JieqiDefine["image_dir"].ToString());
            }
            catch
            {
                SpiderException.Show("本地化替换{$image_dir}错误", novelInfo, false, path);
            }
            try
            {
                contents = contents.Replace("{$script_dir}", Config.JieqiDefine["script_dir"].ToString());
            }
            catch
            {
                SpiderException.Show("本地化替换{$script_dir}错误", novelInfo, false, path);
            }
            try
            {
                contents = contents.Replace("{$style_dir}", Config.JieqiDefine["style_dir"].ToString());
            }
            catch
            {
                SpiderException.Show("本地化替换{$style_dir}错误", novelInfo, false, path);
            }
            try
            {
                contents = contents.Replace("{$static_url}", Config.JieqiDefine["static_url"].ToString());
            }
            catch
            {
                SpiderException.Show("本地化替换{$static_url}错误", novelInfo, false, path);
            }
            try
            {
                // {$image_url} is filled with the static_url value, the same as {$static_url}.
                contents = contents.Replace("{$image_url}", Config.JieqiDefine["static_url"].ToString());
            }
            catch
            {
                SpiderException.Show("本地化替换{$image_url}错误", novelInfo, false, path);
            }
            // From here on no step catches exceptions. A missing configuration entry or a null
            // value that gets ToString called ends the whole method with an exception.
            contents = contents.Replace("{$url_package}", Config.JieqiDefine["url_package"].ToString());
            contents = contents.Replace("{$url_packagedir}", Config.JieqiDefine["url_package"].ToString());
            contents = contents.Replace("{$url_article}", Config.JieqiDefine["url_article"].ToString());
            contents = contents.Replace("{$url_articledir}", Config.JieqiDefine["url_article"].ToString());
            // Reads as: when staticurl_article is empty, fall back to url_article; otherwise use
            // the configured staticurl_article value.
            contents = !(Config.JieqiArticleConfigs["staticurl_article"].ToString() != "") ? contents.Replace("{$staticurl_article}", Config.JieqiDefine["url_article"].ToString()) : contents.Replace("{$staticurl_article}", Config.JieqiArticleConfigs["staticurl_article"].ToString());
            // Exact string comparison, so only a version of exactly "3.0" leaves
            // {$staticurl_package} and {$staticurl_toplist} unfilled.
            if (BaseConfig.CmsVersion != "3.0")
            {
                contents = !(Config.JieqiArticleConfigs["staticurl_package"].ToString() != "") ? contents.Replace("{$staticurl_package}", Config.JieqiDefine["url_article"].ToString() + "/package.php?id=") : contents.Replace("{$staticurl_package}", Config.JieqiArticleConfigs["staticurl_package"].ToString());
                // The toplist choice depends on whether staticurl_article is empty, not
                // staticurl_package. An empty value falls back to url_article plus
                // "/package.php?id=".
                contents = !(Config.JieqiArticleConfigs["staticurl_article"].ToString() != "") ? contents.Replace("{$staticurl_toplist}", Config.JieqiDefine["url_article"].ToString() + "/package.php?id=") : contents.Replace("{$staticurl_toplist}", Config.JieqiArticleConfigs["staticurl_article"].ToString());
            }
            contents = contents.Replace("{$url_toplist}", Config.JieqiDefine["url_article"].ToString());
            contents = !(Config.JieqiArticleConfigs["staticurl_package"].ToString() != "") ? contents.Replace("{$url_packname}", Config.JieqiDefine["url_article"].ToString() + "/package.php?id=") : contents.Replace("{$url_packname}", Config.JieqiArticleConfigs["staticurl_package"].ToString());
            contents = contents.Replace("{$staticurl}", "");
            // The author fills two placeholders: passed through UrlEncode for {$jammer}, and
            // HTML-encoded for {$anccss}.
            contents = contents.Replace("{$jammer}", UrlEncode(novelInfo.Author));
            contents = contents.Replace("{$anccss}", WebUtility.HtmlEncode(novelInfo.Author));
            contents = contents.Replace("{$normalize}", WebUtility.HtmlEncode(novelInfo.Name));
            contents = contents.Replace("{$articlename}", WebUtility.HtmlEncode(novelInfo.Name));
            // The intro placeholders are only handled when Intro is set. With a null Intro,
            // {$articleintro} and the articlechars tokens stay in the text.
            if (novelInfo.Intro != null)
            {
                contents = contents.Replace("{$articlenoword}", "");
                // The space form {articlechars N} is removed outright; only the parenthesised form
                // gets intro text.
                contents = Regex.Replace(contents, "{articlechars ([0-9]+)}", "", RegexOptions.Singleline);
                MatchCollection matchCollection = new Regex("{articlechars\\(([0-9]+)\\)}").Matches(contents);
                if (matchCollection.Count > 0)
                {
                    for (int i = 0; i < matchCollection.Count; i++)
                    {
                        // Example: an Intro of "abc\r\ndef" is 6 characters once line breaks are
                        // removed. {articlechars(4)} becomes "abcd", while {articlechars(10)} is
                        // clamped to the whole "abcdef".
                        int num2 = Convert.ToInt32(matchCollection[i].Groups[1].Value);
                        int length = novelInfo.Intro.Replace("\r\n", "").Length;
                        int num3 = length >= num2 ? num2 : length;
                        // Replace swaps every copy of the token at once, so a later match of the
                        // same token finds nothing left and changes nothing.
                        contents = contents.Replace("{articlechars(" + num2.ToString() + ")}", WebUtility.HtmlEncode(novelInfo.Intro.Replace("\r\n", "").Substring(0, num3)));
                    }
                }
                contents = contents.Replace("{$articleintro}", WebUtility.HtmlEncode(novelInfo.Intro));
            }
            // Volume and chapter names are encoded separately and then joined with "-", so the
            // dash itself is never encoded.
            contents = contents.Replace("{$articletitle}", WebUtility.HtmlEncode(chapterInfo.VolumeName) + "-" + WebUtility.HtmlEncode(chapterInfo.ChapterName));
            contents = contents.Replace("{$chaptertitle}", WebUtility.HtmlEncode(chapterInfo.VolumeName));
            contents = contents.Replace("{$subtitle}", WebUtility.HtmlEncode(chapterInfo.ChapterName));
            // Only a non-null ChapterName gets the subtitle handling; otherwise {subtitlenoword N}
            // and {subtitlechars(N)} stay in the text.
            if (chapterInfo.ChapterName != null)
            {
                contents = Regex.Replace(contents, "{subtitlenoword [0-9]+}", "", RegexOptions.Singleline);
                MatchCollection matchCollection = new Regex("{subtitlechars\\(([0-9]+)\\)}").Matches(contents);
                if (matchCollection.Count > 0)
                {
                    for (int j = 0; j < matchCollection.Count; j++)
                    {
                        int num4 = Convert.ToInt32(matchCollection[j].Groups[1].Value);
                        // Example: for a ChapterName of "Chapter One", {subtitlechars(7)} becomes
                        // "Chapter", and {subtitlechars(50)} is clamped to the full 11 characters.
                        contents = contents.Replace("{subtitlechars(" + num4.ToString() + ")}", WebUtility.HtmlEncode(chapterInfo.ChapterName.Substring(0, Math.Min(num4, chapterInfo.ChapterName.Length))));
                    }
                }
            }
            // Bracketed parts and ".txt" are removed before conversion, and the remaining brackets
            // and characters that are invalid in file names are stripped after it. A null
            // ChapterName counts as empty.
            string text = TextConversion.TextConverter.ConvertChineseNumerals(Regex.Replace(chapterInfo.ChapterName ?? "", "\\(.*?\\)|\\[.*?\\]|（.*?）|(.txt)", "")).Replace("?", "").Replace("[", "").Replace("]", "").Replace("【", "")
                .Replace("】", "")
                .Replace("(", "")
                .Replace(")", "")
                .Replace("\\", "")
                .Replace("/", "")
                .Replace(":", "")
                .Replace("*", "")
                .Replace("\"", "")
                .Replace("<", "")
                .Replace(">", "")
                .Replace("|", "")
                .Replace("？", "");
            Regex regex = new Regex("[第 0-9]+ <|第 0-9]+ 卷");
            // Match reports Index 0 both when nothing matches and when the match starts at the
            // first character. The text is therefore trimmed only when a match starts later, and
            // everything before that match is dropped.
            int index = regex.Match(text).Index;
            if (index > 0)
            {
                text = text.Remove(0, index);
            }
            Regex regex2 = new Regex("[第 0-9]+ <|第 0-9]+ 卷");
            // The same pattern runs on the possibly trimmed text; a match after position 0 cuts
            // the text there and keeps only the part before it.
            int index2 = regex2.Match(text).Index;
            if (index2 > 0)
            {
                text = text.Substring(0, index2);
            }
            // Removes "第…卷" and "第…章" spans of one to seven inner characters, plus ASCII and
            // full-width spaces. Example: "第12章 出发" at this point becomes "出发", which fills
            // {$subtitlenum}.
            text = Regex.Replace(text, "第(.{1,7})卷| |　|第(.{1,7})章|第零(.{1,7})章", "");
            contents = contents.Replace("{$subtitlenum}", WebUtility.HtmlEncode(text));
            // The change is written to the caller's NovelInfo, not a copy. LagerSortID is used
            // below as the key into JieqiSortcode and JieqiSort and in {$typeid}.
            if (novelInfo.LagerSortID == 0)
            {
                novelInfo.LagerSortID = 1;
            }
            if (BaseConfig.CmsVersionNumber >= 1.8)
            {
                // The url_articleinfo pattern gets LagerSortID for {$articleid} and a fixed "0"
                // for {$articlesiteid}.
                contents = contents.Replace("{$articleurl}", Config.JieqiArticleConfigs["url_articleinfo"].ToString().Replace("{$articleid}", novelInfo.LagerSortID.ToString()).Replace("{$articlesiteid}", "0"));
                contents = contents.Replace("{$toplistflag}", Config.JieqiArticleConfigs["htmlname_toplistname"].ToString().Replace("{$from}", novelInfo.PutID.ToString()));
            }
            // Both sort tables are indexed by LagerSortID, so an ID with no entry there makes this
            // lookup throw.
            contents = contents.Replace("{$typecode}", Config.JieqiSortcode[novelInfo.LagerSortID]);
            // Writes a new placeholder on purpose; the {$articleacode} step below then turns it
            // into the novel's PutID, so this line must run before that one.
            contents = contents.Replace("{$typeurl}", "{$articleacode}");
            contents = contents.Replace("{$typename}", Config.JieqiSort[novelInfo.LagerSortID]);
            contents = contents.Replace("{$typenoword}", Config.JieqiSort[novelInfo.LagerSortID]);
            contents = contents.Replace("{$typeid}", novelInfo.LagerSortID.ToString());
            contents = contents.Replace("{$charset}", Config.JieqiCharset);
            contents = contents.Replace("{$author}", Config.JieqiAuthor);
            // Novels are bucketed by integer division of PutID by 1000. Example: PutID 12345 gives
            // FullUrl + "/12/12345" followed by the configured info-page suffix.
            contents = contents.Replace("{$url_articleinfo}", Config.FullUrl + "/" + (novelInfo.PutID / 1000).ToString() + "/" + novelInfo.PutID.ToString() + Config.JieqiArticleConfigs["htmlname_articleinfo"].ToString());
            // Uses the same bucket path under ZipUrl. Example: PutID 12345 gives
            // "/12/12345/txtdown.html".
            contents = contents.Replace("{$url_articledown}", Config.ZipUrl + "/" + (novelInfo.PutID / 1000).ToString() + "/" + novelInfo.PutID.ToString() + "/txtdown.html");
            contents = contents.Replace("{$url_articleinfo}", novelInfo.PutID.ToString() + Config.JieqiArticleConfigs["htmlname_articleinfo"].ToString());
            contents = contents.Replace("{$articleacode}", novelInfo.PutID.ToString());
            // {$dirid} and {$dirname} both receive only the bucket number. Example: PutID 12345
            // gives "12", and PutID 999 gives "0".
            contents = contents.Replace("{$dirid}", Convert.ToString(novelInfo.PutID / 1000));
            contents = contents.Replace("{$dirname}", Convert.ToString(novelInfo.PutID / 1000));
            // Renames the reader, catalog and index placeholders to the chapter-navigation ones,
            // so the next three lines fill all six with the same "#main" anchor link.
            contents = contents.Replace("{$url_articlereader}", "{$url_prevchapter}").Replace("{$url_articlecatalog}", "{$url_nextchapter}").Replace("{$url_articleindex}", "{$url_firstchapter}");
            contents = contents.Replace("{$url_prevchapter}", "#main" + Config.JieqiArticleConfigs["htmlname_articleinfo"].ToString());
            contents = contents.Replace("{$url_nextchapter}", "#main" + Config.JieqiArticleConfigs["htmlname_articleinfo"].ToString());
            contents = contents.Replace("{$url_firstchapter}", "#main" + Config.JieqiArticleConfigs["htmlname_articleinfo"].ToString());
            contents = contents.Replace("{$acode}", novelInfo.PutID.ToString());
            contents = contents.Replace("{$articleacode}", novelInfo.PutID.ToString());
            contents = contents.Replace("{$chapterid}", chapterInfo.PutID.ToString());
            contents = contents.Replace("{$chapterurl}", chapterInfo.PutID.ToString());
            // PinYin and PinYinSan are dereferenced directly, so a null value throws here.
            contents = contents.Replace("{$pinyinupper}", novelInfo.PinYin.ToString());
            contents = contents.Replace("{$pinyinsupper}", novelInfo.PinYinSan.ToString());
            // Degree 0 selects "首发" and any other value selects "完本"; {$attrflag} below receives
            // the raw number.
            contents = contents.Replace("{$size_overflow}", (novelInfo.Degree == 0) ? "首发" : "完本");
            contents = contents.Replace("{$size_status}", (novelInfo.Degree == 0) ? "首发" : "完本");
            contents = contents.Replace("{$attrflag}", novelInfo.Degree.ToString());
            // ImgFlag 0 uses the placeholder image under url_article. Otherwise the cover is
            // ImageUrl + "/bucket/PutID/PutID" + "s.jpg". Example: PutID 12345 gives
            // "/12/12345/12345s.jpg".
            contents = contents.Replace("{$coverflag}", (novelInfo.ImgFlag == 0) ? (Config.JieqiDefine["url_article"].ToString() + "/themes/book/book_size/1/nopic.jpg") : (Config.ImageUrl + "/" + (novelInfo.PutID / 1000).ToString() + "/" + novelInfo.PutID.ToString() + "/" + novelInfo.PutID.ToString() + "s.jpg"));
            contents = contents.Replace("{$imgflag}", novelInfo.ImgFlag.ToString());
            contents = contents.Replace("{$size_number}", novelInfo.Size.ToString());
            // {$size_simple} receives Size divided by two, while {$size_number} and {$size_word}
            // receive Size unchanged.
            contents = contents.Replace("{$size_simple}", Convert.ToString(novelInfo.Size / 2));
            contents = contents.Replace("{$size_word}", novelInfo.Size.ToString());
            if (BaseConfig.CmsVersionNumber >= 1.8)
            {
                contents = contents.Replace("{$smallsortid}", novelInfo.SmallSortID.ToString());
                contents = contents.Replace("{$smallsortname}", WebUtility.HtmlEncode(novelInfo.SmallSort));
                contents = contents.Replace("{$smallsortnoword}", WebUtility.HtmlEncode(novelInfo.SmallSort));
                contents = contents.Replace("{$url_articlereader}", "#main" + Config.JieqiArticleConfigs["htmlname_articleinfo"].ToString());
                contents = contents.Replace("{$url_articlecatalog}", "#main" + Config.JieqiArticleConfigs["htmlname_articleinfo"].ToString());
                contents = contents.Replace("{$url_articleindex}", "#main" + Config.JieqiArticleConfigs["htmlname_articleinfo"].ToString());
            }
            // Matches tokens such as {$postdate|%Y-%m-%d}; group 1 holds the format between the
            // bar and the closing brace.
            MatchCollection matchCollection2 = new Regex("{\\$postdate\\|([^{}]+)}").Matches(contents);
            if (matchCollection2.Count > 0)
            {
                for (int k = 0; k < matchCollection2.Count; k++)
                {
                    string text2 = matchCollection2[k].Groups[1].Value;
                    // Maps the PHP-style specifiers to .NET format strings and drops %M and %p.
                    // Example: "%Y-%m-%d %H:%i" becomes "yyyy-MM-dd HH:mm". The Replace calls are
                    // case-sensitive, so %m and %M stay distinct.
                    string text3 = text2.Replace("%Y", "yyyy").Replace("%m", "MM").Replace("%d", "dd").Replace("%H", "HH")
                        .Replace("%i", "mm")
                        .Replace("%s", "ss")
                        .Replace("%b", "MM")
                        .Replace("%e", "dd")
                        .Replace("%M", "")
                        .Replace("%p", "");
                    // The start of 1970 is converted to local time, so every rendered date is in
                    // the machine's local zone.
                    DateTime dateTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
                    // Appending seven zeros multiplies the seconds value by 10,000,000, turning it
                    // into 100-nanosecond ticks. Example: a PostDate of 86400 gives 864000000000
                    // ticks, exactly one day after the epoch.
                    long ticks = long.Parse(novelInfo.PostDate.ToString() + "0000000");
                    TimeSpan value = new TimeSpan(ticks);
                    DateTime dateTime2 = dateTime.Add(value);
                    // If the mapping leaves nothing, such as a format of only "%p", the default
                    // "yyyy-MM-dd HH:mm:ss" is used.
                    string replacement = dateTime2.ToString((text3 == "") ? "yyyy-MM-dd HH:mm:ss" : text3);
                    contents = contents.Replace("{$postdate|" + text2 + "}", replacement);
                }
            }
            // Same conversion as for postdate, but the seconds come from novelInfo.LastupDate.
            MatchCollection matchCollection3 = new Regex("{\\$lastupdate\\|([^{}]+)}").Matches(contents);
            if (matchCollection3.Count > 0)
            {
                for (int l = 0; l < matchCollection3.Count; l++)
                {
                    string text4 = matchCollection3[l].Groups[1].Value;
                    string text5 = text4.Replace("%Y", "yyyy").Replace("%m", "MM").Replace("%d", "dd").Replace("%H", "HH")
                        .Replace("%i", "mm")
                        .Replace("%s", "ss")
                        .Replace("%b", "MM")
                        .Replace("%e", "dd")
                        .Replace("%M", "")
                        .Replace("%p", "");
                    DateTime dateTime3 = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
                    long ticks2 = long.Parse(novelInfo.LastupDate.ToString() + "0000000");
                    TimeSpan value = new TimeSpan(ticks2);
                    DateTime dateTime4 = dateTime3.Add(value);
                    string replacement2 = dateTime4.ToString((text5 == "") ? "yyyy-MM-dd HH:mm:ss" : text5);
                    contents = contents.Replace("{$lastupdate|" + text4 + "}", replacement2);
                }
            }
            contents = contents.Replace("{$sitedomain}", "/" + (novelInfo.PutID / 1000).ToString());
            contents = contents.Replace("{$articletitleurl}", Config.JieqiDefine["url_article"].ToString() + "/modules/article/uploadstat.php?id=");
            contents = contents.Replace("{$articlename}", WebUtility.HtmlEncode(novelInfo.Name));
            // Chapter time and size are only filled for a chapter PutID above zero; otherwise both
            // placeholders stay in the text.
            if (chapterInfo.PutID > 0)
            {
                MatchCollection matchCollection4 = new Regex("{\\$chaptertime\\|([^{}]+)}").Matches(contents);
                if (matchCollection4.Count > 0)
                {
                    for (int m = 0; m < matchCollection4.Count; m++)
                    {
                        string text6 = matchCollection4[m].Groups[1].Value;
                        string text7 = text6.Replace("%Y", "yyyy").Replace("%m", "MM").Replace("%d", "dd").Replace("%H", "HH")
                            .Replace("%i", "mm")
                            .Replace("%s", "ss")
                            .Replace("%b", "MM")
                            .Replace("%e", "dd")
                            .Replace("%M", "")
                            .Replace("%p", "");
                        DateTime dateTime5 = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
                        // The chapter time also takes its seconds from novelInfo.LastupDate, the
                        // same source as {$lastupdate}.
                        long ticks3 = long.Parse(novelInfo.LastupDate.ToString() + "0000000");
                        TimeSpan value = new TimeSpan(ticks3);
                        DateTime dateTime6 = dateTime5.Add(value);
                        string replacement3 = dateTime6.ToString((text7 == "") ? "yyyy-MM-dd HH:mm:ss" : text7);
                        contents = contents.Replace("{$chaptertime|" + text6 + "}", replacement3);
                    }
                }
                // {$chaptersize} is the character count of ChapterText. It is left in place when
                // the text is null.
                if (chapterInfo.ChapterText != null)
                {
                    contents = contents.Replace("{$chaptersize}", chapterInfo.ChapterText.Length.ToString());
                }
            }
            // Chooses the {$articlelink} target in order. If htmlname_toplistname is exactly "/",
            // the link uses articleinfo.php?id=PutID. For CMS versions 3.4.3, 3.3.3 or 3.4, it
            // uses that toplist pattern with {$from} set to PutID and the bucket inserted.
            // Otherwise, if htmlname_arcdir is set, the link is url_article/arcdir/bucket/PutID
            // plus the index suffix; failing that, /book/ replaces the arcdir part.
            contents = (Config.JieqiArticleConfigs["htmlname_toplistname"].ToString() == "/") ? contents.Replace("{$articlelink}", Config.JieqiDefine["url_article"].ToString() + "/modules/article/articleinfo.php?id=" + novelInfo.PutID.ToString()) : ((!(NovelSpider.Config.Configs.BaseConfig.CmsVersion != "3.4.3" && NovelSpider.Config.Configs.BaseConfig.CmsVersion != "3.3.3" && NovelSpider.Config.Configs.BaseConfig.CmsVersion != "3.4")) ? contents.Replace("{$articlelink}", Config.JieqiDefine["url_article"].ToString() + Config.JieqiArticleConfigs["htmlname_toplistname"].ToString().Replace("{$from}", novelInfo.PutID.ToString()).Replace("{$subarticletype}/", "/" + Convert.ToString(novelInfo.PutID / 1000))) : ((Config.JieqiArticleConfigs["htmlname_arcdir"].ToString() != "") ? contents.Replace("{$articlelink}", Config.JieqiDefine["url_article"].ToString() + "/" + Config.JieqiArticleConfigs["htmlname_arcdir"].ToString() + "/" + (novelInfo.PutID / 1000).ToString() + "/" + novelInfo.PutID.ToString() + (string)Config.JieqiArticleConfigs["htmlname_indextype"]) : contents.Replace("{$articlelink}", Config.JieqiDefine["url_article"].ToString() + "/book/" + (novelInfo.PutID / 1000).ToString() + "/" + novelInfo.PutID.ToString() + (string)Config.JieqiArticleConfigs["htmlname_indextype"])));
            contents = contents.Replace("{$filename}", WebUtility.HtmlEncode(novelInfo.Name));
            contents = contents.Replace("{$bookname}", WebUtility.HtmlEncode(novelInfo.Name));
            contents = contents.Replace("{$bookname1}", "");
            // With no Keyword, {$tags} falls back to the novel name. The early return only skips
            // the Keyword check below, which could not apply in that case.
            if (string.IsNullOrEmpty(novelInfo.Keyword) && !string.IsNullOrEmpty(novelInfo.Name))
            {
                contents = contents.Replace("{$tags}", WebUtility.HtmlEncode(novelInfo.Name.ToString()));
                return contents;
            }
            // When both Keyword and Name are empty or null, neither branch runs and {$tags} stays
            // in the returned text.
            if (!string.IsNullOrEmpty(novelInfo.Keyword))
            {
                contents = contents.Replace("{$tags}", WebUtility.HtmlEncode(novelInfo.Keyword.ToString()));
            }
            return contents;
        }
    }
}
