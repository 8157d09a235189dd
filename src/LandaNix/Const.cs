/*
 * Holds shared constants and static settings, and lets a JSON object override the class's public
 * properties by name at runtime.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace LandaNix
{
    partial class Const
    {
        public const string OpenFileDialogImageFilter = "图片文件(*png,*.jpg)|*.png;*.jpg;*.jpeg";

        public const string OpenFileDialogIconFilter = "图标文件(*ico)|*.ico";

        public const int CheckCodeTimeoutDefault = 60;

        public const int DefaultPageSize = 10;

        public const string DefaultPageSizeString = "10";

        public const string VisitServerFailure = "当前网络不可用，请检查你的网络设置";


        public const int BaseScore = 300;

        public static int MaxKeywordCountKeywords { get; set; } = 1000;

        public static List<string> AreaList;
        public static List<string> LongTailList;
        public static List<string> InterrogativeList;
        public static List<string> FilterWordList;
        public static List<Regex> FilterWordRegexList;

        private static string _Area;
        private static string _LongTail;
        private static string _Interrogative;
        private static string _FilterWord;

        /// <summary>
        /// Copies matching JSON entries onto this class's public properties; static fields such as
        /// the lists above are not touched, since only properties are enumerated.
        /// </summary>
        public static void Initialize(JObject param)
        {
            if (param == null)
            {
                return;
            }

            foreach(var prop in typeof(Const).GetProperties())
            {
                // The JSON key must equal the property name exactly; properties without a key keep
                // their current value.
                var value = param.Value<JValue>(prop.Name);

                if (value != null)
                {
                    var dynamicVal = value.Value;
                    var propType = prop.PropertyType;

                    // Newtonsoft holds JSON integers as long, so {"MaxKeywordCountKeywords": 500}
                    // yields an Int64, which differs from int and is converted by ToObject.
                    if (dynamicVal.GetType() != propType)
                    {
                        // The target is null because the properties are static.
                        prop.SetValue(null, value.ToObject(propType), null);
                    }
                    else
                    {
                        prop.SetValue(null, dynamicVal, null);
                    }
                }
            }
        }
    }
}
