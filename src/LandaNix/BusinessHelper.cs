/*
 * Splits keyword text into lists and maps search-engine codes to icon paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LandaNix
{
    public static class BusinessHelper
    {
        /// <summary>
        /// Both the ASCII comma and the full-width comma separate entries, as do all newline forms.
        /// </summary>
        private static readonly string[] _Separators = new string[] { Environment.NewLine, "\r", "\n", "，", "," };

        /// <summary>
        /// 按换行与逗号拆分，去掉空白项。distinct 为 false 时保留重复项与原顺序（批量监控的关键词与域名逐行对应）。
        /// </summary>
        public static List<string> GetKeywordList(string text, bool distinct = true)
        {
            // Whitespace-only entries are removed before trimming; e.g. "a, b\r\nA,,b" gives a, b
            // with distinct (first spelling kept, case ignored) and a, b, A, b without.
            IEnumerable<string> list = (text ?? "").Split(_Separators, StringSplitOptions.RemoveEmptyEntries)
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .Select(p => p.Trim());
            if (distinct)
            {
                list = list.Distinct(StringComparer.OrdinalIgnoreCase);
            }
            return list.ToList();
        }

        /// <summary>
        /// 搜索引擎的图标：1百度 2手机百度 3 360搜索 5搜狗搜索 8神马搜索 9今日头条。
        /// </summary>
        public static void GetSearchEngineDisplayInfo(int? seType, out string icon, out int width, out int height)
        {
            width = 16;
            height = 16;
            // Only codes 1, 2, 3, 5, 8 and 9 get an icon, e.g. 3 gives
            // "/LandaNix;component/Images/se_3.png"; null or any other code gives a null icon and
            // a 0 by 0 size.
            switch (seType)
            {
                case 1:
                case 2:
                case 3:
                case 5:
                case 8:
                case 9:
                    icon = "/LandaNix;component/Images/se_" + seType + ".png";
                    break;
                default:
                    icon = null;
                    width = 0;
                    height = 0;
                    break;
            }
        }
    }
}
