/*
 * Data shapes for a home screen: online-service contacts, keyword rank tallies per search engine,
 * message and access statistics, and the user's level, score, usage counts and online time.
 */
namespace LandaNix.Model
{
    /// <summary>
    /// Every contact field is a string, so phone numbers keep any leading zeros and formatting.
    /// </summary>
    public class HomeOnlineService
    {
        public string Name { get; set; }

        public string Tel { get; set; }

        public string Mobile { get; set; }

        public string QQ { get; set; }

        public string Wx { get; set; }
    }

    /// <summary>
    /// Nine counters, three tiers (First, Second, Three) for each of three engines named by suffix:
    /// baidu, sogou and 360so.
    /// </summary>
    public class KeywordsRank
    {
        public int First_baidu { get; set; }
        public int Second_baidu { get; set; }
        public int Three_baidu { get; set; }
        public int First_sogou { get; set; }
        public int Second_sogou { get; set; }
        public int Three_sogou { get; set; }
        public int First_360so { get; set; }
        public int Second_360so { get; set; }
        public int Three_360so { get; set; }
    }

    public class Statistic
    {
        public int TotalMessage { get; set; }
        public int TotalLeaveWord { get; set; }
        public int TotalAccess { get; set; }
        public int TotalShangjidou { get; set; }
    }

    public class HomeIndexModel
    {
        public string UserName { get; set; }

        public string InvitationCode { get; set; }

        public int Level { get; set; }

        /// <summary>
        /// A double, unlike the other integer figures of this model.
        /// </summary>
        public double NextLevelProgress { get; set; }

        public int Score { get; set; }

        public int KeywordRankingCount { get; set; }

        public int KeywordMiningCount { get; set; }

        /// <summary>
        /// Total and today's online time are both whole minutes.
        /// </summary>
        public int OnlineDurationMinutes {  get; set; }

        public int TodayOnlineDurationMinutes { get; set; }

        public int InvitationCount { get; set; }
    }
}
