/*
 * Drives the data management form end to end: Open seeds two books, four chapter rows of book 1
 * and their text files, then shows the form and pumps messages so its lists are filled. Tests
 * choose items through Select and press buttons through Click, which answers every modal dialog
 * that opens and counts them, so a count of zero means the action ran without any message. Results
 * are checked in the database, in the files under the site folder and in the form's lists.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using NovelAdmin;
using Xunit;

namespace NovelSpider.Tests
{
    /// <summary>
    /// The data management window under Xvfb: the real form on the sample settings, driven through
    /// its own controls; every message box it (or PinyinHua) opens is answered with OK.
    /// </summary>
    [Collection("site")]
    public class AdminFormTests
    {
        /// <summary> Two books in the book table of CmsVersion 2.4; book 1 has a volume and three chapters with text files. </summary>
        private static 数据管理台 Open()
        {
            Site.Fresh();
            // Book 1 carries all the chapters; book 2 has none, which the chapter-list test relies
            // on.
            Site.Exec("insert into s_article (articleid,typeid,articlename,author,intro) values (1,2,'斗破苍穹','天蚕土豆','简介'),(2,1,'凡人修仙传','忘语','简介')");
            // Putid 1 is the volume heading (status 1); putids 2 to 4 are chapters, in siteid
            // order.
            Site.Exec("insert into chapter1 (putid,novelid,siteid,chaptername,status) values (1,1,0,'第一卷',1),(2,1,1,'第一章 陨落',0),(3,1,2,'第二章 斗气',0),(4,1,3,'第三章 归来',0)");
            // Only the chapters, putids 2 to 4, get a chapter row and a text file; the volume gets
            // neither.
            for (int id = 2; id <= 4; id++)
            {
                // The chapter rows that WriteChapter reads for its title, size and neighbours.
                Site.Exec("insert into jieqi_article_chapter (id,articleid,chapterorder,title,chaptersize) select putid,novelid,putid,chaptername,100 from chapter1 where putid=@p0", id);
                // Text files sit at site/txt/0/<book>/<putid>.txt; creating the folder again on
                // later passes does nothing.
                Directory.CreateDirectory(Path.Combine(Site.BaseDir, "site/txt/0/1"));
                // Each text is 正文 plus the putid, so a page can be matched to its file: 3.html
                // must hold 正文3.
                File.WriteAllText(Path.Combine(Site.BaseDir, "site/txt/0/1/" + id + ".txt"), "正文" + id);
            }
            数据管理台 form = new 数据管理台();
            form.Show();
            // Lets the form handle its pending show and load messages, so the book list is filled
            // before a test reads it.
            Application.DoEvents();
            return form;
        }

        private static T Get<T>(Form form, string name) where T : Control
        {
            // Searches nested controls too; a missing name throws at [0], and a control of another
            // type fails the cast.
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary> Clicks the button and answers each dialog it opens with OK; returns how many were answered. </summary>
        private static int Click(Form form, string button)
        {
            int answered = 0;
            // The timer ticks on the UI thread, and the modal loop of a dialog opened inside
            // PerformClick keeps delivering them, so that dialog is closed from here.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form open in Application.OpenForms)
                    {
                        // Each dialog must appear as a modal form in Application.OpenForms;
                        // setting DialogResult closes it, and break answers one dialog per tick.
                        if (open != form && open.Modal)
                        {
                            answered++;
                            open.DialogResult = DialogResult.OK;
                            break;
                        }
                    }
                };
                timer.Start();
                // PerformClick returns only after the handler and its dialogs finish, so answered
                // is final here; the timer is disposed right after.
                Get<Button>(form, button).PerformClick();
            }
            return answered;
        }

        private static void Select(Form form, int novel, int chapter)
        {
            // Book first, because selecting it fills the chapter list the second index points
            // into; -1 selects nothing.
            Get<ListBox>(form, "novelList").SelectedIndex = novel;
            Get<ListBox>(form, "chapterList").SelectedIndex = chapter;
        }

        [Fact]
        public void Opens_ListsTheBooksOfTheDatabase()
        {
            using (数据管理台 form = Open())
            {
                ListBox books = Get<ListBox>(form, "novelList");
                Assert.Equal(2, books.Items.Count);
                Assert.Contains("斗破苍穹", books.Items[0].ToString());
                Assert.Contains("凡人修仙传", books.Items[1].ToString());
            }
        }

        [Fact]
        public void SelectingABook_ListsItsChapters()
        {
            using (数据管理台 form = Open())
            {
                Get<ListBox>(form, "novelList").SelectedIndex = 0;
                ListBox chapters = Get<ListBox>(form, "chapterList");
                Assert.Equal(3, chapters.Items.Count);
                Assert.Contains("第一卷", chapters.Items[0].ToString());
                Assert.Contains("第三章 归来", chapters.Items[2].ToString());
                // Book 2 has no chapter rows, so the list is emptied rather than added to.
                Get<ListBox>(form, "novelList").SelectedIndex = 1;
                Assert.Empty(chapters.Items);
            }
        }

        [Fact]
        public void RebuildChapter_WritesTheChapterPage()
        {
            using (数据管理台 form = Open())
            {
                // Index 1 of the first book is the chapter with putid 3, whose page is 3.html.
                Select(form, 0, 1);
                // Zero: the rebuild opens no message on success.
                Assert.Equal(0, Click(form, "createChapterButton"));
                // HtmlDecode turns the page's character references back into text before matching.
                string page = WebUtility.HtmlDecode(Site.File("site/html/0/1/3.html"));
                Assert.Contains("第二章 斗气", page);
                Assert.Contains("正文3", page);
            }
        }

        [Fact]
        public void DeleteChapter_RemovesRowAndFiles_AndRewritesNeighbours()
        {
            using (数据管理台 form = Open())
            {
                Directory.CreateDirectory(Path.Combine(Site.BaseDir, "site/html/0/1"));
                // A stale page for putid 3, so the delete can be seen removing it.
                File.WriteAllText(Path.Combine(Site.BaseDir, "site/html/0/1/3.html"), "old");
                // A volume heading between chapters 2 and 3 by siteid: the neighbour lookups step over it.
                Site.Exec("update chapter1 set siteid=siteid+1 where putid>2");
                // After the shift the siteid order is putid 1, 2, 5, 3, 4, so once putid 3 goes,
                // chapters 2 and 4 are neighbours across the new volume.
                Site.Exec("insert into chapter1 (putid,novelid,siteid,chaptername,status) values (5,1,2,'第二卷',1)");
                Select(form, 0, 1);
                Assert.Equal(0, Click(form, "deleteChapterButton"));
                Assert.Equal(0L, Convert.ToInt64(Site.Scalar("select count(*) from chapter1 where putid=3")));
                Assert.Null(Site.File("site/txt/0/1/3.txt"));
                Assert.Null(Site.File("site/html/0/1/3.html"));
                // The ?? "" turns a missing page into a failed Contains rather than a null
                // reaching it.
                string previous = WebUtility.HtmlDecode(Site.File("site/html/0/1/2.html") ?? "");
                string next = WebUtility.HtmlDecode(Site.File("site/html/0/1/4.html") ?? "");
                Assert.Contains("第一章 陨落", previous);
                Assert.Contains("第三章 归来", next);
                // Each neighbour now links to the other, past the deleted chapter and the volume
                // heading.
                Assert.Contains("<a href=\"4.html", previous);
                Assert.Contains("<a href=\"2.html", next);
                Assert.Equal(2, Get<ListBox>(form, "chapterList").Items.Count);
            }
        }

        [Fact]
        public void DeleteBook_RemovesRowsAndFolders_AndRefreshesTheList()
        {
            using (数据管理台 form = Open())
            {
                Directory.CreateDirectory(Path.Combine(Site.BaseDir, "site/html/0/1"));
                File.WriteAllText(Path.Combine(Site.BaseDir, "site/html/0/1/2.html"), "page");
                // A novels row for book 1, which the delete must remove as well.
                Site.Exec("insert into novels (putid) values (1)");
                // A book without a chapter is enough for this button.
                Select(form, 0, -1);
                Assert.Equal(0, Click(form, "deleteNovelButton"));
                Assert.Equal(0L, Convert.ToInt64(Site.Scalar("select count(*) from chapter1 where novelid=1")));
                Assert.Equal(0L, Convert.ToInt64(Site.Scalar("select count(*) from novels where putid=1")));
                Assert.False(Directory.Exists(Path.Combine(Site.BaseDir, "site/txt/0/1")));
                Assert.False(Directory.Exists(Path.Combine(Site.BaseDir, "site/html/0/1")));
                ListBox books = Get<ListBox>(form, "novelList");
                // Only book 2 is left, which shows the list was reloaded.
                Assert.Contains("凡人修仙传", Assert.Single(books.Items).ToString());
            }
        }

        [Fact]
        public void Pinyin_TurnsTheKeywordsIntoPinyin()
        {
            using (数据管理台 form = Open())
            {
                Site.Exec("insert into v_innerTag (keyWord,keyWordPY,dataState,productId) values ('斗破','',0,2)");
                // PinyinHua asks whether to go on, then reports it is done.
                Assert.Equal(2, Click(form, "pinyinButton"));
                // The row's empty pinyin column is filled from its keyword.
                Assert.Equal("doupo", Site.Scalar("select keyWordPY from v_innerTag where keyWord='斗破'"));
            }
        }

        [Fact]
        public void MissingSelection_GetsAMessage()
        {
            using (数据管理台 form = Open())
            {
                // With nothing selected, each button shows one message and does nothing else.
                Assert.Equal(1, Click(form, "deleteNovelButton"));
                Assert.Equal(1, Click(form, "deleteChapterButton"));
                Assert.Equal(1, Click(form, "createChapterButton"));
                // With a book but no chapter, the chapter buttons still refuse.
                Select(form, 0, -1);
                Assert.Equal(1, Click(form, "deleteChapterButton"));
                Assert.Equal(1, Click(form, "createChapterButton"));
                // Row counts as seeded and no page written: none of the refused clicks changed
                // data or files.
                Assert.Equal(2L, Convert.ToInt64(Site.Scalar("select count(*) from s_article")));
                Assert.Equal(4L, Convert.ToInt64(Site.Scalar("select count(*) from chapter1")));
                Assert.Null(Site.File("site/html/0/1/3.html"));
            }
        }
    }
}
