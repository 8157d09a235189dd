/*
 * Describes a membership offer: name, decimal price with a unit string, keywords, image and main
 * details text.
 */
namespace LandaNix.Model
{
   public class MembersInfoModel
    {
        public string Name { get; set; }

        public decimal Price { get; set; }
        public string ProUnit { get; set; }
        public string Keywords { get; set; }
        public string Image { get; set; }
        public string MainDetails { get; set; }

    }
}
