/*
 * Runs the SpiderHost program end to end on the sample book. After Site.Fresh and the rows from
 * sample-site.sql, Main must return 0. The test then checks book 1's three chapter rows and two
 * volume rows, its lastupdate, a text file and page for chapters 2, 3 and 5, the index page, the
 * full text, the zip and the dxb_paper intro.
 */
using System.Net;
using Xunit;

namespace NovelSpider.Tests
{
    [Collection("site")]
    public class SpiderHostTests
    {
        [Fact]
        public void SampleBook_ChaptersGetRowsTextFilesAndPages()
        {
            Site.Fresh();
            // 示例书已在站里，另有 CreateChapter 要读的行：见 examples/SpiderHost/sample-site.sql
            Site.Exec(Site.File("sample-site.sql"));

            Assert.Equal(0, SpiderHost.Program.Main(new string[0]));

            Assert.Equal(3L, Site.Scalar("select count(*) from v9_books_1 where bookid=1 and chaptertype=0"));
            Assert.Equal(2L, Site.Scalar("select count(*) from v9_books_1 where bookid=1 and chaptertype=1"));
            Assert.Equal("第3章 天亮以后", Site.Scalar("select lastupdate from v9_books where bookid=1"));
            string[] texts = { "一百零八级台阶", "三声汽笛", "擦过的玻璃" };
            int[] ids = { 2, 3, 5 };
            for (int i = 0; i < ids.Length; i++)
            {
                Assert.Contains(texts[i], Site.File("site/txt/0/1/" + ids[i] + ".txt"));
                Assert.Contains(texts[i], Site.File("site/html/0/1/" + ids[i] + ".html"));
            }
            // Entities are decoded first so the expected markup, with its \r\n between dt and dd,
            // is compared as plain text.
            string index = WebUtility.HtmlDecode(Site.File("site/html/0/1/index.html"));
            Assert.Contains("<dt>第二卷 雾散</dt>\r\n<dd><a href=\"5.html\">第3章 天亮以后</a></dd>", index);
            Assert.Contains("三声汽笛", Site.File("site/full/0/1.txt"));
            Assert.NotNull(Site.File("site/zip/0/1.zip"));
            Assert.StartsWith("海边小镇", (string)Site.Scalar("select sIntro from dxb_paper where id=1"));
        }
    }
}
