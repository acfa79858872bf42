/*
 * Writes a novel's latest chapter alone by passing its LastChapter, with the flag set to false, to
 * the class's WriteChapter routine.
 */
using NovelSpider.Common;
using NovelSpider.Config;
using NovelSpider.Entity;
using NovelSpider.Local;
using PanGu;
using System.Data.SQLite;
using System.IO.Compression;

namespace NovelSpider.Local.Torrivel
{
    public partial class LocalProvider : ILocalProvider
    {
        public void CreateSingleChapter(NovelInfo novelInfo)
        {
            this.WriteChapter(novelInfo, novelInfo.LastChapter, false);
        }
    }
}
