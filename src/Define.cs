/*
 * Holds launcher-wide settings as public static mutable fields, so every caller reads and can
 * overwrite the same shared values.
 */
using Newtonsoft.Json.Linq;
using System.Windows;

namespace VelleLio
{
    /// <summary>
    /// 配置信息类
    /// </summary>
    public static class Define
    {
        /// <summary>
        /// The %s placeholder is not a .NET format item, so it has to be replaced by string
        /// substitution before the URL is requested.
        /// </summary>
        public static string[] url_mod = { "http://list.gamehost.example/modlist/modlist_%s.txt",
            "http://list.gamehost.example/modlist/modlist_%s.txt",
            "http://list.gamehost.example/modlist/modlist_%s.txt" }; // Mods文件远程地址
        public static string[] channelId = new string[] { "97777", "3001", "3343" }; // 渠道（广告）
        /// <summary>
        /// Indexing the three-element per-SDK arrays with this value only works for values from 0
        /// to 2.
        /// </summary>
        public static int SDK_ID = 2;  // SDKID
        public static string LauncherVersion = "1.1.016";
        public static string[] sdk_url = { "http://sdk.gamehost.example/v1/", "http://sdk.gamehost.example/v1/", "http://sdk.gamehost.example/v1/" }; // SDK各个SDKID对应的域名
        public static string[] sdk_subject = { "yshj", "yshj", "yshj" }; // SDK各个SDKID对应的游戏项目名
        public static string secret_key = "YOUR_SDK_SECRET_KEY"; // SDK密钥
        /// <summary>
        /// Starts as an empty object, so it holds no account definitions until entries are added at
        /// runtime.
        /// </summary>
        public static JObject sdk_alliance = new JObject(); // SDK账户体系定义
    }
}
