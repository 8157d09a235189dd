/*
 * Data shapes for an intro database search: a page of title and content records with search quota
 * counts and a completion flag.
 */
using System.Collections.Generic;

namespace LandaNix.Model
{
    public class IntroDatabaseSearchResultModel
    {
        /// <summary>
        /// These two search counts are separate from Total, which counts the result rows.
        /// </summary>
        public int SearchTotalCount { get; set; }
        public int SearchLeftCount { get; set; }
        public int Total { get; set; }
        public List<IntroDatabaseSearchResultRecord> Rows { get; set; }
        public bool Complete { get; set; }
    }

    public class IntroDatabaseSearchResultRecord
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        /// <summary>
        /// SeType is a plain integer code with no names attached in this class.
        /// </summary>
        public int SeType { get; set; }
        public string CreateTime { get; set; }
    }
}
