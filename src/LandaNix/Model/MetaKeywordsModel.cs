/*
 * Keyword parts as four separate string lists: region, prefix, primary and suffix.
 */
using System.Collections.Generic;

namespace LandaNix.Model
{
    public class MetaKeywordsModel
    {
        public List<string> RegionList { get; set; }

        public List<string> PrefixList { get; set; }

        public List<string> PrimaryList { get; set; }

        public List<string> SuffixList { get; set; }
    }
}
