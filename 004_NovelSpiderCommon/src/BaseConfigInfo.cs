/*
 * Program settings read by XmlSerializer from the BaseConfig element of spider.config. Each public
 * read-write property maps to the child element of the same name. Page generation reads flags such
 * as IndexHtml and CreateZIP and the NumOrPinyinDir path pattern, and FormatText reads
 * TextMarkContent and Badwords. CmsVersionNumber and LicenseVip have no setter, so they are
 * computed and never read from the file.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace NovelSpider.Config
{
	/// <summary>
	/// 程序设置，由 Configs.LoadConfigs() 从 spider.config 读入。
	/// 类名不用 BaseConfig：调用方同时引入了命名空间和 Configs 的静态成员 BaseConfig，同名会有歧义。
	/// </summary>
	[XmlRoot("BaseConfig")]
	public class BaseConfigInfo
	{
		public string CmsVersion { get; set; }

		/// <summary>
		/// CmsVersion 开头的版本号：如 "3.4.3" 为 3.4，"1.8中文版" 为 1.8。
		/// 不以数字开头的版本名（如 Torrivel52）只在 1.8 到 2.4 之间的分支里判断，按 1.8 算
		/// </summary>
		public double CmsVersionNumber
		{
			get
			{
				// Matches leading digits with at most one decimal part. A null CmsVersion makes
				// Regex.Match throw.
				Match match = Regex.Match(CmsVersion, @"^\d+(\.\d+)?");
				// The invariant culture keeps the dot as the decimal separator whatever the
				// machine's locale, so "3.4" cannot be read as 34 or fail to parse.
				return match.Success ? double.Parse(match.Value, CultureInfo.InvariantCulture) : 1.8;
			}
		}

		public string NumOrPinyin { get; set; }

		public string NumOrPinyinDir { get; set; }

		public string PrevFirstHtmlUrl { get; set; }

		public string NextEndHtmlUrl { get; set; }

		public string PrevNextPageSuffix { get; set; }

		public bool Translate { get; set; }

		public bool TextMarkOfData { get; set; }

		public bool TextMarkOfHtml { get; set; }

		/// <summary> 章节标记文字 </summary>
		public string TextMarkContent { get; set; }

		/// <summary> 屏蔽词，用 | 分隔 </summary>
		public string Badwords { get; set; }

		public bool OpenNullChapter { get; set; }

		public string NullChapter { get; set; }

		public int SizeNullChapter { get; set; }

		public int ChapterNeighbor { get; set; }

		public int ChapterTuijian { get; set; }

		public string TuijianType { get; set; }

		public string TuijianTemplates { get; set; }

		public bool InternalLink { get; set; }

		public string InternalLinkUrl { get; set; }

		public bool InnerTagLink { get; set; }

		public string InnerTagLinkUrl1 { get; set; }

		public string KeyWord_CheckVpl { get; set; }

		public string KeyWord_CheckVpl_Out { get; set; }

		/// <summary>
		/// IndexHtml through CreateCHM are passed to CreateIndex in this order by the sample host.
		/// </summary>
		public bool IndexHtml { get; set; }

		public bool FullHtml { get; set; }

		public bool CreateOPF { get; set; }

		public bool CreateZIP { get; set; }

		public bool CreateTXT { get; set; }

		public bool CreateUMD { get; set; }

		public bool CreateJAR { get; set; }

		public bool CreateCHM { get; set; }

		public bool IsEnableWapGen { get; set; }

		public string StrWapChapterTemplate { get; set; }

		public string StrWapHtmlDir { get; set; }

		public string StrWapDomain { get; set; }

		public bool IsEnableBaiduPush { get; set; }

		public string StrBaiduPushDomain { get; set; }

		public string StrBaiduPushToken { get; set; }

		public string StrBaiduPushURL { get; set; }

		public int IntBaiduPushNum { get; set; }

		/// <summary>
		/// 授权标志：本程序无法授予授权，不从设置读入，始终为 false
		/// </summary>
		public bool LicenseVip
		{
			get { return false; }
		}
	}
}
