/*
 * Renders one chapter of a novel as a static HTML page by filling placeholder tokens in the loaded
 * template, then saves it under the configured HTML directory. WriteChapterPage fills in novel,
 * chapter and configuration values and can build two blocks of recommendation links from
 * caret-separated records. It then sets previous/next navigation from the chapter's PutID and
 * passes the text to ReplaceContents before writing the file. Token order matters throughout,
 * because several replacements insert tokens that later replacements consume. The helpers in the
 * region strip fixed phrases from text and append a div of randomly chosen image tags after image
 * placeholders.
 */
using NovelSpider.Common;
using System;
using NovelSpider.Config;
using System.IO;
using System.Net;
using System.Text;
using NovelSpider.Entity;
using System.Text.RegularExpressions;
using PanGu;
using System.Windows.Forms;

namespace NovelSpider.Local.Torrivel
{
    public partial class LocalProvider : ILocalProvider
    {
        /// <summary>
        /// Builds and saves the page for one chapter; a chapter with a null name is skipped and
        /// nothing is written.
        /// </summary>
        private void WriteChapterPage(NovelInfo novel, ChapterInfo chapter, bool isFileSystem)
        {
            if (chapter.ChapterName == null)
            {
                return;
            }


            // Neighbour page numbers come from the chapter's PutID: PutID 5 gives previous 4 and
            // next 6, while PutID 1 gives previous 0, which later selects the first-page URL.
            int iPre = chapter.PutID - 1;
            int iNext = chapter.PutID + 1;

            if (isFileSystem)
            {
                // Zeroing next makes the next link use NextEndHtmlUrl instead of a numbered page.
                iNext = 0;
            }

            // Both stay empty in this method, so the two ad placeholders below are filled with
            // Config.JieqiAuthorid.
            string sAdv = "";
            string sUad = "";
            SpiderException.Debug(@"创建html文件...");

            // Each Replace runs on the previous result, so a token inserted by one step, such as
            // {$articleurl} from the first, is consumed by a later step. {$articleid} becomes a
            // slash plus novel PutID / 1000 by integer division: PutID 12345 gives /12.
            string sContent = Config.TempletsContent
                .Replace(@"{$siteurl}", @"{$articleurl}")
                .Replace(@"{$articleurl}", WebUtility.HtmlEncode(novel.Author))
                .Replace(@"{$bookname}", WebUtility.HtmlEncode(novel.Name))
                .Replace(@"{$chaptername}", WebUtility.HtmlEncode(chapter.ChapterName))
                .Replace(@"{$chapterpage}", novel.LagerSort)
                .Replace(@"{$chapterid}", Config.JieqiDefine[@"replaceChapterID"].ToString())
                .Replace(@"{$chapterpath}", Config.JieqiCharset)
                .Replace(@"{$postdate}", Config.JieqiDefine[@"replaceUpdateDate"].ToString())
                .Replace(@"{$updatedate}", Config.JieqiDefine[@"replacePostDate"].ToString())
                .Replace(@"{$author}", Config.JieqiAuthor)
                .Replace(@"{$thisimginfo}", Config.JieqiDefine[@"replaceJQImagesHtml"].ToString())
                .Replace(@"{$chaptercontent}", Config.JieqiDefine[@"JQTuijianImagesHtml"].ToString())
                .Replace(@"{$summary}", WebUtility.HtmlEncode(chapter.VolumeName))
                .Replace(@"{$pinyin}", WebUtility.HtmlEncode(novel.Name))
                .Replace(@"{$pinyinsan}", novel.LagerSort)
                .Replace(@"{$neechaptername}", WebUtility.HtmlEncode(chapter.ChapterName))
                .Replace(@"{$articleid}", "/" + System.Convert.ToString(novel.PutID/1000));

            //生成推荐链接
            if (Configs.BaseConfig.LicenseVip && Configs.BaseConfig.ChapterNeighbor!=0 && Config.TempletsContent.IndexOf(@"{$shuangweilj}")>0)
            {
                #region 相关链接
                // The cached link list is rebuilt when it is missing or its length differs from
                // the configured neighbour count; otherwise later calls with the same NovelInfo
                // reuse it.
                if (novel.novelLj ==null || novel.novelLj.Length != Configs.BaseConfig.ChapterNeighbor)
                {
                    novel.novelLj = GetNovelLj(novel, Configs.BaseConfig.ChapterNeighbor);
                }
                string AllLjBody = "";
                // Default anchor template; a non-blank TuijianTemplates setting replaces it.
                string tmp = "<a href=\"{$tjljurl}\" title=\"{$tjljtitle}\" target=\"_blank\">{$tjligtitle}</a>";
                if (Configs.BaseConfig.TuijianTemplates.Trim() != String.Empty)
                {
                    tmp = Configs.BaseConfig.TuijianTemplates;
                }

                foreach (string Str in novel.novelLj)
                {
                    // Each record splits on '^' into novel id, chapter id and title; fewer than
                    // three parts throws IndexOutOfRangeException, and an njid under three
                    // characters makes Substring throw.
                    string njid = Str.Split('^')[0];
                    string ncid = Str.Split('^')[1];
                    string ntitle = Str.Split('^')[2];

                    string AllBody = AllLjBody;

                    // {$ljarticleid} is the chapter id divided by 1000, so ncid 123456 gives 123;
                    // an ncid that is not an integer throws FormatException.
                    string aljurl = Configs.BaseConfig.InternalLinkUrl.Replace("{$lnljarticleid}", njid.ToString()).Replace("{$lnyhjarticleid}", njid.Substring(0, 3).ToString()).Replace("{$chapterid}", ncid.ToString()).Replace("{$ljarticleid}", Convert.ToInt32(int.Parse(ncid) / 1000).ToString());
                    string aljtitle = WebUtility.HtmlEncode(ntitle.ToString());
                    // This path goes into the anchor text: ncid 123456 gives
                    // /html/123/123456/123456.shtm.
                    string abaseurl = "/html/" + Convert.ToInt32(int.Parse(ncid) / 1000).ToString() +"/"+ ncid.ToString() + "/" + ncid.ToString() + ".shtm";
                    AllLjBody = AllBody + tmp.Replace(@"{$tjljurl}", aljurl).Replace(@"{$tjljtitle}", aljtitle).Replace(@"{$tjligtitle}", abaseurl);
                }
                sContent = sContent.Replace(@"{$shuangweilj}", AllLjBody);
                #endregion
            }
            else
            {
                sContent = sContent.Replace(@"{$shuangweilj}", "");
            }

            //生成推荐图片
            if (Configs.BaseConfig.LicenseVip && Configs.BaseConfig.ChapterTuijian != 0 && Config.TempletsContent.IndexOf(@"{$shuangweitj}") > 0)
            {
                #region 相关推荐图片链接
                // This cache is built only when missing, so a changed ChapterTuijian value does
                // not rebuild it.
                if (novel.novelTj == null )
                {
                    novel.novelTj = GetNovelTj(novel, Configs.BaseConfig.ChapterTuijian);
                }

                string tempLj = "";
                int ctj = Configs.BaseConfig.ChapterTuijian;
                string[] barrPrevFirstHtml = novel.novelTj;
                // ctj caps the picks at the available records: with 8 configured and 5 records, 5
                // are drawn.
                if (novel.novelTj.Length < Configs.BaseConfig.ChapterTuijian) { ctj = novel.novelTj.Length; }

                string tmp = "<a href=\"{$tjljurl}\" title=\"{$tjljtitle}\" target=\"_blank\">{$tjligtitle}</a>";
                if (Configs.BaseConfig.TuijianTemplates.Trim() != String.Empty)
                {
                    tmp = Configs.BaseConfig.TuijianTemplates;
                }

                // Each pass draws a random index into the current local array, then passes that
                // index to DeleteStr and keeps its result for the next draw; novel.novelTj itself
                // is not reassigned.
                Random rd1 = new Random();
                for (int iLoop = 0; iLoop < ctj; iLoop++)
                {
                    int rdIndex = rd1.Next(barrPrevFirstHtml.Length);
                    string Str = barrPrevFirstHtml[rdIndex];

                    string njid = Str.Split('^')[0];
                    string ncid = Str.Split('^')[1];
                    string ntitle = Str.Split('^')[2];

                    string AllBody = tempLj;

                    string aljurl = Configs.BaseConfig.InternalLinkUrl.Replace("{$lnljarticleid}", njid.ToString()).Replace("{$lnyhjarticleid}", njid.Substring(0, 3).ToString()).Replace("{$chapterid}", ncid.ToString()).Replace("{$ljarticleid}", Convert.ToInt32(int.Parse(ncid) / 1000).ToString());
                    string aljtitle = WebUtility.HtmlEncode(ntitle.ToString());
                    string abaseurl = "/html/" + Convert.ToInt32(int.Parse(ncid) / 1000).ToString() + "/" + ncid.ToString() + "/" + ncid.ToString() + ".shtm";
                    tempLj = AllBody + tmp.Replace(@"{$tjljurl}", aljurl).Replace(@"{$tjljtitle}", aljtitle).Replace(@"{$tjligtitle}", abaseurl);
                    barrPrevFirstHtml = DeleteStr(barrPrevFirstHtml, rdIndex);
                }


                sContent = sContent.Replace(@"{$shuangweitj}", tempLj);
                #endregion
            }
            else
            {
                sContent = sContent.Replace(@"{$shuangweitj}", "");
            }

            // Maps these tokens onto {$prevpage}, {$nextpage} and {$canonical}, which the
            // navigation steps below fill.
            sContent = sContent
                .Replace(@"{$prechaptername}", @"{$prevpage}")
                .Replace(@"{$pretitle}", @"{$nextpage}")
                .Replace(@"{$preflag}", @"{$canonical}")
                ;
            sContent = string.IsNullOrEmpty(sAdv) ? sContent.Replace(@"{$ad_advertising_top}", Config.JieqiAuthorid) : sContent.Replace(@"{$ad_advertising_top}", sAdv);
            sContent = string.IsNullOrEmpty(sUad) ? sContent.Replace(@"{$ad_user}", Config.JieqiAuthorid) : sContent.Replace(@"{$ad_user}", sUad);

            //页面上一页链接
            var articleidPrev = novel.PutID / 1000;
            // First-page and end-page links both use the novel's PutID, with {$ljarticleid} as
            // PutID / 1000.
            string sPrev = Configs.BaseConfig.PrevFirstHtmlUrl.Replace("{$chapterid}", novel.PutID.ToString()).Replace("{$ljarticleid}", articleidPrev.ToString());

            var articleidNext = novel.PutID / 1000;
            string sNext = Configs.BaseConfig.NextEndHtmlUrl.Replace("{$chapterid}", novel.PutID.ToString()).Replace("{$ljarticleid}", articleidNext.ToString());

            //替换页面内容
            string strContents = iPre == 0 ? sContent.Replace(@"{$prevpage}", sPrev).Replace(@"第{$chapterpre}页", "").Replace(@"{$chapterpre}", "") : sContent.Replace(@"{$prevpage}", iPre + (Configs.BaseConfig.PrevNextPageSuffix == "/" ? "/" : Config.JieqiArticleConfigs[@"htmlexpagefix"].ToString())).Replace(@"第{$chapterpre}页", iPre.ToString()).Replace(@"{$chapterpre}", iPre + "/");
            // Next-link choice mirrors the previous one; iNext is 0 only in file-system mode or
            // for PutID -1, so other chapters get a numbered next link.
            string strContent = (iNext == 0 ? strContents.Replace(@"{$nextpage}", sNext).Replace(@"第{$chapternext}页", "").Replace(@"{$chapternext}", "") : strContents.Replace(@"{$nextpage}", iNext + (Configs.BaseConfig.PrevNextPageSuffix == "/" ? "/" : Config.JieqiArticleConfigs[@"htmlexpagefix"].ToString())).Replace(@"第{$chapternext}页", iNext.ToString()).Replace(@"{$chapternext}", iNext + "/")).Replace(@"{$ad_dycontents}", Configs.BaseConfig.NextEndHtmlUrl).Replace(@"{$ad_thiscontents}", Configs.BaseConfig.NextEndHtmlUrl).Replace(@"{$canonical}", Configs.BaseConfig.NextEndHtmlUrl).Replace(@"{$pageid}", novel.PutID.ToString()).Replace(@"{$chapterpageid}", chapter.PutID.ToString()).Replace(@"{$tjimginfo}", Config.JieqiDefine[@"JQTuijianImagesHtml"].ToString()).Replace(@"{$tjcimginfo}", Config.JieqiDefine[@"JQTuijianImagesHtml"].ToString() + "_" + @"{$chapterpageid}").Replace(@"{$tjaimginfo}", Config.JieqiDefine[@"JQTuijianImagesHtml"].ToString() + "_" + novel.PutID.ToString());

            // Navigation HTML comes from CreateNav using the novel's LagerSortID.
            strContent = strContent.Replace(@"{$navinfo}", CreateNav(novel.LagerSortID));
            SpiderException.Debug(@"开始替换页面内容...");

            if (Configs.BaseConfig.TextMarkOfHtml)
            {
                // TextMark returns the ChapterInfo used from here on, so its ChapterText is what
                // gets inserted below.
                chapter = FormatText.TextMark(chapter);
            }

            // Chapter text is inserted after every other replacement in this method, so tokens
            // appearing inside it are not expanded by those replacements.
            string sHtml = ReplaceContents(strContent, novel, chapter).Replace(@"{$chaptercontent_text}", chapter.ChapterText);
            SpiderException.Debug(@"替换页面内容完成！");

            //保存网页
            var articleid = novel.PutID / 1000;
            // The directory comes from NumOrPinyinDir tokens: PutID 12345 with a template of
            // {$ljarticleid}/{$chapterid} gives HtmlDir/12/12345.
            string ChapterPath = Config.HtmlDir + "/" + Configs.BaseConfig.NumOrPinyinDir.Replace("{$ljarticleid}", articleid.ToString()).Replace("{$chapterid}", novel.PutID.ToString()).Replace("{$lnyhjarticleid}", novel.PinYinSan.ToString()).Replace("{$lnljarticleid}", novel.PinYin.ToString());
            if (!Directory.Exists(ChapterPath))
            {
                Directory.CreateDirectory(ChapterPath);
            }
            // The file name is the chapter PutID plus the configured extension; append is false,
            // so an existing file is overwritten, using the system default encoding.
            System.IO.StreamWriter olld = new StreamWriter(ChapterPath + "/" + chapter.PutID.ToString() + Config.JieqiArticleConfigs[@"htmlexpagefix"].ToString(), false, System.Text.Encoding.Default);
            olld.Write(sHtml);
            olld.Close();
            return;

        }


        #region 乱七八糟的代码
        /// <summary>
        /// 文字转化
        /// </summary>
        private string CleanHtml(string str)
        {
            // Empty input returns at once; a null string goes on to Regex.Replace, which throws
            // ArgumentNullException.
            if (str == "")
            {
                return "";
            }
            // Removes a bracketed marker holding one or two digits, followed by several fixed
            // phrases.
            str = new Regex(@"〔zw\d{1,2}〕").Replace(str, "");
            str = new Regex(@"（本章未完，请点击下一页继续阅读）").Replace(str, "");
            str = new Regex(@"【爱下电子书 www.aixdzs.com，无弹窗广告，免费全文阅读！】").Replace(str, "");
            str = new Regex(@"\(制作校Dv2p3.4\)").Replace(str, "");
            // Without RegexOptions.Multiline, ^ and $ anchor to the whole string, and . does not
            // cross newlines, so this trims two full-width spaces from both ends only for
            // single-line text that has them on both sides.
            str = new Regex(@"^　　(.*?)　　$").Replace(str, "$1");
            str = new Regex(@"更新最快的.*最新章节！").Replace(str, "");
            return str;


        }

        /// <summary>
        /// 内容处理
        /// </summary>
        private string ReplaceWithRandomText(string str, int s, string v)
        {
            // s selects the image list: 1 uses PickRandomWords' default list, 2 uses v, and any
            // other value returns str unchanged. Each placeholder is kept and followed by one div
            // shared by all its occurrences, and {$tscsimginfo} is rewritten as {$csimginfo}.
            switch (s)
            {
                case 1:
                    str = str.Replace(@"{$csimginfo}", @"{$csimginfo}" + PickRandomWords(""));
                    str = str.Replace(@"{$tscsimginfo}", @"{$csimginfo}" + PickRandomWords(""));
                    str = str.Replace(@"{$shzsimginfo}", @"{$shzsimginfo}" + PickRandomWords(""));
                    return str;
                case 2:
                    str = str.Replace(@"{$csimginfo}", @"{$csimginfo}" + PickRandomWords(v));
                    str = str.Replace(@"{$tscsimginfo}", @"{$csimginfo}" + PickRandomWords(v));
                    str = str.Replace(@"{$shzsimginfo}", @"{$shzsimginfo}" + PickRandomWords(v));
                    return str;
            }
            return str;
        }

        /// <summary>
        /// 随机插图
        /// </summary>
        private string PickRandomWords(string v)
        {
            // v is a comma-separated list of image sources; an empty v falls back to a built-in
            // list of six entries.
            string img = string.Empty;
            if (v.Equals(""))
            {
                v = @"11,12,13,14,15,16";
            }
            Random random = new Random();
            // The loop runs for i from 1 to 5, so the div always holds five img tags, picked with
            // repetition allowed.
            for (int i = 1; i < 6; i++)
            {
                string[] Preview = v.Split(',');
                img = img + @"<img src='" + v.Split(',')[random.Next(Preview.Length)] + @"' />";
            }

            return @"<div id='img'>" + img + @"</div>";
        }
        #endregion
    }
}
