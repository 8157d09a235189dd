namespace LandaNix.Model
{
    public class AssemblyInfo
    {
        public string Name { get; set; }

        public string Md5 { get; set; }

        public string Url { get; set; }
    }
}
