/*
 * Builds a novel's whole-book outputs from its chapter list: the index page, one full-text HTML
 * page, an OPF manifest, a ZIP of the chapter text files and a full TXT file, each chosen by its
 * own flag. Chapters come from GetChapterList in list order. Chapter text comes from txt files
 * under TxtDir, grouped by PutID / 1000. The index page goes through IndexTempletsContent and
 * ReplaceContents, and the paths use Config and Configs.BaseConfig, so both must be loaded first.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;
using NovelSpider.Common;
using NovelSpider.Config;
using NovelSpider.Entity;

namespace NovelSpider.Local.Torrivel
{
    public partial class LocalProvider : ILocalProvider
    {
        /// <summary>
        /// 按章节列表生成目录页、全文页、OPF、ZIP 和全文 TXT
        /// </summary>
        public void CreateIndex(NovelInfo novel, bool indexHtml, bool fullHtml, bool opf, bool zip, bool txt, bool umd, bool jar, bool chm, bool bool_8, bool bool_9, int int_0)
        {
            ChapterInfo[] chapters = GetChapterList(novel.PutID);
            // Puts 1000 novels in each folder. Example: PutID 12345 gives subDir 12, so chapter
            // 678's text is read from TxtDir/12/12345/678.txt.
            string subDir = (novel.PutID / 1000).ToString();
            string suffix = Config.JieqiArticleConfigs["htmlfile"].ToString();
            // NumOrPinyinDir is a pattern. For PutID 12345, "{@nid}/{@noveldetailid}" becomes
            // "12/12345". A null pinyin becomes an empty string rather than failing Replace.
            string htmlPath = Config.HtmlDir + "/" + Configs.BaseConfig.NumOrPinyinDir.Replace("{@nid}", subDir).Replace("{@noveldetailid}", novel.PutID.ToString()).Replace("{$pinyinsan}", novel.PinYinSan ?? "").Replace("{$pinyin}", novel.PinYin ?? "");
            Directory.CreateDirectory(htmlPath);
            string txtPath = Config.TxtDir + "/" + subDir + "/" + novel.PutID + "/";

            if (indexHtml)
            {
                StringBuilder list = new StringBuilder();
                string volume = null;
                foreach (ChapterInfo chapter in chapters)
                {
                    // A dt heading is written each time the volume name differs from the previous
                    // chapter's, so a volume that comes back later gets a second heading. The
                    // first chapter opens a heading unless its VolumeName is null.
                    if (chapter.VolumeName != volume)
                    {
                        volume = chapter.VolumeName;
                        list.Append("<dt>" + WebUtility.HtmlEncode(volume) + "</dt>\r\n");
                    }
                    // Links are relative. Chapter 678 with htmlfile ".html" links to 678.html in
                    // the same folder as the index.
                    list.Append("<dd><a href=\"" + chapter.PutID + suffix + "\">" + WebUtility.HtmlEncode(chapter.ChapterName) + "</a></dd>\r\n");
                }
                // The chapter list is put into {$chapterlist} first. ReplaceContents then fills
                // the other placeholders from the novel and its LastChapter.
                string index = ReplaceContents(Config.IndexTempletsContent.Replace("{$chapterlist}", list.ToString()), novel, novel.LastChapter);
                File.WriteAllText(htmlPath + "/index" + suffix, index, Encoding.Default);
            }

            StringBuilder fullText = new StringBuilder();
            StringBuilder fullPage = new StringBuilder();
            foreach (ChapterInfo chapter in chapters)
            {
                // A missing text file gives an empty body instead of an exception, so the chapter
                // still appears in the full outputs with its name.
                string text = File.Exists(txtPath + chapter.PutID + ".txt") ? File.ReadAllText(txtPath + chapter.PutID + ".txt", Encoding.Default) : "";
                fullText.Append(chapter.ChapterName + "\r\n" + text + "\r\n\r\n");
                // The text is HTML-encoded before CRLFs become br tags, so the tags added here are
                // not escaped.
                fullPage.Append("<h2>" + WebUtility.HtmlEncode(chapter.ChapterName) + "</h2>\r\n<p>" + WebUtility.HtmlEncode(text).Replace("\r\n", "<br />\r\n") + "</p>\r\n");
            }
            if (fullHtml)
            {
                File.WriteAllText(htmlPath + "/full" + suffix, "<html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(novel.Name) + "</title></head><body>\r\n<h1>" + WebUtility.HtmlEncode(novel.Name) + "</h1>\r\n" + fullPage + "</body></html>", Encoding.Default);
            }
            if (opf)
            {
                XElement manifest = new XElement("manifest");
                foreach (ChapterInfo chapter in chapters)
                {
                    manifest.Add(new XElement("item", new XAttribute("id", chapter.PutID), new XAttribute("href", chapter.PutID + suffix), new XAttribute("title", chapter.ChapterName)));
                }
                // A minimal package: title and creator metadata plus one manifest item per
                // chapter, each pointing at the chapter page.
                new XElement("package", new XElement("metadata", new XElement("title", novel.Name), new XElement("creator", novel.Author)), manifest).Save(htmlPath + "/index.opf");
            }
            if (zip)
            {
                Directory.CreateDirectory(Config.ZipDir + "/" + subDir);
                // Entries are named by chapter id, and a missing text file gives an empty entry.
                // Disposing the stream finishes the archive and closes the file.
                using (ZipOutputStream stream = new ZipOutputStream(File.Create(Config.ZipDir + "/" + subDir + "/" + novel.PutID + ".zip")))
                {
                    foreach (ChapterInfo chapter in chapters)
                    {
                        byte[] data = File.Exists(txtPath + chapter.PutID + ".txt") ? File.ReadAllBytes(txtPath + chapter.PutID + ".txt") : new byte[0];
                        stream.PutNextEntry(new ZipEntry(chapter.PutID + ".txt"));
                        stream.Write(data, 0, data.Length);
                    }
                }
            }
            if (txt)
            {
                Directory.CreateDirectory(Config.FullDir + "/" + subDir);
                // The file starts with the book name and a blank line. After that come the chapter
                // name, its text and a blank line for each chapter.
                File.WriteAllText(Config.FullDir + "/" + subDir + "/" + novel.PutID + ".txt", novel.Name + "\r\n\r\n" + fullText, Encoding.Default);
            }
            if (umd || jar || chm)
            {
                SpiderException.Debug("UMD、JAR、CHM 电子书格式不生成：" + novel.Name);
            }
        }
    }
}
