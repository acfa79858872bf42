/*
 * Holds the inner-link helpers of LocalProvider for keywords stored in the MySQL view v_innerTag.
 * InnerLinkReplace loads the keywords into the shared linkTitles list and swaps the first match of
 * each keyword in a chapter for a link built from the configured template, using UrlEncode for the
 * href. PinyinHua asks the user, through dialogs, whether to fill the keyWordPY column with pinyin
 * for each keyword.
 */
namespace NovelSpider.Local.Torrivel
{
    using System;
    using System.Data;
    using System.Linq;
    using System.Text;
    using System.Data.SQLite;
    using MySql.Data.MySqlClient;
    using NovelSpider.Common;
    using NovelSpider.Entity;
    using NovelSpider.Config;
    using System.Windows.Forms;

    public partial class LocalProvider : ILocalProvider
    {
        ///  <summary>
        ///  URL编码
        ///  </summary>
        public static string UrlEncode(string str)
        {
            // Percent-encodes every UTF-8 byte, ASCII included, as lowercase hex; "A" is byte 0x41
            // and becomes "%41".
            StringBuilder sb = new StringBuilder();
            byte[] byteArr = Encoding.UTF8.GetBytes(str);
            for (int i = 0; i < byteArr.Length; i++)
            {
                sb.Append(@"%" + Convert.ToString(byteArr[i], 16));
            }
            return sb.ToString();
        }

        public string InnerLinkReplace(string chapterContent)
        {
            string cc2 = chapterContent;
            string sTrim0 = cc2;
            // A zero-row result leaves linkTitles empty, so the query runs again on the next call.
            if (linkTitles.Count <= 0)  // 这此关键字一次执行一次。只读取一次。
            {
                string sqlstring = "select keyWord from v_innerTag where dataState <10  AND productId = 2  ORDER by LENGTH(keyWord) desc"; // keyWord 降序，先替换最长的。
                using (MySqlDataReader reader = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, sqlstring, null))
                {
                    while (reader.Read()) // 可能很多。所有这里不用linq to sql ，而使用原始的结果集。
                    {
                        linkTitles.Add(reader["keyWord"].ToString());
                    }
                    reader.Close();
                }
            }
            if (linkTitles.Count > 0)
            {
                foreach (var item in linkTitles)
                {
                    var a = NovelSpider.Config.Configs.BaseConfig.InnerTagLinkUrl1.Replace("{keyWord}", item).Replace("{keyWord.Href}", UrlEncode(item));
                    // Searching the masked copy keeps hits out of link text that is already
                    // inserted and out of longer keywords already replaced. With "长安城" placed
                    // before "长安", the text "去长安城" links only "长安城".
                    int index = sTrim0.IndexOf(item);
                    if (index >= 0)
                    {
                        int oLength = item.Length;
                        // Only the first match of each keyword is replaced.
                        cc2 = cc2.Substring(0, index) + a + cc2.Substring(index + oLength);
                        // The mask has the same length as the inserted link, so indexes in sTrim0
                        // stay in line with cc2.
                        sTrim0 = sTrim0.Substring(0, index) + "".PadLeft(a.Length, '*') + sTrim0.Substring(index + oLength);
                    }
                }
            }
            return cc2;
        }

        public void PinyinHua(string sss)
        {
            string sqlstrings = "select keyWord,productId from v_innerTag where dataState <10 and keyWordPY=''  AND productId = 2  ORDER by LENGTH(keyWord) desc";

            using (MySqlDataReader reader = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, sqlstrings, null))
            {
                if (reader.Read()) // 可能很多。所有这里不用linq to sql ，而使用原始的结果集。
                {
                    // Whatever the caller passed in sss is overwritten here, and the value read is
                    // not returned.
                    sss = "";
                    try
                    {
                        // The first row only tests whether productId can be read. On failure the
                        // user may add the column to tb_innertags.
                        sss = reader["productId"].ToString();
                    }
                    catch
                    {
                        if (MessageBox.Show("不存在查询字段productId", "", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) ==
                                   DialogResult.OK)
                        {
                            string strHobbySql = "ALTER TABLE `tb_innertags` ADD COLUMN `productId`  tinyint(1) NULL DEFAULT 3";
                            MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, strHobbySql, null);
                        }
                    }
                }
                reader.Close();
            }

            if (MessageBox.Show("是否将关键词生成拼音？（无标注主站，用段落部分添加关键词需运行，同时跳过相关章节）", "", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) ==
                                     DialogResult.OK)
            {
                string sqlstring = "select keyWord from v_innerTag where dataState <10  AND productId = 2  ORDER by LENGTH(keyWord) desc";

                using (MySqlDataReader reader = MySqlHelper.ExecuteReader(MySqlHelper.ConnectionString, CommandType.Text, sqlstring, null))
                {
                    while (reader.Read()) // 可能很多。所有这里不用linq to sql ，而使用原始的结果集。
                    {
                        // szI and szO hold the same keyword. The update matches on keyword text,
                        // so every row with that keyword gets the same pinyin.
                        string szI = reader["keyWord"].ToString();
                        string szO = reader["keyWord"].ToString();
                        string att = @" update v_innerTag set keyWordPY=@keyWordPY where  keyWord=@keyWord";
                        MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, CommandType.Text, att, new MySqlParameter[]
                        {
                            new MySqlParameter("@keyWordPY", PinyinConverter.Convert4Hz2Py(szO)),
                            new MySqlParameter("@keyWord", szI.ToString())
                        });
                    }

                    reader.Close();
                }
                // Shown once the loop ends, even when no keyword was found.
                MessageBox.Show("全部词条已成功拼音化");
            }
        }

        public void Placeholder()
        {
        }
    }
}
