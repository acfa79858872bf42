/*
 * Tests LocalProvider's update methods against the dxb_paper and dxb_children_1 tables, and
 * BaiduPush against a local link-submission server. Push seeds book and chapter rows, starts that
 * server once per test process with http_proxy pointed at it, and reads the SQLite log BaiduPush
 * writes beside the program. Push.Fresh must run after Site.Fresh, because Site.Fresh reloads the
 * settings Push.Fresh changes. Push.Fresh also deletes the log, so a missing log means no push
 * happened.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using NovelSpider.Common;
using NovelSpider.Config;
using NovelSpider.Entity;
using NovelSpider.Local.Torrivel;
using Xunit;

namespace NovelSpider.Tests
{
    [Collection("site")]
    public class UpdateTests
    {
        [Fact]
        public void UpdateNovel_UpdatesTheChosenColumnsAndRenamesARevisedChapter()
        {
            LocalProvider provider = Site.Fresh();
            Push.Book(5, "斗破", "天蚕", 0);
            Push.Chapter(12, 2, "第二章");
            NovelInfo novel = new NovelInfo { Name = "斗破", Author = "天蚕", MIntro = "新简介", LagerSort = "武侠修真", MLagerSortID = 2, MDegree = 1, Keyword = "热血", Cover = new Bitmap(4, 4) };
            // PutID is unset, so UpdateNovel finds the book by title and author and fills in 5.
            // The chosen columns then take the author, the intro, MLagerSortID 2, MDegree 1 and
            // the keyword; iPics becomes 1 and the cover is saved as 5.jpg.
            provider.UpdateNovel(novel, true, true, true, true, false, true, true);
            Assert.Equal(5, novel.PutID);
            Assert.Equal("天蚕|新简介|2|1|热血|1", Site.Scalar("SELECT CONCAT_WS('|',xAuthor,sIntro,tLarge,tState,sTags,iPics) FROM dxb_paper WHERE id=5"));
            Assert.True(File.Exists(Path.Combine(Site.BaseDir, "site/image/0/5/5.jpg")));
            // No book of that title and author: nothing is saved or updated.
            provider.UpdateNovel(new NovelInfo { Name = "无此书", Author = "天蚕", Cover = new Bitmap(4, 4) }, false, false, false, false, false, true, false);
            Assert.False(Directory.Exists(Path.Combine(Site.BaseDir, "site/image/0/0")));

            // With PutID given and every flag false, the revised chapter name still replaces
            // sTitle of row 12.
            provider.UpdateNovel(new NovelInfo { PutID = 5, Name = "斗破", ReviseChapter = "第二章 重逢", ReviseChapterID = 12 }, false, false, false, false, false, false, false);
            Assert.Equal("第二章 重逢", Site.Scalar("SELECT sTitle FROM dxb_children_1 WHERE id=12"));
        }

        [Fact]
        public void UpdateNovel_PushesOnlyABookInThePushList()
        {
            LocalProvider provider = Push.Fresh();
            Push.Book(5, "斗破", "天蚕", 0);
            Push.Book(6, "凡人", "忘语", 1);
            // Book 6 has iXieJing 1, and updating it leaves no push log.
            provider.UpdateNovel(new NovelInfo { Name = "凡人", Author = "忘语", PinYin = "fanren" }, false, false, false, false, false, false, false);
            Assert.Null(Push.Log());

            // As GetNovelInfo returns a book when NumOrPinyin is num: an empty pinyin, which the sample push URL does not use.
            provider.UpdateNovel(new NovelInfo { Name = "斗破", Author = "天蚕", PinYin = "", LastChapter = new ChapterInfo { PutID = 12 } }, false, false, false, false, false, false, false);
            // Book 5 has iXieJing 0, so its update pushes once, and the log holds one row with
            // success 1 and not_valid 0.
            Assert.Equal("1,0", Push.Log());
        }

        [Fact]
        public void BaiduPush_LogsTheCountsAndTheDaysSecondPushUpdatesTheRow()
        {
            Push.Fresh();
            // BaiduPush is static and takes its switch, domain and token from Configs.BaseConfig,
            // which Push.Fresh has turned on.
            LocalProvider.BaiduPush("http://www.site.example/book/0/5/12.html");
            Assert.Equal("1,0", Push.Log());

            // A second push, here of a URL without a scheme, still leaves a single log row, which
            // now reads 1,1.
            LocalProvider.BaiduPush("www.site.example/book/0/5/13.html");
            Assert.Equal("1,1", Push.Log());
        }

        [Fact]
        public void BaiduPush_IsSkippedWhenDisabledOrWithoutDomainOrToken()
        {
            // Each change alone, applied after Push.Fresh has turned pushing on and set a token,
            // keeps BaiduPush from writing any log.
            foreach (Action<BaseConfigInfo> change in new Action<BaseConfigInfo>[] { c => c.IsEnableBaiduPush = false, c => c.StrBaiduPushDomain = "", c => c.StrBaiduPushToken = "" })
            {
                Push.Fresh();
                change(Configs.BaseConfig);
                LocalProvider.BaiduPush("http://www.site.example/book/0/5/12.html");
                Assert.Null(Push.Log());
            }
        }

        [Fact]
        public void UpdateChapter_RenamesTheLatestChapterAndRewritesItsText()
        {
            LocalProvider provider = Site.Fresh();
            Push.Chapter(12, 2, "旧名");
            DateTime time = new DateTime(2024, 1, 2, 3, 4, 5);
            NovelInfo novel = new NovelInfo { PutID = 5, LastChapter = new ChapterInfo { PutID = 12, ChapterName = "第二章", ChapterText = "第一段<br>  第二段ˉ完", LastTime = time } };
            // With UpdateChapterName on, row 12's title is replaced, and PostTime is set from
            // LastTime through FormatText.GetTime.
            provider.UpdateChapter(novel, new ReplaceConfigInfo { UpdateChapterName = true });
            Assert.Equal("第二章|" + FormatText.GetTime(time), Site.Scalar("SELECT CONCAT_WS('|',sTitle,PostTime) FROM dxb_children_1 WHERE id=12"));
            // In the text file, <br> plus the spaces after it becomes a line break and two
            // ideographic spaces, and ˉ becomes a full-width comma.
            Assert.Equal("第一段\r\n　　第二段，完", Site.File("site/txt/0/5/12.txt"));
        }

        [Fact]
        public void UpdateChapterOrder_MovesTheChapterAndReturnsTheOneAtTheNewPosition()
        {
            LocalProvider provider = Site.Fresh();
            // Row 10 is another book's chapter at the same order 1. The returned ids 11 and 12
            // show that only book 5's chapters take part in the move.
            Site.Exec("INSERT INTO dxb_children_1 (id,sID,xh,sTitle) VALUES (10,'6',1,'别的书的第一章')");
            Push.Chapter(11, 1, "第一章");
            Push.Chapter(12, 2, "第二章");
            Assert.Equal(new[] { 11, 12 }, provider.UpdateChapterOrder(new NovelInfo { PutID = 5 }, 2, 1));
            Assert.Equal(2, Site.Scalar("SELECT xh FROM dxb_children_1 WHERE id=11"));
        }

        [Fact]
        public void UpdateLastChapter_CopiesTheLastChapterOntoTheBook()
        {
            LocalProvider provider = Site.Fresh();
            Push.Book(5, "斗破", "天蚕", 0);
            Push.Chapter(12, 7, "第七章");
            // The book row takes the name, PostTime, order and id of chapter 12, its only chapter,
            // and TrueTime is set to a nonzero value.
            provider.UpdateLastChapter(new NovelInfo { PutID = 5 });
            Assert.Equal("第七章|1700000000|7|12", Site.Scalar("SELECT CONCAT_WS('|',sEnd_Paper,`datetime`,End_Child,End_Paper) FROM dxb_paper WHERE id=5"));
            Assert.NotEqual(0, Site.Scalar("SELECT TrueTime FROM dxb_paper WHERE id=5"));
        }
    }

    /// <summary>
    /// Rows of the dxb tables, and the link-submission stand-in (stubs/LinkSubmit) with the log BaiduPush keeps.
    /// </summary>
    internal static class Push
    {
        /// <summary>
        /// One server process serves the whole test run; the first Push.Fresh starts it and later
        /// calls reuse it.
        /// </summary>
        private static Process server;

        /// <summary> BaiduPush writes its log beside the program: under Mono that is the test host's folder </summary>
        private static string LogPath
        {
            get { return Path.Combine(Application.StartupPath, "bdpush.sqlite"); }
        }

        /// <summary> A book whose last chapter is 12 </summary>
        public static void Book(int id, string title, string author, int xieJing)
        {
            // @p0 fills both id and sTitle_english. End_Paper 12 is the last chapter id that the
            // push and last-chapter tests rely on.
            Site.Exec("INSERT INTO dxb_paper (id,sTitle_english,bTitle,xAuthor,iXieJing,End_Paper) VALUES (@p0,@p0,@p1,@p2,@p3,12)", id, title, author, xieJing);
        }

        /// <summary> A chapter of book 5 </summary>
        public static void Chapter(int id, int order, string title)
        {
            // sID and PostTime are written as text, and every chapter made here belongs to book 5.
            Site.Exec("INSERT INTO dxb_children_1 (id,sID,xh,sTitle,PostTime) VALUES (@p0,'5',@p1,@p2,'1700000000')", id, order, title);
        }

        /// <summary> Site.Fresh() with the push on, the stand-in running and no log yet </summary>
        public static LocalProvider Fresh()
        {
            LocalProvider provider = Site.Fresh();
            Start();
            // File.Delete raises no error when the log does not exist yet.
            File.Delete(LogPath);
            // These settings are set after Site.Fresh, whose reload would otherwise undo them; the
            // push domain keeps its loaded value.
            Configs.BaseConfig.IsEnableBaiduPush = true;
            Configs.BaseConfig.StrBaiduPushToken = "token";
            return provider;
        }

        /// <summary> "success,not_valid" of each logged row, one a line; null when there is no log </summary>
        public static string Log()
        {
            if (!File.Exists(LogPath))
            {
                return null;
            }
            DataTable table = SQLiteHelper.ExecuteDataset("Data Source=" + LogPath, "SELECT success,not_valid FROM push_success ORDER BY id").Tables[0];
            string[] rows = new string[table.Rows.Count];
            for (int i = 0; i < rows.Length; i++)
            {
                rows[i] = table.Rows[i]["success"] + "," + table.Rows[i]["not_valid"];
            }
            return string.Join("\n", rows);
        }

        /// <summary>
        /// Starts the stand-in once per test process and points http_proxy at it before the first web
        /// request, when Mono reads that setting; the stand-in stops when its standard input closes.
        /// </summary>
        private static void Start()
        {
            if (server != null)
            {
                return;
            }
            string dir = Site.BaseDir;
            // Walks up from the output folder until it reaches the folder holding
            // stubs/LinkSubmit/server.py. TrimEnd drops the trailing separator of BaseDirectory,
            // without which GetDirectoryName would return the same folder.
            while (!File.Exists(Path.Combine(dir, "stubs", "LinkSubmit", "server.py")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            // --port 0 lets the server pick a free port. --stop-on-eof makes it exit once its
            // standard input closes, which is why input is redirected.
            server = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(dir, "stubs", "LinkSubmit", "server.py") + "\" --port 0 --stop-on-eof")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            server.ErrorDataReceived += (sender, e) => { };
            // Standard error is read in the background and discarded, so the server cannot stall
            // on a full pipe.
            server.BeginErrorReadLine();
            // Blocks until the server prints its first line. The port is the text after its last
            // colon, so a line ending in :8123 sets http_proxy to port 8123 on 127.0.0.1.
            string line = server.StandardOutput.ReadLine();
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + line.Substring(line.LastIndexOf(':') + 1));
            // Closing the server's input when the test process exits lets it stop on its own.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => server.StandardInput.Close();
        }
    }
}
