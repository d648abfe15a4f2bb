/*
 * The window is a game launcher. At construction it reads install and channel parameters, from the
 * user-data XML if present or else from param.ini, points an embedded browser at the account page,
 * and starts a one-minute timer that limits running game clients. When loaded, it fetches the
 * model list, which picks the selected game, then requests that game's version, its resolution and
 * its server list. If the game is missing or outdated, DownloadOrStart downloads and unzips it
 * through Command while two progress bars are driven, then rewrites the local version and starts
 * the game. A web login fills SDKController and calls StartGame, which writes the XML and a JSON
 * game config before launching the executable; _firstInstall reroutes several of these steps
 * through a separate progress window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.ComponentModel;
using System.Xml;
using System.Diagnostics;
using System.IO;
using VelleLio.Controls;
using Newtonsoft.Json;
using System.Net;
using Newtonsoft.Json.Linq;
using ICSharpCode.SharpZipLib.Zip;
using System.Threading;

namespace VelleLio
{
    /// <summary>
    /// MainWindow_norvefen.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow_norvefen : Window
    {
        /// <summary>
        /// Shared singleton holding the selected game and server id, server lists, versions,
        /// resolution index and channel values; most methods here read or write it.
        /// </summary>
        ServerController _serverInstance;

        SDKController _SDKController;

        /// <summary>
        /// User-data document, loaded in InitUserData and written back in StartGame and
        /// Btn_Close_Click. Under its root, one child element per game, named by the game id, keeps
        /// LastLoginServer and Resolution.
        /// </summary>
        XmlDocument _xmlDoc;

        XmlElement _xmlRoot;

        private BackgroundWorker bgWorker;

        private SrvList _srvList
        {
            get;
            set;
        }

        /// <summary>
        /// Either _allSrvList or _filterSrvList, chosen in ServerListCallback by _isWhiteIp;
        /// selection, grouping and the recommended fallback all read this list.
        /// </summary>
        private List<SrvInfo> _showSrvList = new List<SrvInfo>();

        private List<SrvInfo> _allSrvList = new List<SrvInfo>();

        private List<SrvInfo> _filterSrvList = new List<SrvInfo>();

        int _pageIndex;

        string _selectServer;

        string _startGame;

        private SrvInfo _curSrvInfo;

        /// <summary>
        /// Recommended server from Command.GetRecommentServer, or the last entry of _showSrvList
        /// when none is found.
        /// </summary>
        private SrvInfo _recommentSrvInfo;

        private SrvInfo _lastLoginSrvInfo;

        private List<Image> PageImage = new List<Image>();

        private ImageList _imageList;

        private NoticeList _noticeList;

        Point _imageStartPoint = new Point(0, 0);

        Point _pageClickPoint = new Point(0, 0);

        Point _serverClickPoint = new Point(0, 0);

        Point _serverIndexStartPoint = new Point(0, 0);

        bool _imageMoveState;

        bool _pageMoveState;

        bool _serverMoveState;

        bool _serverPageMoveState;

        int _serverPageIndex;

        bool _needUpdate;

        bool _needDownload;

        bool _downloading;

        /// <summary>
        /// Share of UpdateProgress given to the transfer; the remaining 10 points are filled while
        /// unzipping. A received value of 500 is shown as 500 * 90 / 100 = 450.
        /// </summary>
        int _downloadPercent = 90;

        DispatcherTimer _dispatcherTimer;

        int _userClickTimes;

        /// <summary>
        /// Tick period in milliseconds of _progresTimer; also the unit of _downloadTime and part of
        /// the unzip step in HandleProgressTime.
        /// </summary>
        int _interval = 20;

        /// <summary>
        /// Per-tick increase of QuickProgress, redrawn as 1 or 2 each time the bar is at or below
        /// 0, because Random.Next(1, 3) excludes 3.
        /// </summary>
        int _step;

        /// <summary>
        /// True from DownloadCompletedHandler until UZipSuccess or DownloadFailed; while set,
        /// HandleProgressTime advances the unzip share instead of timing the download.
        /// </summary>
        bool _uZiping;

        /// <summary>
        /// Milliseconds counted by HandleProgressTime during the transfer, used to pace the
        /// simulated unzip progress.
        /// </summary>
        int _downloadTime;

        System.Windows.Forms.Timer _progresTimer;

        //每组展示的服务器数量
        int _serverShowCount = 200;

        /// <summary>
        /// Count of failed model-list requests, shared by RequestModelList and ModelListCallback;
        /// the error is shown once it reaches 3.
        /// </summary>
        int _retryModTims;

        string[] _arguments;

        /// <summary>
        /// Set by InitUserData when the XML has no InstallName attribute, and cleared only after
        /// StartGame launches the game. While set, the main progress bars and version text are left
        /// alone and a ProgressWindow_norvefen shows progress instead.
        /// </summary>
        bool _firstInstall;

        /// <summary>
        /// Keeps the ReportData(1) call in ServerListCallback from repeating after Window_Loaded or
        /// an earlier callback has sent it.
        /// </summary>
        bool _isReport = false;
        /// <summary>
        /// 服务器分组列表
        /// </summary>
        List<GroupData> _groupList = new List<GroupData>();

        /// <summary>
        /// Progress window, created only in StartGame during a first install; the progress handlers
        /// update it and close it once it is no longer needed.
        /// </summary>
        ProgressWindow_norvefen progressWindow;

        /// <summary>
        /// 每天最多开几个客户端
        /// </summary>
        int _clientMax = 3;

        /// <summary>
        /// 停留时间
        /// </summary>
        int _stayTime = -1;

        int _haveRoleGroup = 99999;

        WebBrowser _webLoginBrowser;

        /// <summary>
        /// Login page address, reloaded after each successful web login to reset the page.
        /// </summary>
        String _accountUrl;
        
       
        /// <summary>
        /// The order matters: InitUserData sets _firstInstall and the channel values before
        /// Window_Loaded requests the model list, and resizeWindow adjusts BdBrowser before the
        /// browser overlay is built on it.
        /// </summary>
        public MainWindow_norvefen()
        {
            InitializeComponent();

            Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;

            _serverInstance = ServerController.Instance;

            _SDKController = SDKController.Instance;

            bgWorker = new BackgroundWorker();

            _dispatcherTimer = new DispatcherTimer();

            // Setting Enabled and then calling Stop leaves the timer wired but stopped;
            // ShowQuickProgress starts it when a download begins.
            _progresTimer = new System.Windows.Forms.Timer();

            _progresTimer.Tick += new EventHandler(HandleProgressTime);

            _progresTimer.Interval = _interval;

            _progresTimer.Enabled = true;

            _progresTimer.Stop();

            // 获取命令行参数

            _arguments = Environment.GetCommandLineArgs();

            resizeWindow();

            WebBrowserOverlay webBrowserOverlay = new WebBrowserOverlay(BdBrowser, WebLoginSuccess);
            _webLoginBrowser = webBrowserOverlay.WebBrowser;
            // Default login address. A non-empty AccountUrl in param.ini replaces it, and any
            // failure to read the ini keeps the default.
            _accountUrl = "http://account.example/client";
            try {
            String accountUrl = IniFileUtils.ReadContentValue("InstallParam", "AccountUrl", Utils.getRootPath() + "param.ini");
            if (accountUrl != null && accountUrl.Length > 0 )
            {
                _accountUrl = accountUrl;
            }
            }catch(Exception x)
            {
            }
            _webLoginBrowser.Navigate(new Uri(_accountUrl));
            InitUI();

            InitUserData();

        }

        /// <summary>
        /// Shows the message and stack trace of any exception escaping the UI dispatcher. e.Handled
        /// is left false, so WPF's default handling still follows the dialog.
        /// </summary>
        private void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.Message + "\r\n" + e.Exception.StackTrace, "系统信息launcher");
        }
        private void InitUI()
        {
            MainLayer.Visibility = System.Windows.Visibility.Visible;
            // Local timer firing every 60 000 ms to call TimerCheck; only the Tick subscription
            // refers to it after this method returns.
            System.Windows.Forms.Timer _timerKillProcess = new System.Windows.Forms.Timer();

            _timerKillProcess.Tick += new EventHandler(TimerCheck);

            _timerKillProcess.Interval = 1000 * 60;

            _timerKillProcess.Enabled = true;

            _timerKillProcess.Start();

            InitEffect();
        }

        private void InitEffect()
        {

        }

        /// <summary>
        /// The XML attributes take precedence over param.ini. Only when InstallName is absent are
        /// the four values read from the ini, copied onto the root and _firstInstall set.
        /// _firstInstall is set even if the ini read throws, and the document is not saved here.
        /// </summary>
        private void InitUserData()
        {
            _xmlDoc = new XmlDocument();

            try
            {
                // A missing or unreadable file leaves an empty document, and a root element is
                // then created below.
                if (File.Exists(Utils.getUserDataPath()))
                {
                    _xmlDoc.Load(Utils.getUserDataPath());
                }
            }
            catch (Exception e)
            {
            }
            _xmlRoot = _xmlDoc.DocumentElement;

            if (_xmlRoot == null)
            {
                _xmlRoot = _xmlDoc.CreateElement("UserData");

                _xmlDoc.AppendChild(_xmlRoot);

            }
            //install渠道参数
            string installName = string.Empty;

            string installCmd = string.Empty;

            string installNetbar = string.Empty;

            string installOpenFcm = string.Empty;

            if (_xmlRoot.HasAttribute("InstallName"))
            {

                installName = _xmlRoot.GetAttribute("InstallName");

                installCmd = _xmlRoot.GetAttribute("CMD");

                installNetbar = _xmlRoot.GetAttribute("Netbar");

                installOpenFcm = _xmlRoot.GetAttribute("openFcm");

            }
            else
            {
                try
                {
                    installName = IniFileUtils.ReadContentValue("InstallParam", "InstallName", Utils.getRootPath() + "param.ini");

                    installCmd = IniFileUtils.ReadContentValue("InstallParam", "CMD", Utils.getRootPath() + "param.ini");

                    installNetbar = IniFileUtils.ReadContentValue("InstallParam", "NETBAR", Utils.getRootPath() + "param.ini");

                    installOpenFcm = IniFileUtils.ReadContentValue("InstallParam", "openFcm", Utils.getRootPath() + "param.ini");

                    //记录到xml中

                    _xmlRoot.SetAttribute("InstallName", installName);

                    _xmlRoot.SetAttribute("CMD", installCmd);

                    _xmlRoot.SetAttribute("Netbar", installNetbar);

                    _xmlRoot.SetAttribute("openFcm", installOpenFcm);
                }
                catch (Exception e)
                {

                }
                _firstInstall = true;
            }

            // Any non-empty Netbar value marks a net-bar install. _isOpenFcm is set to true
            // whatever openFcm holds.
            _serverInstance._isNetbar = installNetbar != null && installNetbar.Length > 0;

            _serverInstance._isOpenFcm = true;

            // agent_id and place_id are set only when exactly two parameters come back; otherwise
            // they keep their previous values.
            List<string> paramList = Utils.GetInstallParams(installName, installCmd, 2);

            if (paramList.Count == 2)
            {
                _serverInstance.agent_id = paramList[0];

                _serverInstance.place_id = paramList[1];
            }
            // The MAC address is written to the root on every start and persisted whenever the
            // document is next saved.
            string macAddress = Utils.GetMacAddressByNetworkInformation();
            _xmlRoot.SetAttribute("MAC", macAddress);

            if (_xmlRoot.HasAttribute("LauncherVersion"))
            {
                String ver = _xmlRoot.GetAttribute("LauncherVersion");
            }
        }

        /// <summary>
        /// Lets the borderless window be dragged from any point. DragMove throws when the left
        /// button is not down, and that exception is swallowed.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch
            {

            }

        }

        private void TimerCheck(object myObject, EventArgs myEventArgs)
        {
            KillMuchGameProcesses();
        }

        /// <summary>
        /// Counts processes named after the selected game. When the count exceeds _clientMax, for
        /// example 4 &gt; 3, every matching process is killed, not just the extra ones. Runs each
        /// minute and on exit.
        /// </summary>
        private void KillMuchGameProcesses()
        {
            string gameName = _serverInstance.GetGameName(_serverInstance._selectGame);

            int processCount = Process.GetProcessesByName(gameName).Length;

            if (processCount > _clientMax)
            {
                foreach (Process p in Process.GetProcessesByName(gameName))
                {
                    p.Kill();
                }
            }
        }

        /// <summary>
        /// Answering Yes trims game clients, deletes the selected game's config file (a failed
        /// delete is ignored), then Shutdown and Environment.Exit(0) end the process. Answering No
        /// cancels the close.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("是否退出登陆器？", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                KillMuchGameProcesses();

                string gameConfigPath = Utils.getGameConfigPath(_serverInstance._selectGame);

                if (File.Exists(gameConfigPath))
                {
                    try
                    {
                        File.Delete(gameConfigPath);
                    }
                    catch (Exception se)
                    {

                    }
                }

                Application.Current.Shutdown();
                System.Environment.Exit(0);
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The document is saved before Close raises Window_Closing, so it is written even if the
        /// user then declines to exit.
        /// </summary>
        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            _xmlDoc.Save(Utils.getUserDataPath());
            this.Close();
        }

        private void Btn_Mini_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// Completion handler with the same parsing as RequestModelList. A non-200 status retries
        /// through the synchronous RequestModelList while the shared counter is below 3; otherwise
        /// it shows the WebException message.
        /// </summary>
        private void ModelListCallback(object asyObj, string respStr, int statusCode, WebException webEx)
        {
            if (statusCode == 200)
            {
                try
                {
                    // The body is passed through Utils.decodeServerInfo before JSON parsing; any
                    // parse error is swallowed and RefreshGame is not reached.
                    _serverInstance._modelList = JsonConvert.DeserializeObject<ModelList>(Utils.decodeServerInfo(respStr));
                    _serverInstance._modResVer = _serverInstance._modelList.resVer;

                    if (_xmlRoot.HasAttribute("LastSelectGame"))
                    {
                        _serverInstance._selectGame = _xmlRoot.GetAttribute("LastSelectGame");
                    }
                    else
                    {
                        // With no LastSelectGame saved, the first entry of modData becomes the
                        // selected game.
                        _serverInstance._selectGame = _serverInstance._modelList.modData[0].id;
                    }

                    _serverInstance.RefreshRealName(_serverInstance._selectGame);

                    // Marshals RefreshGame onto the UI thread, because it updates controls.
                    base.Dispatcher.Invoke(new Action(delegate
                    {
                        RefreshGame();

                    }));
                }
                catch (Exception e)
                {
                }
            }
            else
            {
                _retryModTims++;
                if (_retryModTims < 3)
                {
                    RequestModelList();
                }
                else
                {
                    System.Windows.MessageBox.Show(webEx.Message, "提示ModList");
                }

            }
        }

        /// <summary>
        /// Blocking request for the model list, run from Window_Loaded on the UI thread. Each
        /// failure increments _retryModTims and recurses, so with the counter at 0 there are three
        /// attempts at most: failures 1 and 2 retry, and the third shows respStr.
        /// </summary>
        public void RequestModelList()
        {
            bool isOK;

            string respStr;

            Command.HttpRequest(_serverInstance.GetModelURL(), out isOK, out respStr);

            if (isOK)
            {
                try
                {
                    _serverInstance._modelList = JsonConvert.DeserializeObject<ModelList>(Utils.decodeServerInfo(respStr));
                    _serverInstance._modResVer = _serverInstance._modelList.resVer;

                    if (_xmlRoot.HasAttribute("LastSelectGame"))
                    {
                        _serverInstance._selectGame = _xmlRoot.GetAttribute("LastSelectGame");
                    }
                    else
                    {
                        _serverInstance._selectGame = _serverInstance._modelList.modData[0].id;
                    }

                    _serverInstance.RefreshRealName(_serverInstance._selectGame);

                    base.Dispatcher.Invoke(new Action(delegate
                    {
                        RefreshGame();

                    }));
                }
                catch (Exception e)
                {
                }
            }
            else
            {
                try
                {
                    _retryModTims++;
                    if (_retryModTims < 3)
                    {
                        RequestModelList();
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(respStr, "提示ModListError");
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Runs in a fixed order: the version check, which may start a download; then the
        /// resolution index, which StartGame needs; then the asynchronous server-list request.
        /// </summary>
        private void RefreshGame()
        {
            //刷新游戏版本

            RequestGameVersion(_serverInstance._selectGame);

            InitResolution();

            RequestServerList(_serverInstance._selectGame);
        }

        /// <summary>
        /// An empty version URL skips the check. _needUpdate is recomputed only when a local
        /// version exists; otherwise it keeps its previous value. When either flag is set, the
        /// transfer starts at once without a click. Parse errors are swallowed.
        /// </summary>
        public void RequestGameVersion(string gameId)
        {
            string gameVersionUrl = _serverInstance.GetGameVersionUrl(gameId);

            if (gameVersionUrl == null || gameVersionUrl.Length < 1)
                return;

            bool isOK;

            string respStr;

            Command.HttpRequest(gameVersionUrl, out isOK, out respStr);

            if (isOK)
            {
                try
                {
                    _serverInstance._gameVersion = JsonConvert.DeserializeObject<GameVersion>(respStr);

                    _serverInstance._localGameVersion = Utils.getLocalGameVersion(_serverInstance._selectGame);

                    _needDownload = Command.CheckDownload(_serverInstance._selectGame);

                    if (_serverInstance._localGameVersion != null)
                    {

                        _needUpdate = Command.CheckUpdate(_serverInstance._localGameVersion.version, _serverInstance._gameVersion.version);

                    }

                    RefreshUpdatePanel();

                    if (_needDownload || _needUpdate)
                    {
                        DownloadOrStart();
                    }
                }
                catch (Exception e)
                {
                }
            }
            else
            {
                System.Windows.MessageBox.Show(respStr, "提示GameVersion");
            }
        }

        /// <summary>
        /// Called after a successful unzip. It writes the local version file, reads it back for the
        /// selected game, recomputes both flags, refreshes the panel and then tries StartGame
        /// without showing tips.
        /// </summary>
        public void RequestLocalVersion(string gameId)
        {
            Command.WriteLocalVersion(gameId);

            _serverInstance._localGameVersion = Utils.getLocalGameVersion(_serverInstance._selectGame);

            _needUpdate = Command.CheckUpdate(_serverInstance._localGameVersion.version, _serverInstance._gameVersion.version);

            _needDownload = Command.CheckDownload(_serverInstance._selectGame);

            RefreshUpdatePanel();



            StartGame();
        }

        /// <summary>
        /// Parses the server list, splits it into all and filtered lists, groups it and picks the
        /// default server. The selected server falls back from the last login to the newest shown
        /// server. On a first install it then dispatches StartGame.
        /// </summary>
        private void ServerListCallback(object asyObj, string respStr, int statusCode, WebException webEx)
        {
            if (statusCode == 200)
            {
                try
                {
                    // Ensures the per-game XML element exists, because LastLoginServer is read
                    // from it below.
                    XmlElement selectGameElement = _xmlRoot.SelectSingleNode(_serverInstance._selectGame) as XmlElement;

                    if (selectGameElement == null)
                    {
                        selectGameElement = _xmlDoc.CreateElement(_serverInstance._selectGame);

                        _xmlRoot.AppendChild(selectGameElement);
                    }

                    _srvList = JsonConvert.DeserializeObject<SrvList>(Utils.decodeServerInfo(respStr));

                    _serverInstance._srvList = _srvList;

                    _filterSrvList.Clear();

                    _showSrvList.Clear();

                    _allSrvList.Clear();

                    // The client's own IP is fetched before the lists are split, so Command can
                    // apply the white and black list rules against it.
                    _serverInstance._selfIp = Command.RequestSelfIP(_serverInstance.GetClientIpUrl());

                    if (_firstInstall && !_isReport)
                    {
                        _SDKController.ReportData(1);
                        _isReport = true;
                    }

                    // A first install with no real role shows every server rather than the
                    // filtered set.
                    bool needShowAllServer = _firstInstall && !_serverInstance.IsRealHaveRole();

                    //获取保存的推荐服务器id
                    string recommentServerId;

                    JObject recommentData;

                    Command.GetRecommentServer(_srvList, out recommentServerId, out recommentData);

                    // Command.GetShowServerList below fills the recommended server and both lists.
                    // GetGroupData then groups _showSrvList using _serverShowCount, 200 servers
                    // per group.
                    _recommentSrvInfo = null;

                    //分离出所有服务器列表和符合白名单/黑名单服务器列表
                    Command.GetShowServerList(_srvList, needShowAllServer, recommentServerId, recommentData,
                        out _recommentSrvInfo, out _allSrvList, out _filterSrvList);

                    //获取当前服务器列表（所有服务器列表或者符合白名单/黑名单服务器列表）
                    _showSrvList = _serverInstance._isWhiteIp ? _allSrvList : _filterSrvList;

                    //生成区服分组数据
                    _groupList = Command.GetGroupData(_showSrvList, _srvList, _serverShowCount);

                    _selectServer = null;

                    _curSrvInfo = null;

                    _lastLoginSrvInfo = null;

                    if (selectGameElement.HasAttribute("LastLoginServer"))
                    {
                        _selectServer = selectGameElement.GetAttribute("LastLoginServer");

                        // The saved server counts only if it is still present in the shown list;
                        // otherwise _curSrvInfo becomes null and the newest-server rule below
                        // applies.
                        SrvInfo curSrvInfo = Command.GetSrvInfoById(_selectServer, _showSrvList);

                        //当前选中服务器默认上次登录服务器

                        _curSrvInfo = curSrvInfo;

                        _lastLoginSrvInfo = curSrvInfo;
                    }

                    //获取最新开启的服务器作为默认选中服务器
                    if (_curSrvInfo == null && _showSrvList.Count > 0)
                    {
                        // The last entry is taken as the newest. With five shown servers and no
                        // usable last login, index 4 is selected.
                        SrvInfo newestSrv = _showSrvList[_showSrvList.Count - 1];

                        if (newestSrv != null)
                        {
                            _selectServer = newestSrv.srvid;
                            _curSrvInfo = newestSrv;
                        }
                    }

                    //如果无推荐服务器

                    if (_showSrvList != null && _showSrvList.Count > 0 && _recommentSrvInfo == null)
                    {
                        // With no recommendation, the newest shown server is used as the
                        // recommended one too.
                        _recommentSrvInfo = _showSrvList[_showSrvList.Count - 1];
                    }

                    // Published on the shared instance so StartGame writes this id into
                    // LastLoginServer and the game config.
                    _serverInstance._selectServerId = _selectServer;

                    if (_firstInstall)
                    {
                        base.Dispatcher.Invoke(new MainWindow_norvefen.OnStartGame(StartGameBegin), new object[0]);
                    }

                }
                catch (Exception e)
                {
                }
            }
            else
            {
                // On failure the message is shown only when no server list is loaded yet; a failed
                // refresh keeps the old lists quietly.
                if (_allSrvList == null || _allSrvList.Count == 0)
                {
                    System.Windows.MessageBox.Show(webEx.Message, "提示ServerList");
                }
            }
        }

        /// <summary>
        /// Fire-and-forget GET; all processing happens in ServerListCallback.
        /// </summary>
        public void RequestServerList(string gameId)
        {

            Command.HttpAsyncRequest(_serverInstance.GetServerListURL(gameId), "GET", ServerListCallback);
        }

        /// <summary>
        /// Parameterless wrapper matching OnStartGame, so ServerListCallback can dispatch StartGame
        /// with default arguments.
        /// </summary>
        public void StartGameBegin()
        {
            StartGame();
        }


        /// <summary>
        /// Callback signatures handed to Command for the download and unzip stages and to the
        /// browser overlay for login.
        /// </summary>
        public delegate void OnDownloadBegin(long value);

        public delegate void ProgressBarSetter(long value);

        public delegate void DownloadCompletedAction(string filePath, string gamePath, string gameId);

        public delegate void OnStartGame();

        public delegate void OnWebLoginSuccess(String str);

        public void DownloadHttpFile(string http_url, string filePath, string gamePath, string gameId)
        {
            // Only one download at a time. The flag is cleared in UZipSuccess, or in DownloadFailed
            // when the download or the unzip fails.
            if (_downloading)
            {
                System.Windows.MessageBox.Show("正在下载，请稍后", "提示");

                return;
            }
            _downloading = true;

            // The target directory is created first, so Command can write the temporary archive
            // there.
            string docPath = System.IO.Path.GetDirectoryName(filePath);
            if (!Directory.Exists(docPath))
            {
                Directory.CreateDirectory(docPath);
            }

            // Every running client of the game is killed before its files are overwritten,
            // regardless of the client limit.
            foreach (Process p in Process.GetProcessesByName(_serverInstance.GetGameName(gameId)))
            {
                p.Kill();
            }
            Command.DownloadHttpFile(http_url, _firstInstall, UpdateProgress,
                filePath, gamePath, gameId, this,
                DownloadBegin,
                SetProgressBar,
                DownloadCompletedHandler,
                DownloadFailed);
        }

        /// <summary>
        /// value is the total size reported by Command; UpdateProgress takes it as its maximum, and
        /// SetProgressBar then reports received amounts against it.
        /// </summary>
        public void DownloadBegin(long value)
        {
            ShowQuickProgress();

            if (!_firstInstall)
            {
                UpdateProgress.Value = 0;
            }

            UpdateProgress.Maximum = value;
        }

        /// <summary>
        /// The received amount is scaled with integer math before conversion: with a maximum of
        /// 1000 and value 500, progressValue = 450 and percent = ceil(45) = 45; value 7 gives 630 /
        /// 100 = 6. Outside a first install the progress window is closed instead of updated.
        /// </summary>
        public void SetProgressBar(long value)
        {
            double progressValue = value * _downloadPercent / 100;

            if (!_firstInstall)
            {
                UpdateProgress.Value = progressValue;
            }

            double percent = Math.Ceiling((progressValue / UpdateProgress.Maximum * 100));

            try
            {
                if (!_firstInstall && progressWindow != null)
                {
                    progressWindow.Close();
                    progressWindow = null;
                }
                if (progressWindow != null)
                {
                    progressWindow.Value = percent;
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Each 20 ms tick advances QuickProgress by _step, wrapping to 0 past 100. During the
        /// transfer it only accumulates _downloadTime. While unzipping, it moves UpdateProgress and
        /// the progress window toward full at a pace derived from the transfer time.
        /// </summary>
        public void HandleProgressTime(object myObject, EventArgs myEventArgs)
        {
            double quickProgressValue = QuickProgress.Value;

            if (quickProgressValue <= 0)
            {
                Random rd = new Random();
                _step = rd.Next(1, 3);
            }

            double tempValue = quickProgressValue + _step;
            if (tempValue > 100)
            {
                tempValue = 0;
            }
            if (!_firstInstall)
            {
                QuickProgress.Value = tempValue;
            }

            if (_uZiping)
            {
                // Remaining share times 3 times tick over transfer time: 10 * 3 * 20 / 6000 ms =
                // 0.1 per tick, which fills the 10 points in 100 ticks (2 s), a third of the
                // transfer time. If _downloadTime is 0 the step is infinite and the 98 cap blocks
                // any change.
                double unzipStep = (100 - _downloadPercent) * 3d * _interval / _downloadTime;

                double unzipNextValue = Math.Min(UpdateProgress.Value + unzipStep, 100);

                // Capped at 98 so the bar never looks finished until RefreshUpdatePanel sets it to
                // 100 after the unzip.
                if (unzipNextValue <= 98 && !_firstInstall)
                {
                    UpdateProgress.Value = unzipNextValue;
                }

                try
                {
                    if (!_firstInstall && progressWindow != null)
                    {
                        progressWindow.Close();
                        progressWindow = null;
                    }
                    if (progressWindow != null)
                    {
                        unzipNextValue = Math.Min(progressWindow.Value + unzipStep, 100);

                        if (unzipNextValue <= 98)
                        {
                            progressWindow.Value = unzipNextValue;
                        }
                    }
                }
                catch
                {
                }
            }
            else
            {
                _downloadTime += _interval;
            }
        }

        /// <summary>
        /// Stop followed by Start restarts the tick timing, and _downloadTime is reset so the unzip
        /// pace reflects only this transfer.
        /// </summary>
        private void ShowQuickProgress()
        {
            if (!_firstInstall)
            {
                QuickProgress.Value = 0;
            }
            _downloadTime = 0;

            _progresTimer.Stop();

            _progresTimer.Start();
        }

        /// <summary>
        /// From here UpdateProgress counts in percent rather than bytes: the maximum becomes 100,
        /// the bar jumps to the 90 % download share, and unzip mode begins until one of the two
        /// callbacks fires.
        /// </summary>
        public void DownloadCompletedHandler(string filePath, string gamePath, string gameId)
        {

            UpdateProgress.Maximum = 100;

            if (!_firstInstall)
            {
                UpdateProgress.Value = _downloadPercent;
            }

            _uZiping = true;

            Command.UnzipFile(filePath, gamePath, gameId, this, UZipSuccess, DownloadFailed);
        }

        /// <summary>
        /// Shared failure path for the download and the unzip. Clearing _downloading lets a new
        /// download start; the bars stay where they stopped.
        /// </summary>
        private void DownloadFailed()
        {
            _uZiping = false;
            _downloading = false;
            _progresTimer.Stop();
        }

        delegate void UZipSuccessDelegeate(string gameId);

        /// <summary>
        /// The window is shown again because StartGame hid it for the first-install progress
        /// dialog. RequestLocalVersion then refreshes the version and may start the game.
        /// </summary>
        private void UZipSuccess(string gameId)
        {
            _uZiping = false;
            _downloading = false;
            Show();

            if (progressWindow != null)
            {
                try
                {
                    progressWindow.Close();
                    progressWindow = null;
                    this.WindowState = System.Windows.WindowState.Minimized;
                }
                catch (Exception e)
                {

                }
            }
            RequestLocalVersion(gameId);
            _downloadTime = 0;
            _progresTimer.Stop();
            if (_firstInstall)
            {
                _SDKController.ReportData(2);
            }
        }

        /// <summary>
        /// Returns an empty string when the game may start. The checks are not exclusive: outside a
        /// first install, later checks overwrite earlier messages, so a missing executable wins
        /// over a pending update or a missing login.
        /// </summary>
        private string CheckStartGame()
        {
            string warnMsg = "";
            string gameName = _serverInstance.GetGameName(_serverInstance._selectGame);

            if (_serverInstance._selectGame.Length < 1)
            {
                warnMsg = "请选择游戏";
            }
            else if (Process.GetProcessesByName(gameName).Length >= _clientMax)
            {
                warnMsg = "最多只能运行3个游戏客户端";
            }
            else if (!_SDKController.CheckToken())
            {
                warnMsg = "请先登陆";
            }

            if (!_firstInstall)
            {
                if (_serverInstance.CheckGameUpdate(_serverInstance._selectGame))
                {
                    warnMsg = "请先更新游戏";
                }
                if (!File.Exists(Utils.getGameStartPath(_serverInstance._selectGame, gameName)))
                {
                    warnMsg = "请先下载游戏";
                }
            }
            return warnMsg;
        }

        /// <summary>
        /// Validates, and on a first install with work pending shows the progress dialog instead.
        /// Otherwise it saves the last server and resolution, writes the game config JSON, launches
        /// the executable and minimizes the window. Only a successful launch clears _firstInstall.
        /// </summary>
        private void StartGame(bool showTips = false)
        {
            string gameName = _serverInstance.GetGameName(_serverInstance._selectGame);

            string filePath = Utils.getGameStartPath(_serverInstance._selectGame, gameName);

            // 检查启动游戏
            string warnMsg = CheckStartGame();

            if (warnMsg.Length > 0)
            {
                // Only WebLoginSuccess passes true, and only outside a first install; the
                // automatic calls fail silently.
                if (showTips)
                {
                    System.Windows.MessageBox.Show(warnMsg, "提示");
                }

                return;
            }

            if (_firstInstall)
            {
                if (_needDownload || _needUpdate)
                {
                    if (progressWindow == null)
                    {
                        progressWindow = new ProgressWindow_norvefen();
                        progressWindow.Owner = this;
                        // The main window is hidden, and ShowDialog blocks here until the progress
                        // window is closed by the progress or unzip handlers.
                        this.Hide();
                        progressWindow.ShowDialog();
                    }
                    try
                    {
                        this.WindowState = System.Windows.WindowState.Minimized;
                    }
                    catch (Exception e)
                    {

                    }
                    return;
                }
            }

            // _resolutionIndex is 1-based, as set by InitResolution: index 1 reads table entry 0.
            string resolution = Utils.getResolutionTable()[_serverInstance._resolutionIndex - 1];

            XmlElement selectGameElement = _xmlRoot.SelectSingleNode(_serverInstance._selectGame) as XmlElement;

            if (selectGameElement == null)
            {
                selectGameElement = _xmlDoc.CreateElement(_serverInstance._selectGame);

                _xmlRoot.AppendChild(selectGameElement);
            }

            selectGameElement.SetAttribute("LastLoginServer", _serverInstance._selectServerId);

            selectGameElement.SetAttribute("Resolution", resolution);

            _startGame = gameName;

            try
            {
                _xmlDoc.Save(Utils.getUserDataPath());
            }
            catch (Exception e)
            {

            }
            // The real-name value from the web login takes precedence; the SDK's fcm value is used
            // only when it is empty.
            String fcm = (_SDKController._realName != null && _SDKController._realName.Length > 0) ? _SDKController._realName : _SDKController._fcm;
            JObject gameConfigObj = new JObject();

            gameConfigObj["oper_mode"] = "2";

            gameConfigObj["gameId"] = _serverInstance._selectGame;

            gameConfigObj["serverId"] = _serverInstance._selectServerId;

            gameConfigObj["resolution"] = resolution;

            gameConfigObj["whitelist"] = _serverInstance._isWhiteIp ? "1" : "0";

            gameConfigObj["modlist"] = _serverInstance._url_modInfo;

            gameConfigObj["channelID"] = _serverInstance._channelId;

            gameConfigObj["token"] = _SDKController._token;

            gameConfigObj["uid"] = _SDKController._uid;

            gameConfigObj["agent_id"] = _serverInstance.agent_id;

            gameConfigObj["place_id"] = _serverInstance.place_id;

            gameConfigObj["gid"] = _SDKController.GetGid();

            gameConfigObj["sessionid"] = _SDKController._sessionid;
            gameConfigObj["quickSDK"] = "1";
            gameConfigObj["quickSubject"] = Command.GetSDKSubject();
            gameConfigObj["username"] = _SDKController._uname;
            gameConfigObj["uuid"] = Utils.GetUUID();
            gameConfigObj["openid"] = _SDKController._openid;
            gameConfigObj["realName"] = fcm;
            gameConfigObj["age"] = _SDKController._age;
            gameConfigObj["bindPhone"] = _SDKController._bindPhone;
            try
            {
                Utils.saveGameConfig(gameConfigObj);
            }
            catch (Exception e)
            {

            }
            // The executable gets no command-line arguments; it reads its launch parameters from
            // the saved config instead.
            string[] args = new string[] { };

            try
            {
                Command.StartProcess(filePath, args);
            }
            catch (Exception e)
            {
                // A launch failure returns before _firstInstall is cleared and before the window
                // is minimized.
                System.Windows.MessageBox.Show(e.Message, "提示");
                return;
            }
            try
            {
                if (_firstInstall)
                {
                    _SDKController.ReportData(5);
                }
            }
            catch (Exception e)
            {

            }



            if (progressWindow != null)
            {
                try
                {
                    progressWindow.Close();
                    progressWindow = null;
                }
                catch (Exception e)
                {

                }
            }
            try
            {
                this.WindowState = System.Windows.WindowState.Minimized;
            }
            catch (Exception e)
            {

            }
            // Cleared only after the game is started, so an early return keeps first-install
            // behaviour.
            _firstInstall = false;

        }

        /// <summary>
        /// A full download takes precedence over an update; with neither pending the game starts.
        /// The full archive is written as "&lt;game id&gt;.zip.tmp" under the game directory.
        /// </summary>
        private void DownloadOrStart()
        {
            if (_needDownload)
            {
                string http_url = _serverInstance.GetGameUrl(_serverInstance._selectGame);

                string temp_filePath = Utils.getGamePath() + _serverInstance._selectGame + ".zip.tmp";

                string gamePath = Utils.getGameFilePath(_serverInstance._selectGame);

                // Command.RenameFontFile is called before the full download is started.
                Command.RenameFontFile(_serverInstance._selectGame);

                DownloadHttpFile(http_url, temp_filePath, gamePath, _serverInstance._selectGame);

                return;
            }

            if (_needUpdate)
            {
                string http_url = _serverInstance.GetUpdateUrl(_serverInstance._selectGame);

                string filePath = _serverInstance.GetUpdatePath(_serverInstance._selectGame);

                string gamePath = Utils.getGameFilePath(_serverInstance._selectGame);

                DownloadHttpFile(http_url, filePath, gamePath, _serverInstance._selectGame);

                return;
            }
            StartGame();
        }

        private void Btn_Start_Click(object sender, RoutedEventArgs e)
        {
            DownloadOrStart();
        }


        /// <summary>
        /// Forces a full download of the selected game whatever the version flags say. For
        /// directory name "abc" it fetches winURL + "abc.zip" into "abc.zip.tmp"; a download
        /// already in progress is refused by DownloadHttpFile.
        /// </summary>
        private void Btn_Download_Click(object sender, RoutedEventArgs e)
        {
            string currentGame = _serverInstance._selectGame;
            ModelData modelItem = _serverInstance.GetModelDataByGame(currentGame);
            if (modelItem == null)
            {
                return;
            }
            string shortPath = Utils.GetGameDirectoryName(currentGame) + ".zip";

            string tempShortPath = shortPath + ".tmp";

            string url = modelItem.winURL + shortPath;

            string docPath = Utils.getGamePath();

            if (!Directory.Exists(docPath))
            {
                Directory.CreateDirectory(docPath);
            }

            string temp_filePath = docPath + tempShortPath;

            DownloadHttpFile(url, temp_filePath, Utils.getGameFilePath(currentGame), currentGame);
        }




        /// <summary>
        /// Both bars are reset to full. The version text changes only outside a first install, with
        /// a pending download taking precedence over an update.
        /// </summary>
        private void RefreshUpdatePanel()
        {
            QuickProgress.Minimum = 0;
            QuickProgress.Maximum = 100;
            QuickProgress.Value = 100;

            UpdateProgress.Value = 100;
            UpdateProgress.Minimum = 0;
            UpdateProgress.Maximum = 100;
            if (!_firstInstall)
            {
                if (_needDownload)
                {
                    VersionText.Content = "需要下载游戏";
                }
                else if (_needUpdate)
                {
                    VersionText.Content = "需要更新游戏";
                }
                else
                {
                    VersionText.Content = "当前已是最新版本";
                }
            }

        }

        /// <summary>
        /// Divides the XAML sizes by the DPI ratio so the window keeps its physical size: at ratio
        /// 1.5 a width of 900 becomes 600. The minimum height stacks both areas plus 50.
        /// </summary>
        private void resizeWindow()
        {
            double dpiRatioX = Utils.GetDpiRatioX(this);
            double dpiRatioY = Utils.GetDpiRatioY(this);
            this.Width = this.Width / dpiRatioX;
            this.Height = this.Height / dpiRatioY;

            BdBrowser.Width = BdBrowser.Width / dpiRatioX;
            BdBrowser.Height = BdBrowser.Height / dpiRatioY;
            viewBox.Width = viewBox.Width / dpiRatioX;
            viewBox.Height = viewBox.Height / dpiRatioY;

            this.MinWidth = Math.Max(BdBrowser.Width, viewBox.Width);
            this.MinHeight = viewBox.Height + BdBrowser.Height + 50;
        }

        /// <summary>
        /// Callback given to ResolutionWindow; it redisplays the shared resolution index after a
        /// choice is made.
        /// </summary>
        private void ResolutionSuccess()
        {
            RefreshResolution();
        }

        delegate void ResolutionDel();

        private void Btn_Resolution_Click(object sender, RoutedEventArgs e)
        {
            ResolutionWindow resolutionWin = new ResolutionWindow(ResolutionSuccess);
            resolutionWin.Owner = this;
            resolutionWin.ShowDialog();
        }

        /// <summary>
        /// The saved resolution string is matched against the table to give a 1-based index; a
        /// match at entry 2 gives 3. Without a match the current index stays, falling back to the
        /// default when it is below 1, and Math.Max keeps it at least 1.
        /// </summary>
        private void InitResolution()
        {
            XmlElement selectGameElement = _xmlRoot.SelectSingleNode(_serverInstance._selectGame) as XmlElement;

            if (selectGameElement == null)
            {

                selectGameElement = _xmlDoc.CreateElement(_serverInstance._selectGame);

                _xmlRoot.AppendChild(selectGameElement);
            }

            int resolutionIndex = _serverInstance._resolutionIndex;

            string[] resolutionTable = Utils.getResolutionTable();

            if (selectGameElement.HasAttribute("Resolution"))
            {
                string resolution = selectGameElement.GetAttribute("Resolution");
                for (int i = 0; i < resolutionTable.Length; i++)
                {
                    if (resolutionTable[i] == resolution)
                    {
                        resolutionIndex = i + 1;
                        break;
                    }
                }
            }

            if (resolutionIndex < 1)
            {
                resolutionIndex = Utils.GetDefaultResolutionIndex();
            }

            resolutionIndex = Math.Max(resolutionIndex, 1);

            _serverInstance._resolutionIndex = resolutionIndex;

            RefreshResolution();
        }

        /// <summary>
        /// Looks up the label text with the same 1-based index used by StartGame.
        /// </summary>
        private void RefreshResolution()
        {

            string resolutionStr = Utils.getResolutionTable()[_serverInstance._resolutionIndex - 1];

            ResolutionText.Content = resolutionStr;
        }

        private void TextMouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Hand;
        }

        private void TextMouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Already on the UI thread, so Invoke runs the blocking RequestModelList at once. On a
        /// first install it reports 1 and sets _isReport, so ServerListCallback does not report it
        /// again.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            base.Dispatcher.Invoke(new System.Action(() =>
            {
                RequestModelList();
                if (_firstInstall)
                {
                    _SDKController.ReportData(1);
                    _isReport = true;
                    _SDKController.SDKReportData("2");
                }


            }));
        }
        
        /// <summary>
        /// Receives the login JSON from the browser overlay. A missing token is replaced with a
        /// random token built from uid. The is_adult value takes precedence over fcm as the real
        /// name, and a returned server overrides the selected server. Parse errors are swallowed.
        /// </summary>
        public void WebLoginSuccess(String str)
        {
            try
            {
                JObject jsonObj = JObject.Parse(str);
                String uid = jsonObj.Value<String>("uid");
                String token = jsonObj.Value<String>("token");
                String isAdult = jsonObj.Value<String>("is_adult");
                String fcm = jsonObj.Value<String>("fcm");
                String age = jsonObj.Value<String>("age");
                String server = jsonObj.Value<String>("server");
                String uname = jsonObj.Value<String>("username");
                if (token == null)
                {
                    token = Utils.GetRandomToken(uid);
                }
                if (uid != null && token != null)
                {
                    String realName = isAdult != null && isAdult.Length > 0 ? isAdult : fcm;
                    _SDKController._uid = uid;
                    _SDKController._token = token;
                    _SDKController._realName = realName;
                    _SDKController._age = age;
                    _SDKController._uname = uname;
                    if (server != null)
                    {
                        _serverInstance._selectServerId = server;
                    }
                    // The game starts right after login; the login page is then reloaded so the
                    // next account can sign in.
                    StartGame(!_firstInstall);
                    _webLoginBrowser.Navigate(new Uri(_accountUrl));
                }
            }catch(Exception e)
            {
            }
        }
    }
}
