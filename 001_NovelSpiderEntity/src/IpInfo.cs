namespace NovelSpider.Entity
{
    /// <summary> ip信息 </summary>
    public class IpInfo
    {
        /// <summary> 指针 </summary>
        public int index { get; set; }

        /// <summary> 端口 </summary>
        public int prot { get; set; }

        /// <summary> ip </summary>
        public string ip { get; set; }

        /// <summary>
        /// Proxy's city; null until set, and never validated by this class.
        /// </summary>
        public string city { get; set; }
    }
}
