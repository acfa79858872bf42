/*
 * Console host that reads one book from a text file and passes it to LocalProvider through
 * ILocalProvider. It parses the file before loading settings, then looks the novel up and inserts
 * it if the provider marks it new. Next it inserts and renders each chapter in file order, builds
 * the index outputs, and updates the intro. Every provider call goes through Call, which prints
 * the result or the exception and counts failures in a static field. A failed lookup or failed
 * new-book insert ends the run, while a failed chapter insert only skips that chapter's page. The
 * exit code is 0 only if no call failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NovelSpider.Config;
using NovelSpider.Entity;
using NovelSpider.Local;
using NovelSpider.Local.Torrivel;

namespace SpiderHost
{
    /// <summary>
    /// 采集程序（宿主）示例：把文本文件里采集到的一本书交给站点插件入库并生成页面
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Incremented by Call and reset at the start of Main. Its final value decides the exit
        /// code.
        /// </summary>
        private static int failures;

        /// <summary>
        /// 参数：书的文本文件，默认是程序目录下的 sample-book.txt。全部调用成功时返回 0
        /// </summary>
        public static int Main(string[] args)
        {
            failures = 0;
            string path = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-book.txt");
            if (!File.Exists(path))
            {
                Console.WriteLine("找不到书的文件：" + path);
                return 1;
            }
            List<ChapterInfo> chapters;
            // ReadBook runs outside Call, so a non-numeric category line throws here and ends the
            // program before any settings are loaded.
            NovelInfo novel = ReadBook(path, out chapters);
            Console.WriteLine("读入：" + novel.Name + "／" + novel.Author + "，分类 " + novel.MLagerSortID + "，" + chapters.Count + " 章");

            Configs.LoadConfigs();
            ILocalProvider provider = new LocalProvider();

            // The provider's result replaces the parsed novel, so IsNew, PutID and LastChapter
            // from here on come from the provider.
            if (!Call("GetNovelInfo", () => { novel = provider.GetNovelInfo(novel, true); return Describe(novel); }))
            {
                return 1;
            }
            if (novel.IsNew && !Call("InsertNovel", () => { novel = provider.InsertNovel(novel); return Describe(novel); }))
            {
                Console.WriteLine("新书入库失败，这本书到此为止");
                return 1;
            }

            foreach (ChapterInfo item in chapters)
            {
                // 插件把 LastChapter 当作本章：PutID 沿用书的最新章节Id，入库后换成新章节的Id
                novel.LastChapter = new ChapterInfo { PutID = novel.LastChapter.PutID, VolumeName = item.VolumeName, ChapterName = item.ChapterName, ChapterText = item.ChapterText };
                // chapter stays null if InsertChapter throws, which is why CreateChapter runs only
                // after a successful insert.
                ChapterInfo chapter = null;
                if (Call("InsertChapter " + item.ChapterName, () => { chapter = provider.InsertChapter(novel, new TaskConfigInfo()); return "章节Id=" + chapter.PutID + " 卷=" + chapter.VolumeName; }))
                {
                    Call("CreateChapter " + item.ChapterName, () => { provider.CreateChapter(novel, chapter); return "完成"; });
                }
            }

            BaseConfigInfo config = Configs.BaseConfig;
            // The last three arguments are fixed at false, false and 0.
            Call("CreateIndex", () => { provider.CreateIndex(novel, config.IndexHtml, config.FullHtml, config.CreateOPF, config.CreateZIP, config.CreateTXT, config.CreateUMD, config.CreateJAR, config.CreateCHM, false, false, 0); return "完成"; });
            // 只更新采集到的简介（MIntro）
            Call("UpdateNovel", () => { provider.UpdateNovel(novel, false, true, false, false, false, false, false); return "完成，小说Id=" + novel.PutID; });
            Console.WriteLine(failures == 0 ? "全部完成" : failures + " 个调用失败");
            return failures == 0 ? 0 : 1;
        }

        /// <summary>
        /// 调用一次插件，打印返回的结果；失败时打印异常和消息，不吞掉
        /// </summary>
        private static bool Call(string name, Func<string> call)
        {
            try
            {
                // call runs inside the try, so an exception while building the result string also
                // counts as a failure.
                Console.WriteLine(name + " → " + call());
                return true;
            }
            catch (Exception ex)
            {
                failures++;
                Console.WriteLine(name + " 失败：" + ex.GetType().FullName + "：" + ex.Message);
                return false;
            }
        }

        private static string Describe(NovelInfo novel)
        {
            // Reads LastChapter.PutID, so a returned novel with a null LastChapter throws, and
            // Call counts that as a failure.
            return "小说Id=" + novel.PutID + " 新书=" + novel.IsNew + " 分类=" + novel.LagerSort + " 最新章节Id=" + novel.LastChapter.PutID + " 最新章节=" + novel.LastChapter.ChapterName;
        }

        /// <summary>
        /// 读一本书：开头是“书名：”“作者：”“分类：”“简介：”四行，
        /// 之后“卷：卷名”开始一卷，“章：章名”开始一章，其余的行是本章正文
        /// </summary>
        private static NovelInfo ReadBook(string path, out List<ChapterInfo> chapters)
        {
            NovelInfo novel = new NovelInfo();
            chapters = new List<ChapterInfo>();
            string volume = "";
            ChapterInfo chapter = null;
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                // Splits at the first full-width colon. A line with no colon, or one that starts
                // with a colon, falls to default as body text.
                int colon = line.IndexOf('：');
                string value = colon > 0 ? line.Substring(colon + 1).Trim() : "";
                // Keys are recognised anywhere in the file: a 书名 line after the chapters still
                // renames the book, and a body line starting with 卷： changes the volume.
                switch (colon > 0 ? line.Substring(0, colon) : "")
                {
                    case "书名": novel.Name = value; break;
                    case "作者": novel.Author = value; break;
                    case "分类": novel.LagerSortID = novel.MLagerSortID = int.Parse(value); break;
                    case "简介": novel.Intro = novel.MIntro = value; break;
                    case "卷": volume = value; break;
                    case "章":
                        // Each chapter takes the volume set most recently, and chapters before any
                        // volume line get an empty volume name.
                        chapter = new ChapterInfo { VolumeName = volume, ChapterName = value, ChapterText = "" };
                        chapters.Add(chapter);
                        break;
                    default:
                        // Lines before the first chapter that are not keys, blank lines included,
                        // are dropped.
                        if (chapter != null)
                        {
                            // Every body line, blank ones included, gets a CRLF, so the text ends
                            // with one.
                            chapter.ChapterText += line + "\r\n";
                        }
                        break;
                }
            }
            return novel;
        }
    }
}
