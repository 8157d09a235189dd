/*
 * The product name and the file lists of the client and UpdateTask.
 */
namespace LandaNix
{
    /// <summary>
    /// 产品名称与两个程序所用文件的清单。
    /// </summary>
    public static class SysParam
    {
        /// <summary>
        /// AppUtil derives its AES key and IV from this name, so changing it makes passwords saved
        /// earlier undecryptable; Launcher also uses it as the tray text and balloon title.
        /// </summary>
        public const string ProductName = "LandaNix";

        /// <summary>
        /// UpdateTask.exe 运行所依赖的文件，UpdateTask 运行中无法替换，交给 UpdateLive.exe。
        /// </summary>
        public static readonly string[] UpdateTaskRelevantFiles = new string[]
        {
            "UpdateTask.exe",
            "UpdateTask.exe.config",
            "LandaNix.Common.dll",
            "Newtonsoft.Json.dll"
        };

        /// <summary>
        /// 客户端与 UpdateTask 共用的文件。
        /// </summary>
        public static readonly string[] CommonFiles = new string[]
        {
            "LandaNix.Common.dll",
            "Newtonsoft.Json.dll"
        };

        /// <summary>
        /// 客户端运行所依赖的文件。
        /// </summary>
        public static readonly string[] ClientFiles = new string[]
        {
            "LandaNix.exe",
            "Xceed.Wpf.Toolkit.dll",
            "NPOI.Core.dll"
        };
    }
}
