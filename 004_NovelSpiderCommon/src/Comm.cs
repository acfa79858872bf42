/*
 * Holds two shared, writable static strings, both set to empty before first use.
 */
using System.Runtime.CompilerServices;

namespace NovelSpider.Common
{
	public static class Comm
	{
		public static string Key;

		public static string Text;

		[MethodImpl(MethodImplOptions.NoInlining)]
		static Comm()
		{
			Key = "";
			Text = "";
		}
	}
}
