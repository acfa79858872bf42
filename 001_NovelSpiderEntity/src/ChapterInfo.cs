using System;

namespace NovelSpider.Entity
{
    /// <summary> 章节信息 </summary>
    public class ChapterInfo
    {
        /// <summary> 章节Id </summary>
        public int PutID { get; set; }

        /// <summary> 章节名 </summary>
        public string ChapterName { get; set; }

        /// <summary> 章节内容 </summary>
        public string ChapterText { get; set; }

        /// <summary> 卷名 </summary>
        public string VolumeName { get; set; }

        /// <summary> 地址 </summary>
        public string Name { get; set; }

        /// <summary> 字数 </summary>
        public int Size { get; set; }

        /// <summary> 序号 </summary>
        public int ItemIndex { get; set; }

        /// <summary> 更新时间 </summary>
        public DateTime LastTime { get; set; }

        /// <summary> 入库时间 </summary>
        public DateTime PostTime { get; set; }
    }
}
