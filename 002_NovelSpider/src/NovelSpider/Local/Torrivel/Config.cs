/*
 * Keeps the site settings in public static fields, filled from site.config in the program
 * directory. LoadConfig goes over every public static field by reflection. Each string field whose
 * name matches a child element takes that element's text, and names ending in Dir are resolved
 * against the program directory. It then reads the two template files as UTF-8, splits the sort
 * lists on commas, and loads the two key/value tables. The fields stay null until LoadConfig runs,
 * and MySqlHelper and LocalProvider read them.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace NovelSpider.Local.Torrivel
{
    /// <summary>
    /// 站点设置，由 LoadConfig() 从程序目录下的 site.config 读入
    /// </summary>
    public static class Config
    {
        public static string ConnectionString;
        public static string CmsTableName;
        public static string TxtDir;
        public static string HtmlDir;
        public static string AttachDir;
        public static string FullDir;
        public static string ZipDir;
        public static string ImageDir;
        public static string FullUrl;
        public static string ZipUrl;
        public static string ImageUrl;
        public static string JieqiAuthor;
        public static string JieqiAuthorid;
        public static string JieqiCharset;

        /// <summary> 章节模板内容 </summary>
        public static string TempletsContent;

        /// <summary> 目录页模板内容 </summary>
        public static string IndexTempletsContent;

        public static string[] JieqiSort;
        public static string[] JieqiSortcode;
        public static Hashtable JieqiDefine;
        public static Hashtable JieqiArticleConfigs;

        public static void LoadConfig()
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            XElement root = XElement.Load(Path.Combine(baseDir, "site.config"));
            foreach (FieldInfo field in typeof(Config).GetFields())
            {
                XElement element = root.Element(field.Name);
                // A field with no matching element keeps its current value. The array and
                // Hashtable fields are skipped here and set below.
                if (field.FieldType == typeof(string) && element != null)
                {
                    // Example: an HtmlDir element holding html gives the program directory
                    // combined with html. Path.Combine returns an absolute value unchanged.
                    field.SetValue(null, field.Name.EndsWith("Dir") ? Path.Combine(baseDir, element.Value) : element.Value);
                }
            }
            // ChapterTemplate and IndexTemplate name files and are not fields. If either element
            // is missing, the cast gives null and Path.Combine throws.
            TempletsContent = File.ReadAllText(Path.Combine(baseDir, (string)root.Element("ChapterTemplate")), Encoding.UTF8);
            IndexTempletsContent = File.ReadAllText(Path.Combine(baseDir, (string)root.Element("IndexTemplate")), Encoding.UTF8);
            // If the element is missing, the cast gives null and Split throws
            // NullReferenceException.
            JieqiSort = ((string)root.Element("JieqiSort")).Split(',');
            JieqiSortcode = ((string)root.Element("JieqiSortcode")).Split(',');
            JieqiDefine = ReadTable(root.Element("JieqiDefine"));
            JieqiArticleConfigs = ReadTable(root.Element("JieqiArticleConfigs"));
        }

        /// <summary>
        /// Maps the key attribute of each add child to its value attribute. A repeated key keeps
        /// the last value. An add with no key attribute gives a null key, and the Hashtable indexer
        /// throws.
        /// </summary>
        private static Hashtable ReadTable(XElement element)
        {
            Hashtable table = new Hashtable();
            foreach (XElement item in element.Elements("add"))
            {
                table[(string)item.Attribute("key")] = (string)item.Attribute("value");
            }
            return table;
        }
    }
}
