// 替身（stand-in）：原程序把这些字符串藏了起来，这里不还原它们。
// 每个序号只返回一个带控制字符的标记，它不会与真实文本相同，也不是合法的 SQL。
namespace StringTable
{
    internal static class StringLookup
    {
        /// <summary>
        /// Returns the index placed between two U+0001 characters, so different indexes give
        /// different strings. GetString just forwards to it.
        /// </summary>
        public static string BRdncZACa(int index)
        {
            return "\u0001" + index + "\u0001";
        }

        public static string GetString(int index)
        {
            return BRdncZACa(index);
        }
    }
}
