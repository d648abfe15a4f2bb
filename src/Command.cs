using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelleLio.Controls;

namespace VelleLio
{
    /// <summary>
    /// Requests to the game's servers, the version and server-list rules, and the download, unzip
    /// and start of the game.
    /// </summary>
    public static class Command
    {
        /// <summary>
        /// Status 200 and no exception on success; otherwise the failing status (0 when none) and
        /// the exception.
        /// </summary>
        public delegate void ServerListCallback(object asyObj, string respStr, int statusCode, WebException webEx);

        public static String GetSDKUrl()
        {
            return Define.sdk_url[Define.SDK_ID];
        }

        public static String GetSDKSubject()
        {
            return Define.sdk_subject[Define.SDK_ID];
        }

        /// <summary>
        /// The characters of the body that the SDK refuses, "" when there are none.
        /// </summary>
        public static String GetErrorStr(String httpBody)
        {
            return new String(httpBody.Where(c => "'\"<>\\%#+;".IndexOf(c) >= 0).ToArray());
        }

        private static String ReadResponse(WebResponse response)
        {
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// A synchronous GET. On failure isOK is false and respStr holds the error text.
        /// </summary>
        public static void HttpRequest(String url, out Boolean isOK, out String respStr)
        {
            try
            {
                using (WebResponse response = WebRequest.Create(url).GetResponse())
                {
                    respStr = ReadResponse(response);
                }
                isOK = true;
            }
            catch (Exception e)
            {
                respStr = e.Message;
                isOK = false;
            }
        }

        /// <summary>
        /// Runs the request on a worker thread, then calls back on that thread.
        /// </summary>
        public static void HttpAsyncRequest(String url, String method, ServerListCallback callback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                String respStr = null;
                int statusCode = 0;
                WebException webEx = null;
                try
                {
                    WebRequest request = WebRequest.Create(url);
                    request.Method = method;
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        statusCode = (int)response.StatusCode;
                        respStr = ReadResponse(response);
                    }
                }
                catch (Exception e)
                {
                    // A bad address fails before any request is made; the callback still gets a
                    // WebException to show.
                    webEx = e as WebException ?? new WebException(e.Message, e);
                    HttpWebResponse response = webEx.Response as HttpWebResponse;
                    statusCode = response == null ? 0 : (int)response.StatusCode;
                }
                callback(url, respStr, statusCode, webEx);
            });
        }

        /// <summary>
        /// A form POST. On failure success is false and resStr holds the error text.
        /// </summary>
        public static void HttpPost(String url, byte[] postData, out Boolean success, out String resStr)
        {
            try
            {
                WebRequest request = WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(postData, 0, postData.Length);
                }
                using (WebResponse response = request.GetResponse())
                {
                    resStr = ReadResponse(response);
                }
                success = true;
            }
            catch (Exception e)
            {
                resStr = e.Message;
                success = false;
            }
        }

        /// <summary>
        /// This machine's address as the server sees it, null when there is no address to ask or
        /// the request fails.
        /// </summary>
        public static String RequestSelfIP(String url)
        {
            if (url == null || url.Length < 1)
            {
                return null;
            }
            Boolean isOK;
            String respStr;
            HttpRequest(url, out isOK, out respStr);
            return isOK ? respStr.Trim() : null;
        }

        /// <summary>
        /// A download is needed while the game's start file is missing.
        /// </summary>
        public static Boolean CheckDownload(String gameId)
        {
            return !File.Exists(Utils.getGameStartPath(gameId, ServerController.Instance.GetGameName(gameId)));
        }

        /// <summary>
        /// An update is needed when the server gives a version that differs from the local one.
        /// </summary>
        public static Boolean CheckUpdate(String localVersion, String serverVersion)
        {
            return serverVersion != null && serverVersion.Length > 0 && serverVersion != localVersion;
        }

        /// <summary>
        /// Records the server's version as the installed one.
        /// </summary>
        public static void WriteLocalVersion(String gameId)
        {
            Directory.CreateDirectory(Utils.getGameFilePath(gameId));
            File.WriteAllText(Utils.getGameFilePath(gameId) + "version.json",
                JsonConvert.SerializeObject(ServerController.Instance._gameVersion));
        }

        /// <summary>
        /// The recommended server id is refer, else the first of referArr; null when neither.
        /// </summary>
        public static void GetRecommentServer(SrvList srvList, out String recommentServerId, out JObject recommentData)
        {
            recommentServerId = srvList.refer;
            if ((recommentServerId == null || recommentServerId.Length < 1) && srvList.referArr != null)
            {
                recommentServerId = srvList.referArr.FirstOrDefault();
            }
            recommentData = new JObject();
            recommentData["srvid"] = recommentServerId;
        }

        /// <summary>
        /// All servers, and the filtered ones without beta servers unless all are to be shown. A
        /// machine whose address is in the whitelist is white and is shown all servers; the
        /// recommended server is looked up among the shown ones.
        /// </summary>
        public static void GetShowServerList(SrvList srvList, Boolean needShowAllServer, String recommentServerId,
            JObject recommentData, out SrvInfo recommentSrvInfo, out List<SrvInfo> allSrvList, out List<SrvInfo> filterSrvList)
        {
            ServerController serverInstance = ServerController.Instance;
            allSrvList = srvList.serverData == null ? new List<SrvInfo>() : srvList.serverData.ToList();
            filterSrvList = allSrvList.Where(srv => needShowAllServer || srv.beta != "1").ToList();
            serverInstance._isWhiteIp = srvList.whitelist != null && serverInstance._selfIp != null
                && srvList.whitelist.Contains(serverInstance._selfIp);
            recommentSrvInfo = GetSrvInfoById(recommentServerId, serverInstance._isWhiteIp ? allSrvList : filterSrvList);
        }

        /// <summary>
        /// One group a serverGroup entry, with the shown servers of its tag, the newest count of
        /// them at most. A group without servers is left out.
        /// </summary>
        public static List<GroupData> GetGroupData(List<SrvInfo> showSrvList, SrvList srvList, int count)
        {
            List<GroupData> groupList = new List<GroupData>();
            if (srvList.serverGroup == null)
            {
                return groupList;
            }
            foreach (SrvGroup group in srvList.serverGroup)
            {
                List<SrvInfo> servers = showSrvList.Where(srv => srv.tag == group.tag).ToList();
                if (servers.Count > 0)
                {
                    groupList.Add(new GroupData { name = group.name, tag = group.tag, serverList = servers.Skip(Math.Max(0, servers.Count - count)).ToList() });
                }
            }
            return groupList;
        }

        public static SrvInfo GetSrvInfoById(String srvId, List<SrvInfo> srvList)
        {
            return srvList.FirstOrDefault(srv => srv.srvid == srvId);
        }

        /// <summary>
        /// Downloads url to filePath on a worker thread. begin gets the total size, setter the bytes
        /// received so far and completed the paths at the end, or failed if the download fails, each
        /// on the window's dispatcher.
        /// </summary>
        public static void DownloadHttpFile(String url, Boolean firstInstall, ProgressControl2 progressBar,
            String filePath, String gamePath, String gameId, Window window,
            MainWindow_norvefen.OnDownloadBegin begin, MainWindow_norvefen.ProgressBarSetter setter,
            MainWindow_norvefen.DownloadCompletedAction completed, Action failed)
        {
            new Thread(delegate()
            {
                try
                {
                    using (WebResponse response = WebRequest.Create(url).GetResponse())
                    using (Stream stream = response.GetResponseStream())
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
                    {
                        window.Dispatcher.Invoke(begin, response.ContentLength);
                        byte[] buffer = new byte[65536];
                        long received = 0;
                        int read;
                        while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            fileStream.Write(buffer, 0, read);
                            received += read;
                            window.Dispatcher.BeginInvoke(setter, received);
                        }
                    }
                    window.Dispatcher.Invoke(completed, filePath, gamePath, gameId);
                }
                catch (Exception e)
                {
                    window.Dispatcher.Invoke(failed);
                    MessageBox.Show(e.Message, "提示");
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Extracts the archive into gamePath on a worker thread, deletes it, then calls success, or
        /// failed if that fails, on the window's dispatcher.
        /// </summary>
        public static void UnzipFile(String filePath, String gamePath, String gameId, Window window, Action<String> success,
            Action failed)
        {
            new Thread(delegate()
            {
                try
                {
                    new FastZip().ExtractZip(filePath, gamePath, null);
                    File.Delete(filePath);
                    window.Dispatcher.Invoke(success, gameId);
                }
                catch (Exception e)
                {
                    window.Dispatcher.Invoke(failed);
                    MessageBox.Show(e.Message, "提示");
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Renames the game's .ttf fonts with .old appended, so that a new package can write its
        /// own; an older .old is replaced.
        /// </summary>
        public static void RenameFontFile(String gameId)
        {
            String gamePath = Utils.getGameFilePath(gameId);
            if (!Directory.Exists(gamePath))
            {
                return;
            }
            foreach (String fontPath in Directory.GetFiles(gamePath, "*.ttf", SearchOption.AllDirectories))
            {
                File.Move(fontPath, fontPath + ".old", true);
            }
        }

        /// <summary>
        /// Starts the file in its own folder, with the arguments joined by spaces.
        /// </summary>
        public static Process StartProcess(String filePath, String[] args)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(filePath, String.Join(" ", args));
            startInfo.WorkingDirectory = Path.GetDirectoryName(filePath);
            startInfo.UseShellExecute = false;
            return Process.Start(startInfo);
        }
    }
}
