/*
 * Accepts only ASCII 0 to 9, so other Unicode digits, a minus sign or a decimal point make the
 * check fail.
 */
namespace NovelSpider.Common
{
	public static class SecurityUtil
	{
		/// <summary>
		/// 非空且全是数字时返回 true
		/// </summary>
		public static bool IsNum(string s)
		{
			if (string.IsNullOrEmpty(s))
			{
				return false;
			}
			foreach (char c in s)
			{
				if (c < '0' || c > '9')
				{
					return false;
				}
			}
			return true;
		}
	}
}
