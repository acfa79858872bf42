/*
 * Loads spider.config from the program directory into two static fields. HaveFunction takes its
 * own element and is empty when that element is absent. BaseConfig is deserialized from the
 * BaseConfig element, and if that element is missing, CreateReader is called on null and throws.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace NovelSpider.Config
{
	public static class Configs
	{
		public static BaseConfigInfo BaseConfig;

		/// <summary> 已开启的功能，如 pinyin,AddTag </summary>
		public static string HaveFunction;

		/// <summary>
		/// 从程序目录下的 spider.config 读入设置
		/// </summary>
		public static void LoadConfigs()
		{
			XElement root = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "spider.config"));
			HaveFunction = (string)root.Element("HaveFunction") ?? "";
			using (var reader = root.Element("BaseConfig").CreateReader())
			{
				BaseConfig = (BaseConfigInfo)new XmlSerializer(typeof(BaseConfigInfo)).Deserialize(reader);
			}
		}
	}
}
