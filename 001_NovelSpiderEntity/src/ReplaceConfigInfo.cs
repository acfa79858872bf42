namespace NovelSpider.Entity
{
    /// <summary> 替换配置 </summary>
    public class ReplaceConfigInfo
    {
        /// <summary> 更新章节名 </summary>
        public bool UpdateChapterName { get; set; }
    }
}
