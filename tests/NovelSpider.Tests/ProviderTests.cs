using NovelSpider.Entity;
using NovelSpider.Local;
using Xunit;

namespace NovelSpider.Tests
{
    [Collection("site")]
    public class ProviderTests
    {
        [Fact]
        public void GetNovelInfo_FindsBookByNameAndAuthorAndById()
        {
            ILocalProvider provider = Site.Fresh();
            Site.Exec("insert into s_article (articleid,typeid,articlename,author,intro,lastchapter,crttime,size) values (5,2,'斗破','天蚕','简介','第12章 归来【加更】',7,900)");
            NovelInfo byName = provider.GetNovelInfo(new NovelInfo { Name = "斗破", Author = "天蚕" }, true);
            Assert.Equal(5, byName.PutID);
            Assert.Equal("归来", byName.LastChapter.ChapterName);
            Assert.Equal("武侠修真", byName.LagerSort);
            NovelInfo byId = provider.GetNovelInfo(new NovelInfo { PutID = 5 });
            Assert.Equal("斗破", byId.Name);
            Assert.Equal(900, byId.Size);
        }
    }
}
