namespace NovelSpider.Entity
{
    /// <summary> 任务配置 </summary>
    public class TaskConfigInfo
    {
        /// <summary> 禁止分卷 </summary>
        public bool ProhibitionVolume { get; set; }

        /// <summary> 检查分卷 </summary>
        public bool CheckVolume { get; set; }

        /// <summary> 分卷检查正则 </summary>
        public string CheckVolumeRegex { get; set; }

        /// <summary> 分卷排除正则 </summary>
        public string CheckVolumeComparisonRegex { get; set; }

        /// <summary> 隐藏小说 </summary>
        public bool Hidebook { get; set; }
    }
}
