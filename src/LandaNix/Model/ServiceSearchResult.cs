/*
 * A generic code and name pair, and a service entry with open state, total days and used days.
 */
namespace LandaNix.Model
{
    public class CodeNamePair
    {
        public string Code { get; set; }

        public string Name { get; set; }
    }

    public class ServiceInfo
    {
         public int Id { get; set; }

        public string Name { get; set; }
        /// <summary>
        /// 总天数
        /// </summary>
        public int CountDay { get; set; }

        public int UseDay { get; set; }

        /// <summary>
        /// IsOpen is kept apart from the day counts, so a service can be closed with days
        /// remaining.
        /// </summary>
        public bool IsOpen { get; set; }

    }
}
