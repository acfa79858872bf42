/*
 * Declares what a spider host calls on a site's provider: looking up, inserting, updating and
 * deleting novels, volumes and chapters, and generating chapter, index and navigation pages.
 * LocalProvider in the Torrivel namespace implements it. The sample host calls GetNovelInfo, then
 * InsertNovel when IsNew is set, then InsertChapter and CreateChapter for each chapter, and
 * finally CreateIndex and UpdateNovel. The admin form uses GetNovelList, GetChapterList,
 * DeteleNovel, DeleteChapter, CreateChapter and PinyinHua.
 */
using NovelSpider.Entity;

namespace NovelSpider.Local
{
    /// <summary>
    /// 站点接口：采集程序通过它调用站点的 LocalProvider
    /// </summary>
    public interface ILocalProvider
    {
        void ClearNovel(NovelInfo info);
        void CreateChapter(NovelInfo novel);
        void CreateChapter(NovelInfo novel, ChapterInfo chapter);
        void CreateSingleChapter(NovelInfo novelInfo);
        void CreateSingleChapter(NovelInfo novelInfo_0, ChapterInfo chapterInfo_0, bool pre_next, int preCID, int nextCID, string strChapterName, string string_1, string strVolumeName);
        void CreateNoWapChapter(NovelInfo novelInfo, ChapterInfo chapterInfo, bool pre_next, int preCID, int nextCID, string strChapterName, string preChapterTitle, string strVolumeName);
        void CreateWapChapter(NovelInfo novelInfo, ChapterInfo chapterInfo, bool pre_next, int preCID, int nextCID, string strChapterName, string strDesc, string strVolumeName);
        /// <summary>
        /// The flags select outputs in this order: index page, full page, OPF, ZIP, TXT, UMD, JAR,
        /// CHM. The Torrivel implementation does not read bool_8, bool_9 or int_0, and for UMD, JAR
        /// and CHM it only writes a log line.
        /// </summary>
        void CreateIndex(NovelInfo novel, bool indexHtml, bool fullHtml, bool opf, bool zip, bool txt, bool umd, bool jar, bool chm, bool bool_8, bool bool_9, int int_0);
        string CreateNav(int novelid);
        /// <summary>
        /// The admin form passes the novel id as cId, the chapter id as sId, deleteFile true and
        /// updatesize false.
        /// </summary>
        void DeleteChapter(NovelInfo novelInfo, int cId, int sId, bool deleteFile, bool updatesize);
        string[] DeleteStr(string[] strArray, int index);
        void DeleteVolume(NovelInfo novelInfo, int id);
        void DeteleNovel(int id);
        NovelInfo GetChapterInfo(NovelInfo novelInfo);
        ChapterInfo GetChapterInfo(int nId, int cId);
        ChapterInfo[] GetChapterList(int nId);
        string GetChapterText(NovelInfo novelInfo, bool on);
        NovelInfo GetNovelInfo(NovelInfo novelInfo);
        NovelInfo GetNovelInfo(NovelInfo novelInfo, bool isAll);
        /// <summary>
        /// Takes a complete SQL statement. The admin form passes a select over the whole novel
        /// table, ordered by articleid.
        /// </summary>
        NovelInfo[] GetNovelList(string sql);
        string[] GetNovelLj(NovelInfo novelInfo, int intLinjuNum);
        string[] GetNovelTj(NovelInfo novelInfo, int intTuijianNum);
        ChapterInfo[] GetVolumeNameList(int int_0);
        string InnerLinkReplace(string chapterContent);
        ChapterInfo InsertChapter(NovelInfo novelInfo, TaskConfigInfo taskConfigInfo);
        ChapterInfo InsertChapterByOrder(NovelInfo novelInfo, TaskConfigInfo taskConfigInfo, int order);
        NovelInfo InsertNovel(NovelInfo novelInfo_0);
        int InsertVolume(NovelInfo novelInfo_0, string string_0);
        void PinyinHua(string sss);
        void Placeholder();
        string ReplaceContents(string contents, NovelInfo novelInfo, ChapterInfo chapterInfo);
        NovelInfo Sort(NovelInfo novelInfo_0);
        void UpdateChapter(NovelInfo novelInfo_0, ReplaceConfigInfo replaceConfigInfo_0);
        int[] UpdateChapterOrder(NovelInfo novelInfo_0, int int_0, int int_1);
        void UpdateLastChapter(NovelInfo novelInfo_0);
        void UpdateLastChapter(NovelInfo novelInfo_0, ChapterInfo chapterInfo_0);
        /// <summary>
        /// The sample host sets only the second flag to true.
        /// </summary>
        void UpdateNovel(NovelInfo novelInfo_0, bool bool_0, bool bool_1, bool bool_2, bool bool_3, bool bool_4, bool bool_5, bool bool_6);
        void UpdateVolume(NovelInfo novelInfo_0, int int_0, string string_0);
    }
}
