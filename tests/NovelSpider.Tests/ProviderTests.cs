/*
 * Integration tests that drive ILocalProvider against a freshly rebuilt MySQL schema and site
 * folder. Each test calls Site.Fresh, seeds rows with Site.Exec, calls one provider method, and
 * then checks three things: the returned objects, the rows read back with Site.Scalar, and the
 * files under the site folder. Some tests change Configs.BaseConfig (CmsVersion, TuijianType,
 * NumOrPinyin) partway through, so later calls in the same test use other table names or output
 * formats. The next test's Site.Fresh reloads the settings.
 */
using System;
using System.IO;
using NovelSpider.Config;
using NovelSpider.Entity;
using NovelSpider.Local;
using Xunit;

namespace NovelSpider.Tests
{
    /// <summary>
    /// Every class in the "site" collection shares one database, one site folder and the static
    /// Configs, so xUnit runs these tests one after another rather than in parallel.
    /// </summary>
    [Collection("site")]
    public class ProviderTests
    {
        /// <summary>
        /// Book 5 is in sort 2 with size 900 and words 300, so a test can tell which column a CMS
        /// version reads as Size. The last chapter title carries a number prefix and a bracketed
        /// suffix, which GetNovelInfo strips down to 归来.
        /// </summary>
        private const string Book = "insert into s_article (articleid,typeid,articlename,author,intro,lastchapter,crttime,size,words) values (5,2,'斗破','天蚕','简介','第12章 归来【加更】',7,900,300)";

        [Fact]
        public void GetNovelInfo_FindsBookByNameAndAuthorAndById()
        {
            ILocalProvider provider = Site.Fresh();
            Site.Exec(Book);
            // With the second argument true, the book is found by name and author, and PutID,
            // LastChapter and the sort name for typeid 2 are filled in.
            NovelInfo byName = provider.GetNovelInfo(new NovelInfo { Name = "斗破", Author = "天蚕" }, true);
            Assert.Equal(5, byName.PutID);
            Assert.Equal("归来", byName.LastChapter.ChapterName);
            Assert.Equal("武侠修真", byName.LagerSort);
            // PutID alone is enough to find the book. At the default CmsVersion, Size comes from
            // the size column, giving 900.
            NovelInfo byId = provider.GetNovelInfo(new NovelInfo { PutID = 5 });
            Assert.Equal("斗破", byId.Name);
            Assert.Equal(900, byId.Size);
        }

        [Fact]
        public void GetNovelInfo_UnknownBookIsNew_OtherAuthorToo()
        {
            ILocalProvider provider = Site.Fresh();
            Site.Exec(Book);
            // Same title but another author gives no match. With true the result is flagged IsNew
            // and keeps PutID 0; the same miss with false is not flagged IsNew.
            NovelInfo missing = provider.GetNovelInfo(new NovelInfo { Name = "斗破", Author = "别人" }, true);
            Assert.True(missing.IsNew);
            Assert.Equal(0, missing.PutID);
            Assert.False(provider.GetNovelInfo(new NovelInfo { Name = "斗破", Author = "别人" }, false).IsNew);
        }

        [Fact]
        public void CmsVersionBelow18_ReadsJieqiTableAndWordsColumn()
        {
            ILocalProvider provider = Site.Fresh();
            // Below 1.8 the book lives in jieqi_article_article and Size is read from words, so
            // 300 rather than 900 comes back, both here and from GetNovelList.
            Configs.BaseConfig.CmsVersion = "1.7";
            Site.Exec(Book.Replace("s_article", "jieqi_article_article"));
            NovelInfo novel = provider.GetNovelInfo(new NovelInfo { PutID = 5 });
            Assert.Equal(300, novel.Size);
            // GetNovelList takes a whole query, so the caller names the table that suits the
            // version.
            NovelInfo[] list = provider.GetNovelList("select * from jieqi_article_article");
            Assert.Equal(300, Assert.Single(list).Size);
        }

        [Fact]
        public void GetNovelList_ReadsRowsInOrderWithSortFallback()
        {
            ILocalProvider provider = Site.Fresh();
            Site.Exec(Book);
            // typeid 99 is not a known sort, so this row falls back to LagerSortID 1; its other
            // columns are left null.
            Site.Exec("insert into s_article (articleid,typeid,articlename,author) values (6,99,'凡人','忘语')");
            NovelInfo[] list = provider.GetNovelList("select * from s_article order by articleid");
            Assert.Equal(new[] { "斗破", "凡人" }, Array.ConvertAll(list, n => n.Name));
            Assert.Equal(1, list[1].LagerSortID);
            // A row read by GetNovelList is not flagged IsNew.
            Assert.False(list[0].IsNew);
        }

        [Fact]
        public void GetNovelInfo_LicenceFlagKeepsPageCleanupClosed()
        {
            ILocalProvider provider = Site.Fresh();
            Site.Exec(Book);
            // This page under files/article/html for book 5 must be left in place by the lookup
            // with true while LicenseVip is off in the loaded settings.
            string page = Path.Combine(Site.BaseDir, "site/html/files/article/html/0/5/500.html");
            Directory.CreateDirectory(Path.GetDirectoryName(page));
            File.WriteAllText(page, "");
            provider.GetNovelInfo(new NovelInfo { PutID = 5 }, true);
            Assert.False(Configs.BaseConfig.LicenseVip);
            Assert.True(File.Exists(page));
        }

        /// <summary>
        /// Builds book 5 with the chapter to write in LastChapter. InsertChapter and
        /// InsertChapterByOrder take the volume, chapter name and text from there.
        /// </summary>
        private static NovelInfo Chapter(string volume, string name, string text)
        {
            NovelInfo novel = new NovelInfo { PutID = 5, Name = "斗破", Author = "天蚕" };
            novel.LastChapter = new ChapterInfo { VolumeName = volume, ChapterName = name, ChapterText = text };
            return novel;
        }

        [Fact]
        public void InsertChapter_WritesVolumeAndChapterRowsTextFileAndBookRow()
        {
            ILocalProvider provider = Site.Fresh();
            // Each insert updates this v9_books row's lastupdate, chapters and lastchapter
            // columns.
            Site.Exec("insert into v9_books (bookid,bookname) values (5,'斗破')");
            // The first insert finds no volume named 第一卷 yet, so it writes a volume row
            // (chaptertype 1, listorder 1) and then the chapter at listorder 2. The second insert
            // reuses that volume and adds only its chapter, at listorder 3.
            ChapterInfo first = provider.InsertChapter(Chapter("第一卷", "第1章 开始", "第一段<br>第二段"), new TaskConfigInfo());
            ChapterInfo second = provider.InsertChapter(Chapter("第一卷", "第2章 继续", "正文"), new TaskConfigInfo());
            Assert.Equal(3L, Site.Scalar("select count(*) from v9_books_1 where bookid=5"));
            Assert.Equal(1, Site.Scalar("select chaptertype from v9_books_1 where listorder=1"));
            Assert.Equal("第1章 开始", Site.Scalar("select chaptername from v9_books_1 where chapterid=@p0", first.PutID));
            Assert.Equal(3, Site.Scalar("select listorder from v9_books_1 where chapterid=@p0", second.PutID));
            // In the text file each <br> becomes a line break followed by two ideographic spaces,
            // so the second paragraph is indented and the first is not.
            Assert.Equal("第一段\r\n\u3000\u3000第二段", Site.File("site/txt/0/5/" + first.PutID + ".txt"));
            Assert.Equal("第2章 继续", Site.Scalar("select lastupdate from v9_books where bookid=5"));
            // chapters counts the volume row too: two chapters plus one volume give 3.
            Assert.Equal(3, Site.Scalar("select chapters from v9_books where bookid=5"));
            // Without a new volume row, the last row read before the insert (the first chapter) is the book's last chapter.
            Assert.Equal(first.PutID + "|第1章 开始", Site.Scalar("select concat_ws('|',lastchapterid,lastchapter) from v9_books where bookid=5"));
            // A version label that starts with its number takes that number's statements.
            Configs.BaseConfig.CmsVersion = "1.8中文版";
            // A new volume name adds its volume row before the chapter row, taking the count from
            // 3 to 5.
            provider.InsertChapter(Chapter("第二卷", "第3章 再起", "正文"), new TaskConfigInfo());
            Assert.Equal(5L, Site.Scalar("select count(*) from v9_books_1 where bookid=5"));
        }

        [Fact]
        public void InsertChapter_ProhibitedVolumeAddsNoVolumeRow()
        {
            ILocalProvider provider = Site.Fresh();
            // ProhibitionVolume suppresses the volume row even though a volume name is given, and
            // an empty volume name adds none either, so no chaptertype 1 row exists. No v9_books
            // row is seeded in this test.
            provider.InsertChapter(Chapter("第一卷", "第1章", "正文"), new TaskConfigInfo { ProhibitionVolume = true });
            provider.InsertChapter(Chapter("", "第2章", "正文"), new TaskConfigInfo());
            Assert.Equal(0L, Site.Scalar("select count(*) from v9_books_1 where chaptertype=1"));
        }

        [Fact]
        public void InsertChapterByOrder_WritesVolumeThenChapterAtNextOrder()
        {
            ILocalProvider provider = Site.Fresh();
            // InsertChapterByOrder writes to dc_1 with the caller's order number: the volume row
            // takes order 12 with dctype 5, and the chapter takes the next order, 13.
            Site.Exec("insert into dc_books (bookid) values (5)");
            ChapterInfo chapter = provider.InsertChapterByOrder(Chapter("第一卷", "第1章 开始", "正文"), new TaskConfigInfo(), 12);
            Assert.Equal("第一卷", Site.Scalar("select dcchaptername from dc_1 where dcordernum=12 and dctype=5"));
            Assert.Equal("第1章 开始", Site.Scalar("select dcchaptername from dc_1 where dcid=@p0", chapter.PutID));
            Assert.Equal(13, Site.Scalar("select dcordernum from dc_1 where dcid=@p0", chapter.PutID));
            Assert.Equal("正文", Site.File("site/txt/0/5/" + chapter.PutID + ".txt"));
            // The book row's dccontentid points at the new chapter, and dcvolume holds the volume
            // name.
            Assert.Equal(chapter.PutID, Site.Scalar("select dccontentid from dc_books where bookid=5"));
            Assert.Equal("第一卷", Site.Scalar("select dcvolume from dc_books where bookid=5"));
            // The named edition the statements check for among the versions from 1.8 below 2.4.
            Configs.BaseConfig.CmsVersion = "Torrivel52";
            // With that edition selected, the chapter row is written with switchable set to 1.
            chapter = provider.InsertChapterByOrder(Chapter("第一卷", "第2章 继续", "正文"), new TaskConfigInfo(), 13);
            Assert.Equal(1, Site.Scalar("select switchable from dc_1 where dcid=@p0", chapter.PutID));
        }

        /// <summary>
        /// Seeds book 5 in chapter1 as volume 第一卷, chapters 2 and 3, volume 第二卷 and chapter 5, with
        /// status 1 marking the two volume rows. It also adds a novels row and a text file holding
        /// 正文 plus the id for each chapter.
        /// </summary>
        private static ILocalProvider ChapterTable()
        {
            ILocalProvider provider = Site.Fresh();
            Site.Exec("insert into chapter1 (putid,novelid,siteid,chaptername,status,chapterallsize,size,url,postdate,intotime) values " +
                "(1,5,1,'第一卷',1,0,0,'',0,0),(2,5,2,'第1章',0,10,5,'u2',1700000000,1700000100),(3,5,3,'第2章',0,20,6,'u3',1700000000,1700000100),(4,5,4,'第二卷',1,0,0,'',0,0),(5,5,5,'第3章',0,30,7,'u5',1700000000,1700000100)");
            Site.Exec("insert into novels (putid) values (5)");
            foreach (int id in new[] { 2, 3, 5 })
            {
                Directory.CreateDirectory(Path.Combine(Site.BaseDir, "site/txt/0/5"));
                File.WriteAllText(Path.Combine(Site.BaseDir, "site/txt/0/5/" + id + ".txt"), "正文" + id);
            }
            return provider;
        }

        [Fact]
        public void ReadChapters_ListInfoAndText()
        {
            ILocalProvider provider = ChapterTable();
            // Volume rows are left out, and each chapter takes the name of the volume row before
            // it: 2 and 3 fall under 第一卷, and 5 under 第二卷.
            ChapterInfo[] list = provider.GetChapterList(5);
            Assert.Equal(new[] { 2, 3, 5 }, Array.ConvertAll(list, c => c.PutID));
            Assert.Equal(new[] { "第一卷", "第一卷", "第二卷" }, Array.ConvertAll(list, c => c.VolumeName));
            // Size is chapterallsize (20 for chapter 3), not the size column (6).
            Assert.Equal(20, list[1].Size);
            // GetChapterInfo reads the name from the row, the text from txt/0/5/3.txt, and
            // LastTime from postdate through FormatText.GetTime.
            ChapterInfo chapter = provider.GetChapterInfo(5, 3);
            Assert.Equal("第2章", chapter.ChapterName);
            Assert.Equal("正文3", chapter.ChapterText);
            Assert.Equal(FormatTime(1700000000), chapter.LastTime);
            NovelInfo novel = new NovelInfo { PutID = 5 };
            // LastChapter is set on a new NovelInfo without creating it first, so the object
            // starts with one.
            novel.LastChapter.PutID = 5;
            Assert.Equal("正文5", provider.GetChapterInfo(novel).LastChapter.ChapterText);
            // With false the file text comes back unchanged.
            Assert.Equal("正文5", provider.GetChapterText(novel, false));
            novel.LastChapter.ChapterText = "\u3000\u3000第一段\r\n(本章完)第二段";
            // With true the text is formatted for a page: the two ideographic spaces become
            // &nbsp;&nbsp;, and the line break and the (本章完) marker are removed, while the text
            // after the marker stays.
            Assert.Equal("&nbsp;&nbsp;第一段第二段", provider.GetChapterText(novel, true));
            novel.LastChapter.ChapterText = "本人把那本旧账册翻完(本章完)本章未完，请点击下一页继续阅读。";
            // This input has no indent yet still gets &nbsp;&nbsp;. Both the marker and the
            // trailing page-turn notice after it are dropped, leaving only the first sentence.
            Assert.Equal("&nbsp;&nbsp;本人把那本旧账册翻完", provider.GetChapterText(novel, true));
            // A chapter id with no row gives a null or empty ChapterText rather than an exception.
            Assert.Equal("", provider.GetChapterInfo(5, 9).ChapterText ?? "");
        }

        private static DateTime FormatTime(long seconds)
        {
            // Uses the provider's own conversion of postdate, so the expected LastTime matches
            // whatever offset that conversion applies.
            return NovelSpider.Common.FormatText.GetTime(seconds);
        }

        [Fact]
        public void GetVolumeNameList_KeepsOnlyVolumeRows()
        {
            ILocalProvider provider = Site.Fresh();
            // These rows use chapid, chapname and totaltime. Row 7 has a padded name and a nonzero
            // totaltime; row 8 has a zero one.
            Site.Exec("insert into chapter1 (putid,chapid,chapname,totaltime) values (7,1,' 第一卷 ',1700000000),(8,2,'第1章',0)");
            // Row 7 comes back as the one volume with its name trimmed, and row 8 gives an empty
            // list.
            ChapterInfo volume = Assert.Single(provider.GetVolumeNameList(7));
            Assert.Equal("第一卷", volume.ChapterName);
            Assert.Empty(provider.GetVolumeNameList(8));
        }

        [Fact]
        public void DeleteChapter_RemovesRowFilesAndRebuildsLastChapter()
        {
            ILocalProvider provider = ChapterTable();
            // The rows WriteChapter reads when it rewrites the neighbours.
            Site.Exec("insert into jieqi_article_chapter (id,articleid,chapterorder,title,chaptersize) select putid,novelid,putid,chaptername,100 from chapter1 where status=0");
            NovelInfo novel = new NovelInfo { PutID = 5, Name = "斗破", Author = "天蚕", PinYin = "", PinYinSan = "" };
            string page = Path.Combine(Site.BaseDir, "site/html/0/5/5.html");
            Directory.CreateDirectory(Path.GetDirectoryName(page));
            File.WriteAllText(page, "");
            // Deleting chapter 5 with the file flag true removes its row, its page and its text
            // file, then rebuilds the book's last chapter from what remains. Row 4, the volume
            // 第二卷, is now last, and four rows remain, volumes included.
            provider.DeleteChapter(novel, 5, 5, true, false);
            Assert.False(File.Exists(page));
            Assert.Null(Site.File("site/txt/0/5/5.txt"));
            Assert.Equal(0L, Site.Scalar("select count(*) from chapter1 where putid=5"));
            Assert.Equal("第二卷", Site.Scalar("select lastchapter from novels where putid=5"));
            Assert.Equal(4, Site.Scalar("select chapters from novels where putid=5"));
            // With the flag false the row goes but the text file stays.
            provider.DeleteChapter(novel, 5, 3, false, false);
            Assert.Equal(0L, Site.Scalar("select count(*) from chapter1 where putid=3"));
            Assert.NotNull(Site.File("site/txt/0/5/3.txt"));
        }

        [Fact]
        public void DeteleNovel_RemovesRowsAndFolders()
        {
            ILocalProvider provider = ChapterTable();
            Site.Exec("insert into articlerss (articleid) values (5)");
            Site.Exec(Book);
            Directory.CreateDirectory(Path.Combine(Site.BaseDir, "site/html/0/5"));
            Directory.CreateDirectory(Path.Combine(Site.BaseDir, "site/image/0/5"));
            // DeteleNovel clears the book from chapter1, novels, articlerss and s_article, and
            // removes its html, image and txt folders.
            provider.DeteleNovel(5);
            Assert.Equal(0L, Site.Scalar("select count(*) from chapter1 where novelid=5"));
            Assert.Equal(0L, Site.Scalar("select count(*) from novels"));
            Assert.Equal(0L, Site.Scalar("select count(*) from articlerss"));
            Assert.Equal(0L, Site.Scalar("select count(*) from s_article"));
            foreach (string dir in new[] { "html", "image", "txt" })
            {
                Assert.False(Directory.Exists(Path.Combine(Site.BaseDir, "site/" + dir + "/0/5")), dir);
            }
            // Below CmsVersion 1.8 the book is listed in jieqi_article_article.
            Configs.BaseConfig.CmsVersion = "1.7";
            Site.Exec(Book.Replace("s_article", "jieqi_article_article"));
            // The second run finds no chapter rows or folders left and still removes the book row.
            provider.DeteleNovel(5);
            Assert.Equal(0L, Site.Scalar("select count(*) from jieqi_article_article"));
        }

        [Fact]
        public void NeighbourAndRecommendLists()
        {
            ILocalProvider provider = Site.Fresh();
            // Books 6 and 7 share sort 2 with book 5, and book 8 is in sort 3. Book 7 has an empty
            // intro and an older totaltime.
            Site.Exec("insert into bookinfo (putid,bigsortid,writer,book_name,bookintro,hasdel,FWNum,LastPubTimeNum,totaltime,collectnum) values " +
                "(5,2,'天蚕','斗破','简介',0,9,9,'2020-1-1',0),(6,2,'忘语','凡人','简介',0,5,1,'2020-1-1',60),(7,2,'辰东','完美','',0,3,8,'2016-1-1',0),(8,3,'某','别类','简介',0,9,9,'2020-1-1',0)");
            NovelInfo novel = new NovelInfo { PutID = 5, LagerSortID = 2 };
            // Each entry joins sort id, PutID and name with ^. Book 5 itself and the sort-3 book
            // are absent, and an entry may appear more than once.
            Assert.Equal(new[] { "2^6^凡人", "2^7^完美", "2^6^凡人" }, provider.GetNovelLj(novel, 2));
            // Only book 6 comes back, although five are asked for.
            Assert.Equal(new[] { "2^6^凡人" }, provider.GetNovelTj(novel, 5));
            Configs.BaseConfig.TuijianType = "hot";
            Assert.Equal(new[] { "2^6^凡人" }, provider.GetNovelTj(novel, 5));
            Configs.BaseConfig.NumOrPinyin = "pinyin";
            // With NumOrPinyin set to pinyin, the first field is empty instead of holding the sort
            // id.
            Assert.Equal(new[] { "^6^凡人" }, provider.GetNovelTj(novel, 5));
        }
    }
}
