/*
 * Checks the static text helpers of FormatText and PinyinConverter and the loading of Configs from
 * the sample spider.config under Site.BaseDir. Tests that need settings call Configs.LoadConfigs
 * first; the one that edits the file puts it back in finally, as later tests of the collection
 * read that same file.
 */
using System;
using System.IO;
using NovelSpider.Common;
using NovelSpider.Config;
using NovelSpider.Entity;
using Xunit;

namespace NovelSpider.Tests
{
    [Collection("site")]
    public class CommonTests
    {
        [Fact]
        public void Typesetting_OneIndentedParagraphPerLine()
        {
            // Both kinds of space are trimmed; <br />, <p> tags and line breaks all split
            // paragraphs, and empty ones are dropped. Each remaining paragraph gets exactly two
            // full-width spaces, even the third, which already had them.
            Assert.Equal("\u3000\u3000第一段\r\n\u3000\u3000第二段\r\n\u3000\u3000第三段",
                FormatText.Typesetting("  第一段\u3000<br />\r\n\r\n<p>第二段</p>\n \u3000\u3000第三段  "));
            Assert.Equal("", FormatText.Typesetting(null));
        }

        [Fact]
        public void Time_RoundTripsUnixSeconds()
        {
            DateTime time = FormatText.GetTime(1700000000L);
            Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc), time.ToUniversalTime());
            Assert.Equal(1700000000, FormatText.GetTime(time));
            // Both sides are whole seconds taken at nearly the same moment, so they differ by at
            // most one.
            Assert.InRange(FormatText.GetNow() - FormatText.GetTime(DateTime.Now), -1, 1);
        }

        [Fact]
        public void CompareToChapter_EmptyOrKnownName()
        {
            // The first argument lists known names split by full-width spaces; spaces are ignored
            // when comparing, so 第二卷 上 matches 第二卷上.
            Assert.True(FormatText.CompareToChapter("第一卷\u3000第二卷 上\u3000", "第二卷上"));
            // A blank name counts as known.
            Assert.True(FormatText.CompareToChapter("第一卷", " \u3000"));
            Assert.False(FormatText.CompareToChapter("第一卷\u3000第二卷", "第三卷"));
            // Names must match whole: 第一卷 is not found inside an unsplit list.
            Assert.False(FormatText.CompareToChapter("第一卷第二卷", "第一卷"));
        }

        [Fact]
        public void Pinyin_AndInitialsOfMixedText()
        {
            Assert.Equal("doupocangqiong2A!", PinyinConverter.Convert4Hz2Py("斗破苍穹2A!"));
            Assert.Equal("lvse", PinyinConverter.Convert4Hz2Py("绿色"));
            // Only initials are kept for Chinese characters; other characters pass through
            // unchanged.
            Assert.Equal("dpcq2A!", FormatText.ToChineseSpell("斗破苍穹2A!"));
        }

        [Fact]
        public void Badwords_AndTextMark_UseTheSettings()
        {
            Configs.LoadConfigs();
            // Each banned word from the settings becomes **.
            Assert.Equal("有**和**的话", FormatText.Badwords("有坏词和违禁的话"));
            ChapterInfo chapter = FormatText.TextMark(new ChapterInfo { ChapterText = "正文" });
            Assert.Equal("正文\r\n（本章由示例站整理）", chapter.ChapterText);
        }

        [Fact]
        public void LoadConfigs_ReadsSettingsButNeverTheLicenceFlag()
        {
            string file = Path.Combine(Site.BaseDir, "spider.config");
            string original = File.ReadAllText(file);
            try
            {
                // LicenseVip is written into the file, yet it must still read false after loading.
                File.WriteAllText(file, original.Replace("<HaveFunction></HaveFunction>", "<HaveFunction>pinyin</HaveFunction>").Replace("<CmsVersion>2.4</CmsVersion>", "<CmsVersion>1.7</CmsVersion><LicenseVip>true</LicenseVip>"));
                Configs.LoadConfigs();
                Assert.Equal("pinyin", Configs.HaveFunction);
                Assert.Equal("1.7", Configs.BaseConfig.CmsVersion);
                // These two come from the unchanged part of the sample file.
                Assert.Equal(10, Configs.BaseConfig.IntBaiduPushNum);
                Assert.True(Configs.BaseConfig.CreateZIP);
                Assert.False(Configs.BaseConfig.LicenseVip);
            }
            finally
            {
                File.WriteAllText(file, original);
            }
        }
    }
}
