using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace VelleLio
{
    /// <summary>
    /// The launcher's shared state: the channel, the game list and the selected game, the server
    /// list and the selected server, and the flags that the windows and the SDK read.
    /// </summary>
    public class ServerController
    {
        private static ServerController instance = new ServerController();

        public static ServerController Instance
        {
            get
            {
                return instance;
            }
        }

        public String _channelId = Define.channelId[Define.SDK_ID];
        public String agent_id;
        public String place_id;
        public String _selectGame = "";
        public String _selectServerId;
        /// <summary>
        /// One-based index into Utils.getResolutionTable().
        /// </summary>
        public int _resolutionIndex;
        public ModelList _modelList;
        public String _modResVer;
        public GameVersion _gameVersion;
        public GameVersion _localGameVersion;
        public SrvList _srvList;
        public Boolean _isNetbar;
        public Boolean _isOpenFcm;
        public Boolean _isWhiteIp;
        public Boolean _needRealName;
        public String _selfIp;
        public String _url_modInfo;
        private long _regTime;

        /// <summary>
        /// The game list address of this channel; it is also kept for the game's config.json.
        /// </summary>
        public String GetModelURL()
        {
            this._url_modInfo = Define.url_mod[Define.SDK_ID].Replace("%s", this._channelId);
            return this._url_modInfo;
        }

        /// <summary>
        /// The game of that id in the game list, null when there is none.
        /// </summary>
        public ModelData GetModelDataByGame(String gameId)
        {
            if (this._modelList == null || this._modelList.modData == null)
            {
                return null;
            }
            return this._modelList.modData.FirstOrDefault(model => model.id == gameId);
        }

        /// <summary>
        /// A value of the game's entry, "" for an unknown game or a missing value.
        /// </summary>
        private String GetModelValue(String gameId, Func<ModelData, String> getter)
        {
            ModelData model = GetModelDataByGame(gameId);
            String value = model == null ? null : getter(model);
            return value == null ? "" : value;
        }

        public String GetGameName(String gameId)
        {
            return GetModelValue(gameId, model => model.gameName);
        }

        public String GetOperid(String gameId)
        {
            return GetModelValue(gameId, model => model.operid);
        }

        public String GetGid(String gameId)
        {
            return GetModelValue(gameId, model => model.gid);
        }

        public String GetServerListURL(String gameId)
        {
            return GetModelValue(gameId, model => model.srvlist);
        }

        public String GetForgetUrl(String gameId)
        {
            return GetModelValue(gameId, model => model.pwd);
        }

        public String GetAgreementUrl(String gameId)
        {
            return GetModelValue(gameId, model => model.agreement);
        }

        public String GetGameVersionUrl(String gameId)
        {
            return GetModelValue(gameId, model => model.winURL + "version.json");
        }

        public String GetGameUrl(String gameId)
        {
            return GetModelValue(gameId, model => model.winURL + gameId + ".zip");
        }

        /// <summary>
        /// The update package of the server's version.
        /// </summary>
        public String GetUpdateUrl(String gameId)
        {
            return GetModelValue(gameId, model => model.winURL + gameId + "_" + this._gameVersion.version + ".zip");
        }

        public String GetUpdatePath(String gameId)
        {
            return Utils.getGamePath() + gameId + "_update.zip.tmp";
        }

        /// <summary>
        /// A value of the server list's custom block, null when there is none.
        /// </summary>
        private String GetCustomValue(String key)
        {
            if (this._srvList == null || this._srvList.custom == null)
            {
                return null;
            }
            return this._srvList.custom.Value<String>(key);
        }

        public String GetClientIpUrl()
        {
            return GetCustomValue("clientIPUrl");
        }

        public String GetMacUrl()
        {
            return GetCustomValue("macUrl");
        }

        /// <summary>
        /// Registration asks for name and ID card when the game's realName is "1".
        /// </summary>
        public void RefreshRealName(String gameId)
        {
            this._needRealName = GetModelValue(gameId, model => model.realName) == "1";
        }

        public Boolean CheckGameUpdate(String gameId)
        {
            GameVersion localVersion = Utils.getLocalGameVersion(gameId);
            return Command.CheckUpdate(localVersion == null ? null : localVersion.version,
                this._gameVersion == null ? null : this._gameVersion.version);
        }

        /// <summary>
        /// Whether the signed-in player has a role on this game's servers. False without a
        /// signed-in uid, without a role address, or when the request fails.
        /// </summary>
        public Boolean IsRealHaveRole()
        {
            String uid = SDKController.Instance._uid;
            String roleUrl = GetCustomValue("roleinfoUrl");
            if (uid == null || uid.Length < 1 || roleUrl == null || roleUrl.Length < 1)
            {
                return false;
            }
            Boolean isOK;
            String respStr;
            Command.HttpRequest(roleUrl + "?uid=" + Uri.EscapeDataString(uid), out isOK, out respStr);
            try
            {
                return isOK && JArray.Parse(respStr).Count > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void ResetSelectGame()
        {
            this._selectGame = "";
        }

        public void SaveRegTime(long regTime)
        {
            this._regTime = regTime;
        }
    }
}
