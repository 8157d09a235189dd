/*
 * Startup settings: client version and auto-start flag, plus UpdateTask version and key.
 */
namespace LandaNix.Model
{
    public class BootstrapModel
    {
        public string ClientVersion { get; set; }

        public bool ClientAutoStart { get; set; }

        public string UpdateTaskVersion { get; set; }

        public string UpdateTaskKey { get; set; }
    }
}
