using System.Drawing;

namespace NovelSpider.Entity
{
    /// <summary> 小说信息 </summary>
    public class NovelInfo
    {
        public NovelInfo()
        {
            LastChapter = new ChapterInfo();
        }

        /// <summary> 小说Id </summary>
        public int PutID { get; set; }

        /// <summary> 小说名 </summary>
        public string Name { get; set; }

        /// <summary> 作者 </summary>
        public string Author { get; set; }

        /// <summary> 简介 </summary>
        public string Intro { get; set; }

        /// <summary> 关键词 </summary>
        public string Keyword { get; set; }

        /// <summary> 大类Id </summary>
        public int LagerSortID { get; set; }

        /// <summary> 大类名 </summary>
        public string LagerSort { get; set; }

        /// <summary> 小类Id </summary>
        public int SmallSortID { get; set; }

        /// <summary> 小类名 </summary>
        public string SmallSort { get; set; }

        /// <summary> 拼音 </summary>
        public string PinYin { get; set; }

        /// <summary> 拼音前三位 </summary>
        public string PinYinSan { get; set; }

        /// <summary> 字数 </summary>
        public int Size { get; set; }

        /// <summary> 章节数 </summary>
        public int Chapters { get; set; }

        /// <summary> 状态 </summary>
        public int Degree { get; set; }

        /// <summary> 封面标志 </summary>
        public int ImgFlag { get; set; }

        /// <summary> 封面 </summary>
        public Image Cover { get; set; }

        /// <summary> 规则Id </summary>
        public int RuleID { get; set; }

        /// <summary> 发表时间 </summary>
        public int PostDate { get; set; }

        /// <summary> 最后更新时间 </summary>
        public int LastupDate { get; set; }

        /// <summary> 置顶时间 </summary>
        public int TopDate { get; set; }

        /// <summary> 是否新书 </summary>
        public bool IsNew { get; set; }

        /// <summary> 最新章节 </summary>
        public ChapterInfo LastChapter { get; set; }

        /// <summary> 修正的章节名 </summary>
        public string ReviseChapter { get; set; }

        /// <summary> 修正的章节Id </summary>
        public int ReviseChapterID { get; set; }

        /// <summary> 采集到的简介 </summary>
        public string MIntro { get; set; }

        /// <summary> 采集到的大类Id </summary>
        public int MLagerSortID { get; set; }

        /// <summary> 采集到的大类名 </summary>
        public string MLagerSort { get; set; }

        /// <summary> 采集到的状态 </summary>
        public int MDegree { get; set; }

        /// <summary> 邻居小说 </summary>
        public string[] novelLj { get; set; }

        /// <summary> 推荐小说 </summary>
        public string[] novelTj { get; set; }
    }
}
