/*
 * Reads novel records from the CMS article table over MySQL and maps them onto NovelInfo objects.
 * Both GetNovelInfo overloads build a single SELECT and read its first row back into the same
 * object they were given. The table and column list depend on the pinyin setting and the
 * configured CMS version, and the lookup is by PutID when it is non-zero or by name when it is
 * zero. When no row matches, they mark the object new with PutID 0. The overload with isAll can
 * also require a matching author and, under a VIP license, delete chapter HTML files numbered past
 * the stored last chapter. GetNovelList runs SQL supplied by the caller and maps every row with
 * the same category clamping and chapter-title cleanup.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Data;
using MySql.Data.MySqlClient;
using NovelSpider.Common;
using NovelSpider.Entity;

namespace NovelSpider.Local.Torrivel
{
    public partial class LocalProvider : ILocalProvider
    {

        /// <summary>
        /// Escapes text for use inside the single-quoted literals of the hand-built queries. A null
        /// value stays null. The global:: qualifier makes the call resolve to the MySQL connector's
        /// MySqlHelper.EscapeString.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : global::MySql.Data.MySqlClient.MySqlHelper.EscapeString(value);
        }

        /// <summary>
        /// 获取小说信息
        /// </summary>
        /// <returns></returns>
        public NovelInfo GetNovelInfo(NovelInfo novelInfo)
        {
			// The pinyin fields are cleared first, so they stay empty when pinyin mode is off or
			// no row is found.
			novelInfo.PinYin = "";novelInfo.PinYinSan="";
			// The query is picked from three tests. The first is pinyin mode with the "pinyin"
			// function enabled. The second is the CMS version: 2.4 and above or 1.8 and above read
			// s_article, and older versions read jieqi_article_article. The third is whether PutID
			// is 0 (match on the escaped name) or not (match on articleid). For example, version
			// 2.0 with pinyin off and PutID 0 queries s_article by articlename.
			string sql = NovelSpider.Config.Configs.BaseConfig.NumOrPinyin=="pinyin" && NovelSpider.Config.Configs.HaveFunction.IndexOf("pinyin")>=0 ? (NovelSpider.Config.Configs.BaseConfig.CmsVersionNumber>=1.8 ? (NovelSpider.Config.Configs.BaseConfig.CmsVersionNumber>=2.4 ? (novelInfo.PutID==0 ? "select articleid,typeid,articlename,initial,lastvolume,lastchapter,author,intro,agent,toptime,lastupdate,postdate,typename,salenum,score,crtcontent,crttime,scorenum,resourcefile,flower,pinyin,size,coverpic,smallpic,sign,downpath,display,firstflag,fullflag,checked,imgflag,permission,words from s_article where articlename='" + EscapeSql(novelInfo.Name) + "'" : " select articleid,typeid,articlename,initial,lastvolume,lastchapter,author,intro,agent,toptime,lastupdate,postdate,typename,salenum,score,crtcontent,crttime,scorenum,resourcefile,flower,pinyin,size,url_cover,url_small,url_sign,url_download,display,firstflag,fullflag,checked,imgflag,permission,words from s_article where articleid='" + novelInfo.PutID.ToString() + "'") : (novelInfo.PutID==0 ? "select articleid,typeid,articlename,initial,lastvolume,lastchapter,author,intro,agent,toptime,lastupdate,postdate,typename,salenum,score,crtcontent,crttime,scorenum,resourcefile,flower,pinyin,size,url_cover,url_small,url_sign,url_download,display,firstflag,fullflag,checked,imgflag,permission,words from s_article where articlename='" + EscapeSql(novelInfo.Name) + "'" : " select articleid,typeid,articlename,initial,lastvolume,lastchapter,author,intro,agent,toptime,lastupdate,postdate,typename,salenum,score,crtcontent,crttime,scorenum,resourcefile,flower,pinyin,size,url_cover,url_small,url_sign,url_download,display,firstflag,fullflag,checked,imgflag,permission,words from s_article where articleid='" + novelInfo.PutID.ToString() + "'")) : (novelInfo.PutID==0 ? "select articleid,typeid,articlename,initial,lastvolume,lastchapter,author,intro,agent,toptime,lastupdate,postdate,typename,salenum,score,crtcontent,crttime,scorenum,resourcefile,flower,pinyin,size,url_cover,url_small,url_sign,url_download,display,firstflag,fullflag,checked,imgflag,permission,words from jieqi_article_article where articlename='" + EscapeSql(novelInfo.Name) + "'" : " select articleid,typeid,articlename,initial,lastvolume,lastchapter,author,intro,agent,toptime,lastupdate,postdate,typename,salenum,score,crtcontent,crttime,scorenum,resourcefile,flower,pinyin,size,coverpic,smallpic,sign,downpath,display,firstflag,fullflag,checked,imgflag,permission,words from jieqi_article_article where articleid='" + novelInfo.PutID.ToString() + "'")) : (NovelSpider.Config.Configs.BaseConfig.CmsVersionNumber>=1.8 ? (NovelSpider.Config.Configs.BaseConfig.CmsVersionNumber>=2.4 ? (novelInfo.PutID==0 ? "select articleid,typeid,articlename,initial,lastvolume,lastchapter,author,intro,agent,toptime,lastupdate,postdate,typename,salenum,score,crtcontent,crttime,scorenum,resourcefile,flower,size,coverpic,smallpic,sign,downpath,display,firstflag,fullflag,checked,imgflag,permission,words from s_article where articlename='" + EscapeSql(novelInfo.Name) + "'" : " select articleid,typeid,articlename,initial,lastvolume,lastchapter,author,intro,agent,toptime,lastupdate,postdate,typename,salenum,score,crtcontent,crttime,scorenum,resourcefile,flower,pinyin,size,url_cover,url_small,url_sign,url_download,display,firstflag,fullflag,checked,imgflag,permission,words from s_article where articleid='" + novelInfo.PutID.ToString() + "'") : (novelInfo.PutID==0 ? "select articleid,typeid,articlename,initial,lastvolume,lastchapter,author,intro,agent,toptime,lastupdate,postdate,typename,salenum,score,crtcontent,crttime,scorenum,resourcefile,flower,url_cover,url_small,url_sign,url_download,display,firstflag,fullflag,checked,imgflag,permission,words from s_article where articlename='" + EscapeSql(novelInfo.Name) + "'" : " select articleid,typeid,articlename,initial,lastvolume,lastchapter,author,intro,agent,toptime,lastupdate,postdate,typename,salenum,score,crtcontent,crttime,scorenum,resourcefile,flower,pinyin,size,url_cover,url_small,url_sign,url_download,display,firstflag,fullflag,checked,imgflag,permission,words from s_article where articleid='" + novelInfo.PutID.ToString() + "'")) : (novelInfo.PutID==0 ? "select articleid,typeid,articlename,initial,lastvolume,lastchapter,author,intro,agent,toptime,lastupdate,postdate,typename,salenum,score,crtcontent,crttime,scorenum,resourcefile,flower,url_cover,url_small,url_sign,url_download,display,firstflag,fullflag,checked,imgflag,permission,words from jieqi_article_article where articlename='" + EscapeSql(novelInfo.Name) + "'" : " select articleid,typeid,articlename,initial,lastvolume,lastchapter,author,intro,agent,toptime,lastupdate,postdate,typename,salenum,score,crtcontent,crttime,scorenum,resourcefile,flower,coverpic,smallpic,sign,downpath,display,firstflag,fullflag,checked,imgflag,permission,words from jieqi_article_article where articleid='" + novelInfo.PutID.ToString() + "'"));
			// The using block disposes the reader once mapping finishes. Only the first row is
			// read, so if several rows share a name, the first one returned wins.
			using (MySqlDataReader sqlDataReader = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, sql, null))
            {
				if (sqlDataReader.Read())
				{
					// This repeats the same pinyin test that chose the query. PinYinSan takes the
					// first three characters of the pinyin column, so that value must be at least
					// three characters long.
					if (NovelSpider.Config.Configs.BaseConfig.NumOrPinyin=="pinyin" && NovelSpider.Config.Configs.HaveFunction.IndexOf("pinyin")>=0) {
						novelInfo.PinYin = sqlDataReader["pinyin"].ToString();
						novelInfo.PinYinSan = novelInfo.PinYin.ToString().Substring(0,3);
					}
					// The stored articleid overwrites PutID, which fills in the id when the lookup
					// was by name.
					novelInfo.PutID = Convert.ToInt32(sqlDataReader["articleid"]);
					novelInfo.LastChapter.VolumeName = sqlDataReader["lastvolume"].ToString();
					string chapter = sqlDataReader["lastchapter"].ToString();
					novelInfo.Name = sqlDataReader["articlename"].ToString();
					novelInfo.Author = sqlDataReader["author"].ToString();
					novelInfo.Intro = sqlDataReader["intro"].ToString();
					// Column mapping for the next lines: permission goes to Degree, agent to
					// Keyword, and typeid to LagerSortID.
					novelInfo.Degree = Convert.ToInt32(sqlDataReader["permission"]);
					novelInfo.Keyword = sqlDataReader["agent"].ToString();
					novelInfo.Intro = sqlDataReader["intro"].ToString();
					novelInfo.LagerSortID = Convert.ToInt32(sqlDataReader["typeid"]);
					novelInfo.PostDate = Convert.ToInt32(sqlDataReader["postdate"]);
					novelInfo.LastupDate = Convert.ToInt32(sqlDataReader["lastupdate"]);
					// CmsVersion 2.4 and above reports size from the size column, and older
					// versions use words.
					novelInfo.Size = NovelSpider.Config.Configs.BaseConfig.CmsVersionNumber>=2.4 ? Convert.ToInt32(sqlDataReader["size"]) : Convert.ToInt32(sqlDataReader["words"]);
					novelInfo.ImgFlag = Convert.ToInt32(sqlDataReader["imgflag"]);
					novelInfo.Chapters = Convert.ToInt32(sqlDataReader["crtcontent"]);
                    // A category id that cannot index JieqiSort falls back to 1. For example,
                    // typeid 0, a negative id, or an id equal to JieqiSort.Length all become 1, so
                    // JieqiSort needs at least two entries.
                    if (novelInfo.LagerSortID >= Config.JieqiSort.Length||novelInfo.LagerSortID<=0)
                    {
                        novelInfo.LagerSortID = 1;
                    }
					novelInfo.LagerSort = Config.JieqiSort[novelInfo.LagerSortID];
					// The regex strips a leading chapter number and any bracketed asides from the
					// title. For example, "第十二章 风起【求票】" loses "第十二章 " and "【求票】" and trims to
					// "风起".
					novelInfo.LastChapter.ChapterName = Regex.Replace(chapter, @"(第\s*[0123456789一二三四五六七八九十○零百千两]{1,9}\s*[章回卷节折篇幕集]\s*)|([(\︼(﹝\【〖「『].*?[〗\]\】﹞\︼)])", "").Trim();
					// The last chapter's PutID is read from the crttime column.
					novelInfo.LastChapter.PutID = Convert.ToInt32(sqlDataReader["crttime"]);
				}
				else
				{
					// Name and other caller-supplied fields are left untouched. PutID 0 with IsNew
					// true tells the caller the novel is not in the table yet.
					novelInfo.PutID = 0;
					novelInfo.IsNew = true;
				}
			}
            
            return novelInfo;
        }

        /// <summary>
        /// Works like the single-argument overload. When isAll is true and the lookup is by name,
        /// the query also requires a matching escaped author. When LicenseVip is set, it afterwards
        /// removes chapter pages numbered beyond the stored last chapter.
        /// </summary>
        public NovelInfo GetNovelInfo(NovelInfo novelInfo, bool isAll)
        {
			novelInfo.PinYin = "";novelInfo.PinYinSan="";
			// This uses the same selection tree as the other overload, with the author filter
			// appended only to the branches that look up by name.
			string sql = NovelSpider.Config.Configs.BaseConfig.NumOrPinyin=="pinyin" && NovelSpider.Config.Configs.HaveFunction.IndexOf("pinyin")>=0 ? (NovelSpider.Config.Configs.BaseConfig.CmsVersionNumber>=1.8 ? (NovelSpider.Config.Configs.BaseConfig.CmsVersionNumber>=2.4 ? (novelInfo.PutID==0 ? "select articleid,typeid,articlename,initial,lastvolume,lastchapter,author,intro,agent,toptime,lastupdate,postdate,typename,salenum,score,crtcontent,crttime,scorenum,resourcefile,flower,pinyin,size,coverpic,smallpic,sign,downpath,display,firstflag,fullflag,checked,imgflag,permission,words from s_article where articlename='" + EscapeSql(novelInfo.Name) + "'" + (isAll ? " and author='" + EscapeSql(novelInfo.Author) + "'" : "") : " select articleid,typeid,articlename,initial,lastvolume,lastchapter,author,intro,agent,toptime,lastupdate,postdate,typename,salenum,score,crtcontent,crttime,scorenum,resourcefile,flower,pinyin,size,coverpic,smallpic,sign,downpath,display,firstflag,fullflag,checked,imgflag,permission,words from s_article where articleid='" + novelInfo.PutID.ToString() + "'") : (novelInfo.PutID==0 ? "select articleid,typeid,articlename,initial,lastvolume,lastchapter,author,intro,agent,toptime,lastupdate,postdate,typename,salenum,score,crtcontent,crttime,scorenum,resourcefile,flower,pinyin,size,url_cover,url_small,url_sign,url_download,display,firstflag,fullflag,checked,imgflag,permission,words from s_article where articlename='" + EscapeSql(novelInfo.Name) + "'" + (isAll ? " and author='" + EscapeSql(novelInfo.Author) + "'" : "") : " select articleid,typeid,articlename,initial,lastvolume,lastchapter,author,intro,agent,toptime,lastupdate,postdate,typename,salenum,score,crtcontent,crttime,scorenum,resourcefile,flower,pinyin,size,url_cover,url_small,url_sign,url_download,display,firstflag,fullflag,checked,imgflag,permission,words from s_article where articleid='" + novelInfo.PutID.ToString() + "'")) : (novelInfo.PutID==0 ? "select articleid,typeid,articlename,initial,lastvolume,lastchapter,author,intro,agent,toptime,lastupdate,postdate,typename,salenum,score,crtcontent,crttime,scorenum,resourcefile,flower,pinyin,size,url_cover,url_small,url_sign,url_download,display,firstflag,fullflag,checked,imgflag,permission,words from jieqi_article_article where articlename='" + EscapeSql(novelInfo.Name) + "'" + (isAll ? " and author='" + EscapeSql(novelInfo.Author) + "'" : "") : " select articleid,typeid,articlename,initial,lastvolume,lastchapter,author,intro,agent,toptime,lastupdate,postdate,typename,salenum,score,crtcontent,crttime,scorenum,resourcefile,flower,pinyin,size,coverpic,smallpic,sign,downpath,display,firstflag,fullflag,checked,imgflag,permission,words from jieqi_article_article where articleid='" + novelInfo.PutID.ToString() + "'")) : (NovelSpider.Config.Configs.BaseConfig.CmsVersionNumber>=1.8 ? (NovelSpider.Config.Configs.BaseConfig.CmsVersionNumber>=2.4 ? (novelInfo.PutID==0 ? "select articleid,typeid,articlename,initial,lastvolume,lastchapter,author,intro,agent,toptime,lastupdate,postdate,typename,salenum,score,crtcontent,crttime,scorenum,resourcefile,flower,pinyin,size,coverpic,smallpic,sign,downpath,display,firstflag,fullflag,checked,imgflag,permission,words from s_article where articlename='" + EscapeSql(novelInfo.Name) + "'" + (isAll ? " and author='" + EscapeSql(novelInfo.Author) + "'" : "") : " select articleid,typeid,articlename,initial,lastvolume,lastchapter,author,intro,agent,toptime,lastupdate,postdate,typename,salenum,score,crtcontent,crttime,scorenum,resourcefile,flower,size,coverpic,smallpic,sign,downpath,display,firstflag,fullflag,checked,imgflag,permission,words from s_article where articleid='" + novelInfo.PutID.ToString() + "'") : (novelInfo.PutID==0 ? "select articleid,typeid,articlename,initial,lastvolume,lastchapter,author,intro,agent,toptime,lastupdate,postdate,typename,salenum,score,crtcontent,crttime,scorenum,resourcefile,flower,pinyin,size,url_cover,url_small,url_sign,url_download,display,firstflag,fullflag,checked,imgflag,permission,words from s_article where articlename='" + EscapeSql(novelInfo.Name) + "'" + (isAll ? " and author='" + EscapeSql(novelInfo.Author) + "'" : "") : " select articleid,typeid,articlename,initial,lastvolume,lastchapter,author,intro,agent,toptime,lastupdate,postdate,typename,salenum,score,crtcontent,crttime,scorenum,resourcefile,flower,url_cover,url_small,url_sign,url_download,display,firstflag,fullflag,checked,imgflag,permission,words from s_article where articleid='" + novelInfo.PutID.ToString() + "'")) : (novelInfo.PutID==0 ? "select articleid,typeid,articlename,initial,lastvolume,lastchapter,author,intro,agent,toptime,lastupdate,postdate,typename,salenum,score,crtcontent,crttime,scorenum,resourcefile,flower,url_cover,url_small,url_sign,url_download,display,firstflag,fullflag,checked,imgflag,permission,words from jieqi_article_article where articlename='" + EscapeSql(novelInfo.Name) + "'" + (isAll ? " and author='" + EscapeSql(novelInfo.Author) + "'" : "") : " select articleid,typeid,articlename,initial,lastvolume,lastchapter,author,intro,agent,toptime,lastupdate,postdate,typename,salenum,score,crtcontent,crttime,scorenum,resourcefile,flower,coverpic,smallpic,sign,downpath,display,firstflag,fullflag,checked,imgflag,permission,words from jieqi_article_article where articleid='" + novelInfo.PutID.ToString() + "'"));
			using (MySqlDataReader sqlDataReader = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, sql, null))
            {
				if (sqlDataReader.Read())
				{
					if (NovelSpider.Config.Configs.BaseConfig.NumOrPinyin=="pinyin" && NovelSpider.Config.Configs.HaveFunction.IndexOf("pinyin")>=0) {
						novelInfo.PinYin = sqlDataReader["pinyin"].ToString();
						// As above, this requires a pinyin value of at least three characters.
						novelInfo.PinYinSan = novelInfo.PinYin.ToString().Substring(0,3);
					}
					novelInfo.PutID = Convert.ToInt32(sqlDataReader["articleid"]);
					novelInfo.LastChapter.VolumeName = sqlDataReader["lastvolume"].ToString();
					string chapter = sqlDataReader["lastchapter"].ToString();
					novelInfo.Name = sqlDataReader["articlename"].ToString();
					novelInfo.Author = sqlDataReader["author"].ToString();
					novelInfo.Chapters = Convert.ToInt32(sqlDataReader["crtcontent"]);
					novelInfo.Intro = sqlDataReader["intro"].ToString();
					novelInfo.Degree = Convert.ToInt32(sqlDataReader["permission"]);
					novelInfo.Keyword = sqlDataReader["agent"].ToString();
					novelInfo.LagerSortID = Convert.ToInt32(sqlDataReader["typeid"]);
					novelInfo.PostDate = Convert.ToInt32(sqlDataReader["postdate"]);
					novelInfo.LastupDate = Convert.ToInt32(sqlDataReader["lastupdate"]);
					// The Size source depends on the version in the same way as in the
					// single-argument overload.
					novelInfo.Size = NovelSpider.Config.Configs.BaseConfig.CmsVersionNumber>=2.4 ? Convert.ToInt32(sqlDataReader["size"]) : Convert.ToInt32(sqlDataReader["words"]);
					novelInfo.ImgFlag = Convert.ToInt32(sqlDataReader["imgflag"]);
                    // An out-of-range category id is clamped to 1 before JieqiSort is indexed.
                    if (novelInfo.LagerSortID >= Config.JieqiSort.Length||novelInfo.LagerSortID<=0)
                    {
                        novelInfo.LagerSortID = 1;
                    }
					novelInfo.LagerSort = Config.JieqiSort[novelInfo.LagerSortID];
					novelInfo.LastChapter.ChapterName = Regex.Replace(chapter, @"(第\s*[0123456789一二三四五六七八九十○零百千两]{1,9}\s*[章回卷节折篇幕集]\s*)|([(\︼(﹝\【〖「『].*?[〗\]\】﹞\︼)])", "").Trim();
					// This value is the chapter cutoff for the file cleanup that follows.
					novelInfo.LastChapter.PutID = Convert.ToInt32(sqlDataReader["crttime"]);
					//删除多余章节
					if (NovelSpider.Config.Configs.BaseConfig.LicenseVip) {
						SpiderException.Debug("进入清除多章节函数");
						// Chapter directories are grouped per thousand ids. For example, PutID
						// 12345 gives dirNum 12.
						int dirNum = novelInfo.PutID / 1000;
						// The path is built from HtmlDir plus the NumOrPinyinDir template, with
						// {put:Num}, {put:ID}, {put:PinYin3} and {put:PinYin} filled in. When
						// pinyin mode is off, the pinyin placeholders become empty strings.
						string novelDir = Config.HtmlDir + @"files\article\html\" + NovelSpider.Config.Configs.BaseConfig.NumOrPinyinDir.Replace("{put:Num}", dirNum.ToString()).Replace("{put:ID}", novelInfo.PutID.ToString()).Replace("{put:PinYin3}", novelInfo.PinYinSan.ToString()).Replace("{put:PinYin}", novelInfo.PinYin.ToString());
						// If no directory exists for this novel, nothing is deleted.
						if(Directory.Exists(novelDir)){
							string[] dirs = Directory.GetFiles(novelDir);
							foreach (string dir in dirs)
							{
								// The file name is taken after the last '/' with ".html" removed.
								// For example, ".../1050.html" gives "1050".
								int plt = dir.LastIndexOf("/");
								string getDir = dir.Substring(plt+1).Replace(".html","");
								// Only numeric names above the cutoff are deleted. With
								// LastChapter.PutID 1049, "1050.html" goes and "1049.html" stays,
								// while non-numeric names such as "index" are always kept.
								if (SecurityUtil.IsNum(getDir)&&int.Parse(getDir)>novelInfo.LastChapter.PutID)
								{
									File.Delete(dir);
								}
							}
						}
					}
				}
				else
				{
					// A miss is reported the same way as in the single-argument overload, and the
					// cleanup does not run.
					novelInfo.PutID = 0;
					novelInfo.IsNew = true;
				}
			}
            
			return novelInfo;
        }

        /// <summary>
        /// 获取小说列表
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <returns></returns>
        public NovelInfo[] GetNovelList(string sql)
        {
            // Rows are gathered in an ArrayList and copied into a typed array at the end. A query
            // with no rows returns an empty array, not null.
            ArrayList al = new ArrayList();
            // The SQL runs exactly as given. It must return every column read below: articleid,
            // typeid, articlename, permission, agent, intro, lastvolume, lastchapter, author,
            // postdate, toptime, lastupdate, size or words, crtcontent, imgflag and crttime. It
            // must also return pinyin when pinyin mode is on.
            using (MySqlDataReader sqlDataReader = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, sql, null))
            {
                while (sqlDataReader.Read())
                {
                    NovelInfo novelInfo = new NovelInfo();
					novelInfo.PinYin = "";novelInfo.PinYinSan="";
					// PinYin was just set to "", so only the NumOrPinyin setting decides this
					// branch. Unlike GetNovelInfo, the HaveFunction list is not consulted here.
					if (NovelSpider.Config.Configs.BaseConfig.NumOrPinyin=="pinyin" && novelInfo.PinYin=="") {
						novelInfo.PinYin = sqlDataReader["pinyin"].ToString();
						novelInfo.PinYinSan = novelInfo.PinYin.Substring(0,3);
					}
				novelInfo.PutID = Convert.ToInt32(sqlDataReader["articleid"]);
				novelInfo.LagerSortID = Convert.ToInt32(sqlDataReader["typeid"]);
				
					novelInfo.Name = sqlDataReader["articlename"].ToString();
					novelInfo.Degree = Convert.ToInt32(sqlDataReader["permission"]);
					novelInfo.Keyword = sqlDataReader["agent"].ToString();
					novelInfo.Intro = sqlDataReader["intro"].ToString();
					novelInfo.LastChapter.VolumeName = sqlDataReader["lastvolume"].ToString();
					string chapter =  sqlDataReader["lastchapter"].ToString();
					novelInfo.Author = sqlDataReader["author"].ToString();
					novelInfo.PostDate = Convert.ToInt32(sqlDataReader["postdate"]);
					// Only the list mapping fills TopDate, from the toptime column.
					novelInfo.TopDate = Convert.ToInt32(sqlDataReader["toptime"]);
					novelInfo.LastupDate = Convert.ToInt32(sqlDataReader["lastupdate"]);
					novelInfo.Size = NovelSpider.Config.Configs.BaseConfig.CmsVersionNumber>=2.4 ? Convert.ToInt32(sqlDataReader["size"]) : Convert.ToInt32(sqlDataReader["words"]);
					novelInfo.Chapters = Convert.ToInt32(sqlDataReader["crtcontent"]);
					novelInfo.ImgFlag = Convert.ToInt32(sqlDataReader["imgflag"]);
					// Out-of-range category ids fall back to 1, as in GetNovelInfo.
					if (novelInfo.LagerSortID >= Config.JieqiSort.Length||novelInfo.LagerSortID<=0)
                    {
                        novelInfo.LagerSortID = 1;
                    }
					novelInfo.LagerSort = Config.JieqiSort[novelInfo.LagerSortID];
					// This applies the same title cleanup as GetNovelInfo, dropping the chapter
					// number prefix and bracketed text.
					novelInfo.LastChapter.ChapterName = Regex.Replace(chapter, @"(第\s*[0123456789一二三四五六七八九十○零百千两]{1,9}\s*[章回卷节折篇幕集]\s*)|([(\︼(﹝\【〖「『].*?[〗\]\】﹞\︼)])", "").Trim().Trim();
					novelInfo.LastChapter.PutID = Convert.ToInt32(sqlDataReader["crttime"]);
					// Every listed novel came from the table, so none is marked new.
					novelInfo.IsNew = false;
                    al.Add(novelInfo);
                }
            }
            // The ArrayList holds only NovelInfo objects, so each cast succeeds and the array
            // keeps the reader's row order.
            NovelInfo[] novelInfos = new NovelInfo[al.Count];
            for (int i = 0; i < novelInfos.Length; i++)
            {
                novelInfos[i] = (NovelInfo)al[i];
            }
            return novelInfos;
        }
    }
}
