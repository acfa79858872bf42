/*
 * Rewrites a chapter title in stages: a fixed chain of literal replacements, a per-digit
 * substitution guarded by three unit strings, two regex rewrites, and a final regex whose matches
 * ConvertNumeralMatch folds into an integer returned as decimal text. Every string comes from
 * StringTable.StringLookup by offset, and both methods use the same offsets for the ten digit
 * entries and the three unit entries, so those must stay in step. Both methods are static and keep
 * no state between calls.
 */
namespace TextConversion
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    internal class TextConverter
    {
        /// <summary>
        /// 1. 将汉字数字转换成阿拉伯数字
        /// 2. 筛选出绝对无用字符
        /// </summary>
        /// <param name="chapterName">章节名称</param>
        /// <returns>新章节名称</returns>
        public static string ConvertChineseNumerals(string chapterName)
        {
            // Each Replace runs on the result of the one before it, so order matters: a later pair
            // can match text an earlier pair produced. The final pair replaces with the empty
            // string, deleting every occurrence. A null chapterName throws here.
            chapterName = chapterName.Replace(StringTable.StringLookup.BRdncZACa(0), StringTable.StringLookup.BRdncZACa(6)).Replace(StringTable.StringLookup.BRdncZACa(12), StringTable.StringLookup.BRdncZACa(18)).Replace(StringTable.StringLookup.BRdncZACa(24), StringTable.StringLookup.BRdncZACa(30)).Replace(StringTable.StringLookup.BRdncZACa(36), StringTable.StringLookup.BRdncZACa(42)).Replace(StringTable.StringLookup.BRdncZACa(48), StringTable.StringLookup.BRdncZACa(54)).Replace(StringTable.StringLookup.BRdncZACa(60), StringTable.StringLookup.BRdncZACa(68)).Replace(StringTable.StringLookup.BRdncZACa(76), StringTable.StringLookup.BRdncZACa(84)).Replace(StringTable.StringLookup.BRdncZACa(92), StringTable.StringLookup.BRdncZACa(100)).Replace(StringTable.StringLookup.BRdncZACa(108), StringTable.StringLookup.BRdncZACa(116)).Replace(StringTable.StringLookup.BRdncZACa(124), StringTable.StringLookup.BRdncZACa(132)).Replace(StringTable.StringLookup.BRdncZACa(140), StringTable.StringLookup.BRdncZACa(148)).Replace(StringTable.StringLookup.BRdncZACa(156), StringTable.StringLookup.BRdncZACa(162)).Replace(StringTable.StringLookup.BRdncZACa(168), StringTable.StringLookup.BRdncZACa(174)).Replace(StringTable.StringLookup.BRdncZACa(180), StringTable.StringLookup.BRdncZACa(186)).Replace(StringTable.StringLookup.BRdncZACa(192), StringTable.StringLookup.BRdncZACa(198)).Replace(StringTable.StringLookup.BRdncZACa(204), StringTable.StringLookup.BRdncZACa(210)).Replace(StringTable.StringLookup.BRdncZACa(216), StringTable.StringLookup.BRdncZACa(222)).Replace(StringTable.StringLookup.BRdncZACa(228), StringTable.StringLookup.BRdncZACa(236)).Replace(StringTable.StringLookup.BRdncZACa(244), StringTable.StringLookup.BRdncZACa(252)).Replace(StringTable.StringLookup.BRdncZACa(260), StringTable.StringLookup.BRdncZACa(266)).Replace(StringTable.StringLookup.BRdncZACa(272), StringTable.StringLookup.BRdncZACa(278)).Replace(StringTable.StringLookup.BRdncZACa(284), StringTable.StringLookup.BRdncZACa(290)).Replace(StringTable.StringLookup.BRdncZACa(296), StringTable.StringLookup.BRdncZACa(302)).Replace(StringTable.StringLookup.BRdncZACa(308), StringTable.StringLookup.BRdncZACa(314)).Replace(StringTable.StringLookup.BRdncZACa(320), StringTable.StringLookup.BRdncZACa(326)).Replace(StringTable.StringLookup.BRdncZACa(332), StringTable.StringLookup.BRdncZACa(338)).Replace(StringTable.StringLookup.BRdncZACa(344), StringTable.StringLookup.BRdncZACa(350)).Replace(StringTable.StringLookup.BRdncZACa(356), StringTable.StringLookup.BRdncZACa(362)).Replace(StringTable.StringLookup.BRdncZACa(368), StringTable.StringLookup.BRdncZACa(374)).Replace(StringTable.StringLookup.BRdncZACa(380), "");

            // digitVariants and digitReplacements are parallel: entry i of the first is replaced
            // by entry i of the second, so both need the same length and order.
            string[] digitVariants = new[] {
                StringTable.StringLookup.BRdncZACa(6),
                StringTable.StringLookup.BRdncZACa(18),
                StringTable.StringLookup.BRdncZACa(30),
                StringTable.StringLookup.BRdncZACa(42),
                StringTable.StringLookup.BRdncZACa(54),
                StringTable.StringLookup.BRdncZACa(390),
                StringTable.StringLookup.BRdncZACa(396),
                StringTable.StringLookup.BRdncZACa(162),
                StringTable.StringLookup.BRdncZACa(174),
                StringTable.StringLookup.BRdncZACa(186)
            };
            string[] digitReplacements = new[] {
                StringTable.StringLookup.BRdncZACa(266),
                StringTable.StringLookup.BRdncZACa(278),
                StringTable.StringLookup.BRdncZACa(290),
                StringTable.StringLookup.BRdncZACa(302),
                StringTable.StringLookup.BRdncZACa(314),
                StringTable.StringLookup.BRdncZACa(326),
                StringTable.StringLookup.BRdncZACa(338),
                StringTable.StringLookup.BRdncZACa(350),
                StringTable.StringLookup.BRdncZACa(362),
                StringTable.StringLookup.BRdncZACa(374)
            };
            for (int index = 0; index < digitVariants.Length; index++)
            {
                // IndexOf < 1 holds when a unit string is absent (-1) or appears only at index 0.
                // The test is repeated on the updated name before each replacement, so if an
                // earlier replacement yields one of these strings, the remaining digits are left
                // alone.
                if (
                    chapterName.IndexOf(StringTable.StringLookup.BRdncZACa(222)) < 1 &&
                    chapterName.IndexOf(StringTable.StringLookup.BRdncZACa(210)) < 1 &&
                    chapterName.IndexOf(StringTable.StringLookup.BRdncZACa(198)) < 1
                )
                {
                    chapterName = chapterName.Replace(digitVariants[index], digitReplacements[index]);
                }
            }

            /// 预转换
            chapterName = Regex.Replace(chapterName, StringTable.StringLookup.BRdncZACa(402), StringTable.StringLookup.BRdncZACa(442));
            // This rewrite sees the output of the previous one, so the two patterns depend on
            // running in this order.
            chapterName = Regex.Replace(chapterName, StringTable.StringLookup.BRdncZACa(450), StringTable.StringLookup.BRdncZACa(488));

            /// 进一步转换
            return Regex.Replace(chapterName, StringTable.StringLookup.BRdncZACa(496), ConvertNumeralMatch);
        }

        /// <summary>
        /// 将汉字数字变为阿拉伯数字
        /// </summary>
        private static string ConvertNumeralMatch(Match match)
        {
            string numeral = match.Value;

            /// 转好后的值
            int result = 0;
            // Index of the largest unit applied so far; -1 means none yet, so the first unit
            // always takes the multiplying branch.
            int lastUnitIndex = -1;
            // The pending digit value, or -1 when no digit is waiting to be used.
            int digit = -1;
            // A character's position in this list is its digit value: index 0 gives 0, index 9
            // gives 9.
            List<string> digitChars = new List<string>(new[] {
                StringTable.StringLookup.BRdncZACa(6),
                StringTable.StringLookup.BRdncZACa(18),
                StringTable.StringLookup.BRdncZACa(30),
                StringTable.StringLookup.BRdncZACa(42),
                StringTable.StringLookup.BRdncZACa(54),
                StringTable.StringLookup.BRdncZACa(390),
                StringTable.StringLookup.BRdncZACa(396),
                StringTable.StringLookup.BRdncZACa(162),
                StringTable.StringLookup.BRdncZACa(174),
                StringTable.StringLookup.BRdncZACa(186)
            });
            // unitChars and unitValues are parallel, so index 0, 1 and 2 map to 10, 100 and 1000.
            List<string> unitChars = new List<string>(new[] {
                StringTable.StringLookup.BRdncZACa(198),
                StringTable.StringLookup.BRdncZACa(210),
                StringTable.StringLookup.BRdncZACa(222)
            });
            List<int> unitValues = new List<int>(new[] {
                10,
                100,
                1000
            });

            // Characters in neither list are skipped, and an empty match never enters the loop and
            // returns "0".
            for (int position = 0; position < numeral.Length; position++)
            {
                string character = numeral[position].ToString();

                if (digitChars.IndexOf(character) > -1)
                {
                    digit = digitChars.IndexOf(character);
                }

                if (unitChars.IndexOf(character) > -1)
                {
                    // A unit smaller than the largest seen adds only digit times unit. For digit
                    // 3, unit 100, digit 2, unit 10, digit 5: the first unit gives 300, then 2
                    // times 10 is added for 320, then 5 for 325.
                    if (unitChars.IndexOf(character) < lastUnitIndex)
                    {
                        result += digit * unitValues[unitChars.IndexOf(character)];
                    }
                    else
                    {
                        // A unit equal to or larger than the largest seen multiplies the whole
                        // running total plus the pending digit, so it scales everything before it.
                        result = (result + digit) * unitValues[unitChars.IndexOf(character)];
                        lastUnitIndex = unitChars.IndexOf(character);
                    }
                    // Clearing the digit keeps it from being counted again at the end of the
                    // numeral.
                    digit = -1;
                }

                // A digit with no unit after it at the end counts as ones. A zero digit is simply
                // overwritten by the next digit: 3, 100, 0, 5 gives 300, then 305.
                if (position == numeral.Length - 1 && digit != -1)
                {
                    result += digit;
                }
            }

            return result.ToString();
        }
    }
}
