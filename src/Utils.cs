using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Media;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VelleLio
{
    /// <summary>
    /// Paths, encodings and machine information shared by the windows and the controllers.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// The launcher's own folder, ending in a separator.
        /// </summary>
        public static String getRootPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        public static String getUserDataPath()
        {
            return getRootPath() + "UserData.xml";
        }

        public static String getGamePath()
        {
            return getRootPath() + "game" + Path.DirectorySeparatorChar;
        }

        public static String GetGameDirectoryName(String gameId)
        {
            return gameId;
        }

        public static String getGameFilePath(String gameId)
        {
            return getGamePath() + GetGameDirectoryName(gameId) + Path.DirectorySeparatorChar;
        }

        public static String getGameStartPath(String gameId, String gameName)
        {
            return getGameFilePath(gameId) + gameName + ".exe";
        }

        public static String getGameConfigPath(String gameId)
        {
            return getGameFilePath(gameId) + "config.json";
        }

        /// <summary>
        /// The version.json of the installed game, null when the game has none.
        /// </summary>
        public static GameVersion getLocalGameVersion(String gameId)
        {
            String path = getGameFilePath(gameId) + "version.json";
            if (!File.Exists(path))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<GameVersion>(File.ReadAllText(path));
        }

        /// <summary>
        /// Writes the start configuration into the folder of its gameId, where the client reads it.
        /// </summary>
        public static void saveGameConfig(JObject gameConfigObj)
        {
            String gameId = gameConfigObj.Value<String>("gameId");
            Directory.CreateDirectory(getGameFilePath(gameId));
            File.WriteAllText(getGameConfigPath(gameId), gameConfigObj.ToString());
        }

        /// <summary>
        /// The game and server lists come as Base64 of UTF-8 JSON.
        /// </summary>
        public static String decodeServerInfo(String info)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(info.Trim()));
        }

        /// <summary>
        /// Windowed sizes in ascending order, then 9999x9999 for full screen.
        /// </summary>
        public static String[] getResolutionTable()
        {
            return new String[] { "1024x768", "1280x720", "1366x768", "1600x900", "1920x1080", "9999x9999" };
        }

        /// <summary>
        /// One-based index of the largest windowed size that fits the primary screen, 1 when none does.
        /// </summary>
        public static int GetDefaultResolutionIndex()
        {
            System.Drawing.Rectangle bounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            String[] resolutionTable = getResolutionTable();
            int index = 1;
            for (int i = 0; i < resolutionTable.Length - 1; i++)
            {
                String[] size = resolutionTable[i].Split('x');
                if (int.Parse(size[0]) <= bounds.Width && int.Parse(size[1]) <= bounds.Height)
                {
                    index = i + 1;
                }
            }
            return index;
        }

        public static double GetDpiRatioX(Visual visual)
        {
            return VisualTreeHelper.GetDpi(visual).PixelsPerInchX / 96;
        }

        public static double GetDpiRatioY(Visual visual)
        {
            return VisualTreeHelper.GetDpi(visual).PixelsPerInchY / 96;
        }

        /// <summary>
        /// The install command, or the install name when it is empty, split on '_'. Gives the last
        /// count pieces, or an empty list when there are fewer.
        /// </summary>
        public static List<String> GetInstallParams(String installName, String installCmd, int count)
        {
            String param = installCmd != null && installCmd.Length > 0 ? installCmd : installName;
            if (param == null)
            {
                return new List<String>();
            }
            String[] pieces = param.Split('_');
            if (pieces.Length < count)
            {
                return new List<String>();
            }
            return pieces.Skip(pieces.Length - count).ToList();
        }

        /// <summary>
        /// The MAC of the first working adapter that is not the loopback, its bytes joined by dashes
        /// or by nothing; "" when there is none.
        /// </summary>
        public static String GetMacAddressByNetworkInformation(Boolean dash = true)
        {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                byte[] bytes = adapter.GetPhysicalAddress().GetAddressBytes();
                if (adapter.OperationalStatus == OperationalStatus.Up
                    && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback && bytes.Length > 0)
                {
                    return String.Join(dash ? "-" : "", bytes.Select(b => b.ToString("X2")));
                }
            }
            return "";
        }

        /// <summary>
        /// The machine id: MD5 of the MAC, null without one.
        /// </summary>
        public static String GetUUID()
        {
            String mac = GetMacAddressByNetworkInformation();
            if (mac.Length < 1)
            {
                return null;
            }
            return Md5(mac, true);
        }

        public static String GetRandomToken(String uid)
        {
            return Md5(uid + Guid.NewGuid().ToString(), true);
        }

        /// <summary>
        /// Joins key=value pairs with '&' in insertion order; values go as given.
        /// </summary>
        public static String BuildQuery(Dictionary<string, string> dictionary)
        {
            return String.Join("&", dictionary.Select(pair => pair.Key + "=" + pair.Value));
        }

        public static String Md5(String str, Boolean lower)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(str));
            String hex = Convert.ToHexString(hash);
            return lower ? hex.ToLowerInvariant() : hex;
        }

        public static JArray GetHttpJson(String json)
        {
            return JArray.Parse(json);
        }

        /// <summary>
        /// The query parameters of a URL, URL-decoded; empty pieces are skipped.
        /// </summary>
        public static JObject ParseParam(String url)
        {
            JObject result = new JObject();
            int start = url.IndexOf('?');
            foreach (String piece in url.Substring(start + 1).Split('&'))
            {
                if (piece.Length < 1)
                {
                    continue;
                }
                int index = piece.IndexOf('=');
                String key = index < 0 ? piece : piece.Substring(0, index);
                String value = index < 0 ? "" : piece.Substring(index + 1);
                result[WebUtility.UrlDecode(key)] = WebUtility.UrlDecode(value);
            }
            return result;
        }

        /// <summary>
        /// Sends the parameters to url on a worker thread; the reply is ignored.
        /// </summary>
        public static void reportData(String url, String param)
        {
            String reportUrl = url + (url.Contains("?") ? "&" : "?") + param;
            ThreadPool.QueueUserWorkItem(delegate
            {
                Boolean isOK;
                String respStr;
                Command.HttpRequest(reportUrl, out isOK, out respStr);
            });
        }

        public static void OpenUrl(String url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }

        public static long GetTimestamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
