/*
 * Builds related-novel and recommendation lists for a novel page, and lists the first-chapter rows
 * for one book, all by reading MySQL tables through MySqlHelper with SQL text built by string
 * concatenation. GetNovelLj and GetNovelTj query bookinfo for other books in the same big sort and
 * turn each row into a "sortid^putid^book_name" string; Configs.BaseConfig.NumOrPinyin decides
 * whether the sort id part is filled. GetVolumeNameList works out which numbered chapter table
 * holds a book and returns ChapterInfo objects from it. None of the methods keep state between
 * calls; each one opens its readers, drains them into an ArrayList and returns an array.
 */
using MySql.Data.MySqlClient;
using NovelSpider.Common;
using NovelSpider.Config;
using NovelSpider.Entity;
using System;
using System.Collections;
using System.Data;

namespace NovelSpider.Local.Torrivel
{
    public partial class LocalProvider : ILocalProvider
    {
        /// <summary>
        /// Returns neighbour entries for a novel: up to intLinjuNum books by FWNum, then up to
        /// intLinjuNum books by LastPubTimeNum, so up to twice intLinjuNum strings in all. Both
        /// queries skip the novel itself and deleted books, and they are not checked against each
        /// other, so a book can appear twice.
        /// </summary>
        public string[] GetNovelLj(NovelInfo novelInfo, int intLinjuNum)
        {
            // arrayList gets the FWNum-ordered rows, arrayList2 the rows ordered by recent
            // publishing, and arrayList3 the merged output.
            ArrayList arrayList = new ArrayList();
            ArrayList arrayList2 = new ArrayList();
            ArrayList arrayList3 = new ArrayList();
            string text = "select bigsortid,putid,writer,book_name from bookinfo where bigsortid=" + novelInfo.LagerSortID.ToString() + " and putid<>" + novelInfo.PutID + " and hasdel=0 order by FWNum desc limit 0," + intLinjuNum;
            // Same filter as the first query, plus a fixed lower bound on totaltime, ordered by
            // LastPubTimeNum.
            string text2 = "select bigsortid,putid,writer,book_name from bookinfo where bigsortid=" + novelInfo.LagerSortID.ToString() + " and putid<>" + novelInfo.PutID + " and hasdel=0 and totaltime>'2017-1-1' order by LastPubTimeNum desc limit 0," + intLinjuNum;
            using MySqlDataReader mySqlDataReader = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, text);
            using MySqlDataReader mySqlDataReader2 = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, text2);
            while (mySqlDataReader.Read())
            {
                string item = "";
                string text3 = "";
                // The sort id prefix is filled only in "num" mode. In any other mode each entry
                // starts with a bare "^", as in "^putid^book_name".
                if (Configs.BaseConfig.NumOrPinyin == "num")
                {
                    text3 = mySqlDataReader[0].ToString();
                }
                // Each entry is "sortid^putid^book_name", split on "^" by the chapter builders.
                item = text3 + "^" + mySqlDataReader[1].ToString() + "^" + mySqlDataReader[3].ToString();
                arrayList.Add(item);
            }
            mySqlDataReader.Close();
            while (mySqlDataReader2.Read())
            {
                string item2 = "";
                string text4 = "";
                if (Configs.BaseConfig.NumOrPinyin == "num")
                {
                    text4 = mySqlDataReader2[0].ToString();
                }
                item2 = text4 + "^" + mySqlDataReader2[1].ToString() + "^" + mySqlDataReader2[3].ToString();
                arrayList2.Add(item2);
            }
            mySqlDataReader2.Close();
            // Each query's LIMIT keeps its list at or below intLinjuNum, so neither cap below ever
            // cuts anything off, and the result is all of arrayList followed by all of arrayList2.
            // Example with intLinjuNum 5 and lists of 2 and 2: num is 4, the limit drops to 4, the
            // first loop adds 2, and the second loop stops at its end with 4 entries, well under
            // the cap of 8.
            int num = arrayList2.Count + arrayList.Count;
            string item3 = "";
            if (num <= intLinjuNum)
            {
                intLinjuNum = num;
            }
            for (int i = 0; i < num; i++)
            {
                if (arrayList3.Count >= intLinjuNum)
                {
                    break;
                }
                if (arrayList.Count > i)
                {
                    item3 = arrayList[i].ToString();
                    arrayList3.Add(item3);
                }
            }
            // This cap is doubled because the first loop has already filled up to intLinjuNum
            // slots.
            for (int j = 0; j < num; j++)
            {
                if (arrayList3.Count >= intLinjuNum * 2)
                {
                    break;
                }
                if (arrayList2.Count > j)
                {
                    item3 = arrayList2[j].ToString();
                    arrayList3.Add(item3);
                }
            }
            arrayList.Clear();
            arrayList2.Clear();
            string[] result = (string[])arrayList3.ToArray(typeof(string));
            arrayList3.Clear();
            return result;
        }
        /// <summary>
        /// Returns up to intTuijianNum entries in the same format as GetNovelLj, picked from the
        /// novel's big sort by the filter that TuijianType names. The queries have no ORDER BY, so
        /// which rows come back and in what order is left to the server.
        /// </summary>
        public string[] GetNovelTj(NovelInfo novelInfo, int intTuijianNum)
        {
            string text = "";
            // This default query, which only requires a non-empty intro, is used when TuijianType
            // is null or matches none of the cases below.
            text = "select bigsortid,putid,writer,book_name from bookinfo where putid<>" + novelInfo.PutID + " and bigsortid=" + novelInfo.LagerSortID + " and bookintro<>'' limit 0," + intTuijianNum;
            if (Configs.BaseConfig.TuijianType != null)
            {
                switch (Configs.BaseConfig.TuijianType)
                {
                    // "year" and "month" filter totaltime from the first day of the current year
                    // or month. "month2" and "date" apply the same kind of filter to pubtime, from
                    // the first day of the month or from today.
                    case "year":
                        text =
                            "select bigsortid,putid,writer,book_name from bookinfo where putid<>" +
                            novelInfo.PutID + " and bigsortid=" + novelInfo.LagerSortID +
                            " and totaltime>DATE_FORMAT(CURDATE(),'%Y-01-01') and bookintro<>'' limit 0," + intTuijianNum;
                        break;
                    case "month":
                        text =
                            "select bigsortid,putid,writer,book_name from bookinfo where putid<>" +
                            novelInfo.PutID + " and bigsortid=" + novelInfo.LagerSortID +
                            " and totaltime>DATE_FORMAT(CURDATE(),'%Y-%m-01') and bookintro<>'' limit 0," +
                            intTuijianNum;
                        break;
                    // Besides collectnum over 50, this case requires bookintro to equal one fixed
                    // text, so only books with exactly that intro qualify.
                    case "collectno":
                        text =
                            "select bigsortid,putid,writer,book_name from bookinfo where putid<>" +
                            novelInfo.PutID + " and bigsortid=" + novelInfo.LagerSortID +
                            " and collectnum>50 and bookintro<>'' and bookintro ='非常不错的小说，值得一看' limit 0," + intTuijianNum;
                        break;
                    case "month2":
                        text =
                            "select bigsortid,putid,writer,book_name from bookinfo where putid<>" +
                            novelInfo.PutID + " and bigsortid=" + novelInfo.LagerSortID +
                            " and pubtime>DATE_FORMAT(CURDATE(),'%Y-%m-01') and bookintro<>'' limit 0," +
                            intTuijianNum;
                        break;
                    case "date":
                        text =
                            "select bigsortid,putid,writer,book_name from bookinfo where putid<>" +
                            novelInfo.PutID + " and bigsortid=" + novelInfo.LagerSortID +
                            " and pubtime>CURDATE() and bookintro<>'' limit 0," +
                            intTuijianNum;
                        break;
                    // "hot", "recommend" and "score" use fixed thresholds on Collectnum,
                    // Recommendnum and Score.
                    case "hot":
                        text =
                            "select bigsortid,putid,writer,book_name from bookinfo where putid<>" +
                            novelInfo.PutID + " and bigsortid=" + novelInfo.LagerSortID +
                            " and Collectnum>50 and bookintro<>'' limit 0," + intTuijianNum;
                        break;
                    case "recommend":
                        text =
                            "select bigsortid,putid,writer,book_name from bookinfo where putid<>" +
                            novelInfo.PutID + " and bigsortid=" + novelInfo.LagerSortID +
                            " and Recommendnum>50 and bookintro<>'' limit 0," + intTuijianNum;
                        break;
                    case "score":
                        text =
                            "select bigsortid,putid,writer,book_name from bookinfo where putid<>" +
                            novelInfo.PutID + " and bigsortid=" + novelInfo.LagerSortID +
                            " and Score>4 and bookintro<>'' limit 0," + intTuijianNum;
                        break;
                }
            }
            using MySqlDataReader mySqlDataReader = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, text);
            ArrayList arrayList = new ArrayList();
            while (mySqlDataReader.Read())
            {
                string item = "";
                string text2 = "";
                if (Configs.BaseConfig.NumOrPinyin == "num")
                {
                    text2 = mySqlDataReader[0].ToString();
                }
                item = text2 + "^" + mySqlDataReader[1].ToString() + "^" + mySqlDataReader[3].ToString();
                arrayList.Add(item);
            }
            mySqlDataReader.Close();
            string[] result = (string[])arrayList.ToArray(typeof(string));
            arrayList.Clear();
            return result;
        }
        /// <summary>
        /// Returns the chapter rows with chapid 1 for book int_0, or an empty array if there are
        /// none. The chapter name fills both VolumeName and ChapterName.
        /// </summary>
        public ChapterInfo[] GetVolumeNameList(int int_0)
        {
            ArrayList arrayList = new ArrayList();
            string text = "";
            float num = (float)int_0;
            float num2 = num / 10000f;
            // Chapters are split into tables of 10000 books each, and the table number is the
            // ceiling of putid / 10000. For example, putid 10000 gives 1.0, so chapter1; 10001
            // gives 1.0001, so chapter2; 25000 gives 2.5, so chapter3.
            string tableNum = Math.Ceiling((double)num2).ToString();
            string text2 = "select putid,chapid,chapname,totaltime from chapter" + tableNum + " where putid=" + int_0.ToString() + " order by chapid asc";
            using MySqlDataReader mySqlDataReader = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, text2);
            while (mySqlDataReader.Read())
            {
                // Every chapter of the book is read, but only rows whose chapid is 1 are kept.
                // Nothing here limits them to a single row.
                if (Convert.ToInt32(mySqlDataReader["chapid"]) == 1)
                {
                    text = mySqlDataReader["chapname"].ToString();
                    var chapterInfo = new ChapterInfo();
                    chapterInfo.PutID = Convert.ToInt32(mySqlDataReader["putid"]);
                    chapterInfo.VolumeName = text;
                    chapterInfo.ChapterName = mySqlDataReader["chapname"].ToString().Trim();
                    // totaltime is read as an Int32 number, and Convert.ToInt32 throws if the
                    // value does not fit. FormatText.GetTime turns that number into LastTime.
                    chapterInfo.LastTime = FormatText.GetTime((long)Convert.ToInt32(mySqlDataReader["totaltime"]));
                    arrayList.Add(chapterInfo);
                }
            }
            mySqlDataReader.Close();
            return (ChapterInfo[])arrayList.ToArray(typeof(ChapterInfo));
        }
    }
}
