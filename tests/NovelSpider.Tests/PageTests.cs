/*
 * Exercises the local provider's page builders against the sample database and templates, reading
 * the written files back from the site folder. Book resets the site, keeps the provider it gets
 * from Site.Fresh, and puts chapters 1 to 3 of book 5 into each chapter table a builder or CMS
 * version reads, so every test calls it first. Pages are checked through Page, which requires a
 * whole document, and Clean, which drops leftover placeholders; Log captures what a build appends
 * to the exception log. Several tests change Configs.BaseConfig or the template in place before
 * building.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;
using NovelSpider.Common;
using NovelSpider.Config;
using NovelSpider.Entity;
using NovelSpider.Local;
using NovelSpider.Local.Torrivel;
using Xunit;

namespace NovelSpider.Tests
{
    /// <summary>
    /// The page builders on the sample settings and templates. The sample chapter template holds the
    /// placeholders of every builder; each page keeps those of the others, which Clean takes out.
    /// </summary>
    [Collection("site")]
    public class PageTests
    {
        /// <summary>
        /// Set by Book; null until a test calls it.
        /// </summary>
        private ILocalProvider provider;

        /// <summary>
        /// Book 5 with chapters 1 to 3 in the chapter table each builder reads, and their text files.
        /// </summary>
        private NovelInfo Book()
        {
            provider = Site.Fresh();
            // Book 5 of sort 2, whose last chapter is chapter 3, with the three times the chapter
            // page's info line prints.
            Site.Exec("insert into s_article (articleid,typeid,articlename,author,intro,lastchapter,crttime,postdate,lastupdate) values (5,2,'斗破','天蚕','简介','第3章 归来',3,1577880000,1717243200)");
            // WriteChapter finds a chapter and its neighbours by chapterorder, the chapter's id; the rows' own ids differ.
            Site.Exec("insert into jieqi_article_chapter (id,articleid,chapterorder,title,chaptersize) values (11,5,1,'第1章 开始',600),(12,5,2,'第2章 继续',800),(13,5,3,'第3章 归来',1000)");
            // The same three chapters in the other chapter tables; the chapter table keeps the
            // size in its content column.
            Site.Exec("insert into ay_1_content (id,articleid,num,chaptername,chapterorder) values (1,5,1,'第1章 开始',1),(2,5,2,'第2章 继续',2),(3,5,3,'第3章 归来',3)");
            Site.Exec("insert into chapter_1 (chapterId,novelId,chapterName,chapterOrder) values (1,5,'第1章 开始',1),(2,5,'第2章 继续',2),(3,5,'第3章 归来',3)");
            Site.Exec("insert into chapter (id,articleid,volumeNum,chaptername,content) values (1,5,1,'第1章 开始','600'),(2,5,1,'第2章 继续','800'),(3,5,1,'第3章 归来','1000')");
            Directory.CreateDirectory(Path.Combine(Site.BaseDir, "site/txt/0/5"));
            for (int i = 1; i <= 3; i++)
            {
                // Two lines each, so builders that turn line breaks into markup can be checked.
                File.WriteAllText(Path.Combine(Site.BaseDir, "site/txt/0/5/" + i + ".txt"), "第" + i + "章的正文\r\n第二段");
            }
            // The sample's mobile folder is relative to the current folder: made absolute there, as Mono maps
            // the backslashes of absolute paths only.
            Configs.BaseConfig.StrWapHtmlDir = Path.Combine(Site.BaseDir, Configs.BaseConfig.StrWapHtmlDir);
            // Loads the stored row, so the book's name, author and sort come from the database.
            return provider.GetNovelInfo(new NovelInfo { PutID = 5 });
        }

        private static ChapterInfo Chapter(int id, string name = null)
        {
            // Only the id and volume are set; given no name, the builders take it from their
            // tables, as CreateChapter(Chapter(2)) titling the page 第2章 继续 shows.
            return new ChapterInfo { PutID = id, ChapterName = name, VolumeName = "第一卷" };
        }

        /// <summary>
        /// The written file, with the numeric character references that Mono's HtmlEncode writes
        /// for Chinese read back as text.
        /// </summary>
        private static string Text(string relative)
        {
            string text = Site.File("site/" + relative);
            Assert.True(text != null, relative + " is not written");
            // Each decimal reference &#N; becomes the character with code N; the cast covers
            // single UTF-16 units only.
            return Regex.Replace(text, "&#([0-9]+);", m => ((char)int.Parse(m.Groups[1].Value)).ToString());
        }

        /// <summary>
        /// The written page, which must be a whole HTML document.
        /// </summary>
        private static string Page(string relative)
        {
            string page = Text(relative);
            Assert.StartsWith("<!DOCTYPE html>", page);
            Assert.EndsWith("</html>", page.TrimEnd());
            return page;
        }

        /// <summary>
        /// The page without the placeholders left for the other builders.
        /// </summary>
        private static string Clean(string page)
        {
            // Removes brace tokens with no brace or whitespace inside, such as {#PICCONTENTS} or
            // {$neareast}; text with spaces inside braces stays.
            return Regex.Replace(page, @"\{[^{}\s]+\}", "");
        }

        private static void AssertPager(string page, string prev, string next)
        {
            page = Clean(page);
            // prev and next carry the href and the link text: 1.html">第1章 开始 is matched as <a
            // href="1.html">第1章 开始</a>.
            Assert.Contains("<a href=\"" + prev + "</a>", page);
            Assert.Contains("<a href=\"index.html\">目录</a>", page);
            Assert.Contains("<a href=\"" + next + "</a>", page);
        }

        /// <summary>
        /// Chapter 2's page: its title and text, between chapters 1 and 3.
        /// </summary>
        private static string AssertSecondChapter(string relative)
        {
            string page = Page(relative);
            Assert.Contains("<title>斗破 - 第2章 继续</title>", page);
            Assert.Contains("第2章的正文", page);
            AssertPager(page, "1.html\">第1章 开始", "3.html\">第3章 归来");
            return page;
        }

        /// <summary>
        /// The sort navigation with the second sort marked active, as a chapter page of book 5
        /// shows it.
        /// </summary>
        private const string Nav = "<ul class=\"nav\"><li><a href=\"/xuanhuan/\">玄幻</a></li><li><a href=\"/wuxia/\" class=\"active\">武侠</a></li>";

        private static string Log(Action action)
        {
            // Only what the action adds is returned, since the earlier text is cut off by its
            // length. The file must exist once the action returns, or ReadAllText throws.
            string before = File.Exists(SpiderException.LogFile) ? File.ReadAllText(SpiderException.LogFile) : "";
            action();
            return File.ReadAllText(SpiderException.LogFile).Substring(before.Length);
        }

        [Fact]
        public void CreateChapter_WritesThePageAndRewritesItsNeighbours()
        {
            NovelInfo novel = Book();
            // Adds a {$siteurl} placeholder to the chapter template, to check that it is filled
            // with the site address.
            NovelSpider.Local.Torrivel.Config.TempletsContent = NovelSpider.Local.Torrivel.Config.TempletsContent.Replace("</body>", "<p class=\"site\">{$siteurl}</p>\r\n</body>");
            string log = Log(() => provider.CreateChapter(novel, Chapter(2)));
            string page = AssertSecondChapter("html/0/5/2.html");
            Assert.Contains("<p class=\"volume\">第一卷</p>", page);
            Assert.Contains("<div id=\"content\">第2章的正文", page);
            // Placeholders meant for the other builders stay in the page as written.
            Assert.Contains("第二段{#PICCONTENTS}", page);
            Assert.Contains("<p class=\"info\">武侠修真 2020-01-01 2024-06-01 2024-06-01</p>", page);
            Assert.Contains("<ul class=\"links\">{#Template_Link}{$neareast}</ul>", page);
            // The neighbours are rewritten too: chapter 1 has no previous chapter and chapter 3 no
            // next, so those links go to index.html with a notice.
            AssertPager(Page("html/0/5/1.html"), "index.html\">已更新到第一章节", "2.html\">第2章 继续");
            AssertPager(Page("html/0/5/3.html"), "2.html\">第2章 继续", "index.html\">已更新到最新章节");
            Assert.DoesNotContain("[空章节]", log);
            // With mobile pages off, no wap folder is made.
            Assert.False(Directory.Exists(Path.Combine(Site.BaseDir, "site/wap")));
            Assert.Contains("<p class=\"site\">http://www.site.example</p>", page);
            // A chapter with its text file but no row yet, and a version of three parts.
            File.WriteAllText(Path.Combine(Site.BaseDir, "site/txt/0/5/4.txt"), "第4章的正文");
            provider.CreateChapter(novel, Chapter(4, "第4章 新章"));
            AssertPager(Page("html/0/5/4.html"), "3.html\">第3章 归来", "index.html\">已更新到最新章节");
            // A version string of three parts must be accepted and give the same page.
            Configs.BaseConfig.CmsVersion = "3.4.3";
            provider.CreateChapter(novel, Chapter(2));
            AssertSecondChapter("html/0/5/2.html");
        }

        [Fact]
        public void CreateChapterOfTheBook_WritesItsLastChapter_SingleLeavesTheNeighbours()
        {
            NovelInfo novel = Book();
            // With no chapter given, the book's last chapter, 3, is built and its neighbour 2.html
            // rewritten.
            provider.CreateChapter(novel);
            AssertPager(Page("html/0/5/3.html"), "2.html\">第2章 继续", "index.html\">已更新到最新章节");
            Assert.NotNull(Site.File("site/html/0/5/2.html"));
            novel = Book();
            novel.LastChapter = Chapter(1);
            // Only LastChapter is built; on the book set up again, 2.html must stay absent.
            provider.CreateSingleChapter(novel);
            AssertPager(Page("html/0/5/1.html"), "index.html\">已更新到第一章节", "2.html\">第2章 继续");
            Assert.Null(Site.File("site/html/0/5/2.html"));
        }

        [Fact]
        public void CreateSingleChapter_WritesThePageWithItsNeighbourNames()
        {
            NovelInfo novel = Book();
            // The numbers after the flag are the previous and next ids; the names are left empty,
            // yet the pager shows them.
            provider.CreateSingleChapter(novel, Chapter(2), true, 1, 3, "", "", "第一卷");
            Assert.Contains(Nav, Clean(AssertSecondChapter("html/0/5/2.html")));
            // Previous id 0: the previous link goes to index.html with 没有了.
            provider.CreateSingleChapter(novel, Chapter(1), true, 0, 2, "", "", "第一卷");
            AssertPager(Page("html/0/5/1.html"), "index.html\">没有了", "2.html\">第2章 继续");
        }

        [Fact]
        public void CreateNoWapChapter_WritesThePageWithTheGivenNeighbourTitles()
        {
            NovelInfo novel = Book();
            // The next title comes before the previous one here: 第3章 归来 is the chapter after
            // chapter 2.
            provider.CreateNoWapChapter(novel, Chapter(2), true, 1, 3, "第3章 归来", "第1章 开始", "第一卷");
            Assert.Contains(Nav, Clean(AssertSecondChapter("html/0/5/2.html")));
            // Next id 0 with an empty name gives an index link with no text.
            provider.CreateNoWapChapter(novel, Chapter(3, "第3章 归来"), false, 2, 0, "", "第2章 继续", "第一卷");
            AssertPager(Page("html/0/5/3.html"), "2.html\">第2章 继续", "index.html\">");
            // Without the lookup the chapter may have no name.
            provider.CreateNoWapChapter(novel, Chapter(2), false, 1, 3, "", "第1章 开始", "第一卷");
            Assert.Contains("第2章的正文", Page("html/0/5/2.html"));
        }

        [Fact]
        public void MobilePage_OfCreateWapChapter_AndOfTheOtherBuildersWhenWapGenIsSet()
        {
            NovelInfo novel = Book();
            // With mobile pages on, CreateChapter and CreateSingleChapter write the wap page as
            // well.
            Configs.BaseConfig.IsEnableWapGen = true;
            string path = Path.Combine(Site.BaseDir, "site/wap/0/5/2.html");
            foreach (Action build in new Action[] {
                () => provider.CreateWapChapter(novel, Chapter(2), true, 1, 3, "", "", "第一卷"),
                () => provider.CreateChapter(novel, Chapter(2)),
                () => provider.CreateSingleChapter(novel, Chapter(2), true, 1, 3, "", "", "第一卷") })
            {
                // Deleted before each build so that each one must write it; deleting a missing
                // file does nothing.
                File.Delete(path);
                string log = Log(build);
                string page = Clean(Page("wap/0/5/2.html"));
                Assert.Contains("<title>斗破 - 第2章 继续</title>", page);
                Assert.Contains("第2章的正文", page);
                Assert.Contains("<a href=\"1.html", page);
                Assert.Contains("<a href=\"3.html", page);
                // Mobile pages link to the mobile site address.
                Assert.Contains("<a href=\"http://m.site.example", page);
                Assert.DoesNotContain("[空章节]", log);
            }
        }

        [Fact]
        public void MissingTextFile_EachBuilderWritesItsEmptyChapterTextAndLogsIt()
        {
            NovelInfo novel = Book();
            // Without chapter 2's text, each builder writes its own notice in place of the text
            // and logs the book and chapter with their ids.
            File.Delete(Path.Combine(Site.BaseDir, "site/txt/0/5/2.txt"));
            Action<Action, string, string> check = (build, page, text) =>
            {
                string log = Log(build);
                Assert.Contains(text, Page(page));
                Assert.Contains("[空章节] 斗破(5)\u3000第2章 继续(2)", log);
            };
            check(() => provider.CreateChapter(novel, Chapter(2, "第2章 继续")), "html/0/5/2.html", "<div id=\"content\">本章暂无内容，请稍后再来。");
            check(() => provider.CreateSingleChapter(novel, Chapter(2), true, 1, 3, "", "", ""), "html/0/5/2.html", "该章节为空章，小说目录显示存在章节，但访问时显示该章节不存在！");
            check(() => provider.CreateNoWapChapter(novel, Chapter(2), true, 1, 3, "", "", ""), "html/0/5/2.html", "【章节内容本地文本不存在】");
            check(() => provider.CreateWapChapter(novel, Chapter(2), true, 1, 3, "", "", ""), "wap/0/5/2.html", "本章暂无内容，请稍后再来。");
            // Chapter 4 has neither a text file nor a row, so no page is written.
            provider.CreateChapter(novel, Chapter(4));
            Assert.Null(Site.File("site/html/0/5/4.html"));
        }

        [Fact]
        public void CmsVersionBelow24_ReadsTheOlderColumnsAndTables()
        {
            NovelInfo novel = Book();
            // Versions below 2.4 read other columns and the chapter1 table.
            Configs.BaseConfig.CmsVersion = "2.0";
            // An old-table row under another name shows which table each builder takes the title
            // from.
            Site.Exec("insert into chapter1 (chapterId,novelid,chaptername,chapterorder) values (2,5,'第2章 旧表',2)");
            provider.CreateChapter(novel, Chapter(2));
            // CreateChapter still takes the title from the newer tables.
            Assert.Contains("<title>斗破 - 第2章 继续</title>", Page("html/0/5/2.html"));
            provider.CreateSingleChapter(novel, Chapter(3), true, 2, 0, "", "", "");
            AssertPager(Page("html/0/5/3.html"), "2.html\">第2章 继续", "index.html\">没有了");
            // An older install has no chapter_N tables.
            Site.Exec("drop table chapter_1");
            provider.CreateNoWapChapter(novel, Chapter(2), true, 1, 3, "", "", "");
            // With chapter_1 gone, the title comes from the chapter1 row added above.
            Assert.Contains("<title>斗破 - 第2章 旧表</title>", Page("html/0/5/2.html"));
        }

        [Fact]
        public void NeighbourListLinksTheBooksOfTheSameSort_LicenceFlagKeepsTheRecommendListClosed()
        {
            NovelInfo novel = Book();
            // Two more books of sort 2, the sort of book 5.
            Site.Exec("insert into bookinfo (putid,bigsortid,writer,book_name,bookintro,hasdel,FWNum,LastPubTimeNum,totaltime) values " +
                "(6,2,'忘语','凡人','简介',0,5,1,'2020-1-1'),(7,2,'辰东','完美','简介',0,3,8,'2016-1-1')");
            // One neighbour book, two recommendations, and internal links on.
            Configs.BaseConfig.ChapterNeighbor = 1;
            Configs.BaseConfig.ChapterTuijian = 2;
            Configs.BaseConfig.InternalLink = true;
            provider.CreateChapter(novel, Chapter(2));
            string page = Page("html/0/5/2.html");
            // The links list is filled from book 6; the recommend list keeps its placeholders
            // while LicenseVip stays false.
            Assert.Contains("<ul class=\"links\"><a href=\"/book/0/6/\">凡人</a>&nbsp;&nbsp;&nbsp;<a href=\"/book/0/6/\">凡人</a>&nbsp;&nbsp;&nbsp;{#Template_Link}", page);
            Assert.Contains("<ul class=\"tuijian\">{#Template_Link_Tuijian}{$randtuijian}</ul>", page);
            // The recommendations are still stored on the book.
            Assert.NotEmpty(novel.novelTj);
            // Each builder formats the neighbour link its own way.
            provider.CreateSingleChapter(novel, Chapter(2, "第2章 继续"), false, 1, 3, "", "", "");
            page = Page("html/0/5/2.html");
            Assert.Contains("<li><a href=\"/book/0/6/\" title=\"{#ARTICLE_NAME} 凡人\">{#ARTICLE_NAME}：凡人</a></li>", page);
            Assert.Contains("<ul class=\"tuijian\">{$viplistlink}{$randtuijian}</ul>", page);
            provider.CreateNoWapChapter(novel, Chapter(2, "第2章 继续"), false, 1, 3, "", "", "");
            page = Page("html/0/5/2.html");
            Assert.Contains("<dt>[<a href='http://www.site.example//book/0/6/'>凡人</a>]</dt>", page);
            Assert.Contains("<ul class=\"tuijian\">{$viplistlink}{#Template_Link_Tuijian}</ul>", page);
        }

        [Fact]
        public void InnerLinkReplace_LinksEachKeywordOnce_LongestFirst()
        {
            NovelInfo novel = Book();
            // Only keywords with dataState 0 and productId 2 are used, so 药老 and 云岚 stay plain.
            Site.Exec("insert into v_innerTag (keyWord,dataState,productId) values ('斗气',0,2),('斗气大陆',0,2),('萧炎',0,2),('药老',10,2),('云岚',0,3),('正文',0,2)");
            Func<string, string> link = word => "<a href=\"/tag/" + LocalProvider.UrlEncode(word) + "\">" + word + "</a>";
            // Longest first: 斗气大陆 is linked and its 斗气 is not linked again; each keyword is linked
            // at its first free place only, so the later 萧炎 and 斗气 stay plain.
            Assert.Equal(link("斗气大陆") + "上，" + link("萧炎") + "修炼" + link("斗气") + "。萧炎、药老、云岚：斗气！",
                provider.InnerLinkReplace("斗气大陆上，萧炎修炼斗气。萧炎、药老、云岚：斗气！"));
            // Lowercase percent-encoding of the UTF-8 bytes, three per character here.
            Assert.Equal("%e6%96%97%e6%b0%94", LocalProvider.UrlEncode("斗气"));
            provider.CreateChapter(novel, Chapter(2));
            // Chapter pages get the same links, as 正文 is a keyword.
            Assert.Contains("第2章的" + link("正文"), Page("html/0/5/2.html"));
        }

        private NovelInfo IndexBook()
        {
            NovelInfo novel = Book();
            // The chapter1 rows the index reads: a volume (status 1), then chapters 2 and 3;
            // chapter 1 has no row, so the index leaves it out.
            Site.Exec("insert into chapter1 (putid,novelid,siteid,chaptername,status) values (1,5,1,'第一卷',1),(2,5,2,'第2章 继续',0),(3,5,3,'第3章 归来',0)");
            return novel;
        }

        [Fact]
        public void CreateIndex_WritesIndexFullPageOpfZipAndText()
        {
            NovelInfo novel = IndexBook();
            // The first eight flags on, the next two off.
            string log = Log(() => provider.CreateIndex(novel, true, true, true, true, true, true, true, true, false, false, 0));
            string index = Page("html/0/5/index.html");
            Assert.Contains("<title>斗破</title>", index);
            Assert.Contains("<p class=\"intro\">简介</p>", index);
            // Chapters are grouped under their volume in row order.
            Assert.Contains("<dt>第一卷</dt>\r\n<dd><a href=\"2.html\">第2章 继续</a></dd>\r\n<dd><a href=\"3.html\">第3章 归来</a></dd>", index);
            string full = Text("html/0/5/full.html");
            // Line breaks within a chapter become <br /> inside one paragraph.
            Assert.Contains("<h2>第3章 归来</h2>\r\n<p>第3章的正文<br />\r\n第二段</p>", full);
            XElement opf = XElement.Load(Path.Combine(Site.BaseDir, "site/html/0/5/index.opf"));
            Assert.Equal("天蚕", (string)opf.Element("metadata").Element("creator"));
            // The manifest lists the chapter pages in index order.
            Assert.Equal(new[] { "2.html", "3.html" }, Array.ConvertAll(opf.Element("manifest").Elements("item").ToArray(), i => (string)i.Attribute("href")));
            using (ZipFile zip = new ZipFile(Path.Combine(Site.BaseDir, "site/zip/0/5.zip")))
            {
                // One text entry per chapter, named by its id.
                Assert.Equal(2L, zip.Count);
                using (StreamReader reader = new StreamReader(zip.GetInputStream(zip.GetEntry("3.txt"))))
                {
                    Assert.Equal("第3章的正文\r\n第二段", reader.ReadToEnd());
                }
            }
            // The book name, then each chapter's name and text, each followed by a blank line.
            Assert.Equal("斗破\r\n\r\n第2章 继续\r\n第2章的正文\r\n第二段\r\n\r\n第3章 归来\r\n第3章的正文\r\n第二段\r\n\r\n", Site.File("site/full/0/5.txt"));
            // E-book formats that are not made get logged.
            Assert.Contains("UMD、JAR、CHM 电子书格式不生成：斗破", log);
        }

        [Fact]
        public void CreateIndex_WritesOnlyWhatItsFlagsAsk()
        {
            NovelInfo novel = IndexBook();
            // Only the second flag, which yields the full page, is on.
            string log = Log(() => provider.CreateIndex(novel, false, true, false, false, false, false, false, false, false, false, 0));
            Assert.NotNull(Site.File("site/html/0/5/full.html"));
            foreach (string file in new[] { "html/0/5/index.html", "html/0/5/index.opf", "zip/0/5.zip", "full/0/5.txt" })
            {
                Assert.False(File.Exists(Path.Combine(Site.BaseDir, "site/" + file)), file);
            }
            // With no other format asked for, nothing about them is logged.
            Assert.DoesNotContain("UMD", log);
        }
    }
}
