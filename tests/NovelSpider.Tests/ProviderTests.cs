using System;
using System.IO;
using NovelSpider.Config;
using NovelSpider.Entity;
using NovelSpider.Local;
using Xunit;

namespace NovelSpider.Tests
{
    [Collection("site")]
    public class ProviderTests
    {
        private const string Book = "insert into s_article (articleid,typeid,articlename,author,intro,lastchapter,crttime,size,words) values (5,2,'斗破','天蚕','简介','第12章 归来【加更】',7,900,300)";

        [Fact]
        public void GetNovelInfo_FindsBookByNameAndAuthorAndById()
        {
            ILocalProvider provider = Site.Fresh();
            Site.Exec(Book);
            NovelInfo byName = provider.GetNovelInfo(new NovelInfo { Name = "斗破", Author = "天蚕" }, true);
            Assert.Equal(5, byName.PutID);
            Assert.Equal("归来", byName.LastChapter.ChapterName);
            Assert.Equal("武侠修真", byName.LagerSort);
            NovelInfo byId = provider.GetNovelInfo(new NovelInfo { PutID = 5 });
            Assert.Equal("斗破", byId.Name);
            Assert.Equal(900, byId.Size);
        }

        [Fact]
        public void GetNovelInfo_UnknownBookIsNew_OtherAuthorToo()
        {
            ILocalProvider provider = Site.Fresh();
            Site.Exec(Book);
            NovelInfo missing = provider.GetNovelInfo(new NovelInfo { Name = "斗破", Author = "别人" }, true);
            Assert.True(missing.IsNew);
            Assert.Equal(0, missing.PutID);
            Assert.False(provider.GetNovelInfo(new NovelInfo { Name = "斗破", Author = "别人" }, false).IsNew);
        }

        [Fact]
        public void CmsVersionBelow18_ReadsJieqiTableAndWordsColumn()
        {
            ILocalProvider provider = Site.Fresh();
            Configs.BaseConfig.CmsVersion = "1.7";
            Site.Exec(Book.Replace("s_article", "jieqi_article_article"));
            NovelInfo novel = provider.GetNovelInfo(new NovelInfo { PutID = 5 });
            Assert.Equal(300, novel.Size);
            NovelInfo[] list = provider.GetNovelList("select * from jieqi_article_article");
            Assert.Equal(300, Assert.Single(list).Size);
        }

        [Fact]
        public void GetNovelList_ReadsRowsInOrderWithSortFallback()
        {
            ILocalProvider provider = Site.Fresh();
            Site.Exec(Book);
            Site.Exec("insert into s_article (articleid,typeid,articlename,author) values (6,99,'凡人','忘语')");
            NovelInfo[] list = provider.GetNovelList("select * from s_article order by articleid");
            Assert.Equal(new[] { "斗破", "凡人" }, Array.ConvertAll(list, n => n.Name));
            Assert.Equal(1, list[1].LagerSortID);
            Assert.False(list[0].IsNew);
        }

        [Fact]
        public void GetNovelInfo_LicenceFlagKeepsPageCleanupClosed()
        {
            ILocalProvider provider = Site.Fresh();
            Site.Exec(Book);
            string page = Path.Combine(Site.BaseDir, "site/html/files/article/html/0/5/500.html");
            Directory.CreateDirectory(Path.GetDirectoryName(page));
            File.WriteAllText(page, "");
            provider.GetNovelInfo(new NovelInfo { PutID = 5 }, true);
            Assert.False(Configs.BaseConfig.LicenseVip);
            Assert.True(File.Exists(page));
        }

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
            Site.Exec("insert into v9_books (bookid,bookname) values (5,'斗破')");
            ChapterInfo first = provider.InsertChapter(Chapter("第一卷", "第1章 开始", "第一段<br>第二段"), new TaskConfigInfo());
            ChapterInfo second = provider.InsertChapter(Chapter("第一卷", "第2章 继续", "正文"), new TaskConfigInfo());
            Assert.Equal(3L, Site.Scalar("select count(*) from v9_books_1 where bookid=5"));
            Assert.Equal(1, Site.Scalar("select chaptertype from v9_books_1 where listorder=1"));
            Assert.Equal("第1章 开始", Site.Scalar("select chaptername from v9_books_1 where chapterid=@p0", first.PutID));
            Assert.Equal(3, Site.Scalar("select listorder from v9_books_1 where chapterid=@p0", second.PutID));
            Assert.Equal("第一段\r\n\u3000\u3000第二段", Site.File("site/txt/0/5/" + first.PutID + ".txt"));
            Assert.Equal("第2章 继续", Site.Scalar("select lastupdate from v9_books where bookid=5"));
            Assert.Equal(3, Site.Scalar("select chapters from v9_books where bookid=5"));
        }

        [Fact]
        public void InsertChapter_ProhibitedVolumeAddsNoVolumeRow()
        {
            ILocalProvider provider = Site.Fresh();
            provider.InsertChapter(Chapter("第一卷", "第1章", "正文"), new TaskConfigInfo { ProhibitionVolume = true });
            provider.InsertChapter(Chapter("", "第2章", "正文"), new TaskConfigInfo());
            Assert.Equal(0L, Site.Scalar("select count(*) from v9_books_1 where chaptertype=1"));
        }

        [Fact]
        public void InsertChapterByOrder_WritesVolumeThenChapterAtNextOrder()
        {
            ILocalProvider provider = Site.Fresh();
            Site.Exec("insert into dc_books (bookid) values (5)");
            ChapterInfo chapter = provider.InsertChapterByOrder(Chapter("第一卷", "第1章 开始", "正文"), new TaskConfigInfo(), 12);
            Assert.Equal("第一卷", Site.Scalar("select dcchaptername from dc_1 where dcordernum=12 and dctype=5"));
            Assert.Equal("第1章 开始", Site.Scalar("select dcchaptername from dc_1 where dcid=@p0", chapter.PutID));
            Assert.Equal(13, Site.Scalar("select dcordernum from dc_1 where dcid=@p0", chapter.PutID));
            Assert.Equal("正文", Site.File("site/txt/0/5/" + chapter.PutID + ".txt"));
            Assert.Equal(chapter.PutID, Site.Scalar("select dccontentid from dc_books where bookid=5"));
            Assert.Equal("第一卷", Site.Scalar("select dcvolume from dc_books where bookid=5"));
        }
    }
}
