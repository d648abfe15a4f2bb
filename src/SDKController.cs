/*
 * Singleton that holds the signed-in user's session fields and sends account requests to the
 * server. RequestRegist, RequestLogin, RequestBindCard and RequestPlaceAccount share one pattern.
 * They collect parameters from ServerController.Instance and the selected game into a dictionary,
 * build a query, and stop if Command.GetErrorStr reports anything. They append an MD5 sign and
 * POST to Command.GetSDKUrl() plus an endpoint. On a reply whose first element has status "0", its
 * data fills the session fields that CheckToken tests and Logout partly clears. When _sdkID is 1,
 * several calls go to NorveFenSDK.Instance instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Newtonsoft.Json.Linq;

namespace VelleLio
{
    public class SDKController
    {
        /// <summary>
        /// Session state filled by RequestRegist, RequestLogin or CheckThirdLoginParams; Logout
        /// blanks _sessionid, _uid, _uname and _token but keeps _account and _password.
        /// </summary>
        public String _sessionid;
        public String _uid;
        public String _uname;
        public String _token;
        public String _account;
        public String _password;
        /// <summary>
        /// Read by CheckRealName and reset to false by Logout.
        /// </summary>
        public Boolean _realname;

        /// <summary>
        /// Further session details copied from server replies as strings; _realName holds the
        /// is_adult value and is separate from the Boolean _realname above.
        /// </summary>
        public String _openid;
        public String _nowTime;
        public String _regTime;
        public String _realName;
        public String _age;
        public String _bindPhone;
        public String _fcm;

        /// <summary>
        /// Created when the class is first used, so the constructor captures
        /// ServerController.Instance at that moment.
        /// </summary>
        private static SDKController instance = new SDKController();

        /// <summary>
        /// An SDK_ID of 0 is treated as 1, so the NorveFenSDK branches are taken by default.
        /// </summary>
        private int _sdkID = Define.SDK_ID == 0 ? 1 : Define.SDK_ID;
        /// <summary>
        /// Shared instance; the public constructor still permits other instances, each with its own
        /// independent session fields.
        /// </summary>
        public static SDKController Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// ServerController singleton supplying channel, agent, place, selected game and server
        /// values to every request.
        /// </summary>
        private ServerController _serverInstance;
        public SDKController()
        {
            this._serverInstance = ServerController.Instance;
            if (this._sdkID == 0)
            {
                this._sdkID = 1;
            }
        }

        /// <summary>
        /// Clears the identity fields, resets the game selection and saves a registration time of
        /// zero; _account, _password and details such as _fcm or _age are left as they were.
        /// </summary>
        public void Logout()
        {
            this._sessionid = "";
            this._uid = "";
            this._uname = "";
            this._token = "";
            this._realname = false;
            this._openid = "";
            this._serverInstance.ResetSelectGame();
            this._serverInstance.SaveRegTime(0);
        }

        /// <summary>
        /// A token counts as present only when it is non-null and non-empty, as left by a
        /// successful login, registration or third-party callback.
        /// </summary>
        public Boolean CheckToken()
        {
            if (this._token != null && this._token.Length > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For any SDK id other than 1 the call has no effect.
        /// </summary>
        public void GetPhoneCode(String phone)
        {
            if (this._sdkID == 1)
            {
                NorveFenSDK.Instance.GetPhoneCode(phone);
            }
        }

        enum THIRD_TYPE { QQ, WX };

        /// <summary>
        /// For other SDK ids, builds the link on _thirdUrl with login_type qq, mtype 351, channel
        /// from agent_id, from from place_id and pid from Utils.GetUUID, using an empty pid when
        /// that returns null.
        /// </summary>
        public String GetQQLoginUrl()
        {
            if (this._sdkID == 1)
            {
                return NorveFenSDK.Instance.GetQQLoginUrl();
            }
            else
            {
                String pid = Utils.GetUUID();
                return string.Format("{0}?appid={1}&login_type={2}&mtype={3}&channel={4}&from={5}&pid={6}",
                    _thirdUrl,
                    "YOUR_APP_ID",
                    "qq",
                    "351",
                    this._serverInstance.agent_id, this._serverInstance.place_id, pid == null ? "" : pid
                    );
            }
        }

        /// <summary>
        /// QQ callbacks are parsed by the shared CheckThirdLoginParams, which also stores the
        /// session values.
        /// </summary>
        public bool CheckQQLoginParams(string url)
        {
            return CheckThirdLoginParams(url);
        }

        /// <summary>
        /// Same link layout as GetQQLoginUrl, differing only in login_type wx.
        /// </summary>
        public String GetWXLoginUrl()
        {
            if (this._sdkID == 1)
            {
                return NorveFenSDK.Instance.GetWXLoginUrl();
            }
            else
            {
                String pid = Utils.GetUUID();
                return string.Format("{0}?appid={1}&login_type={2}&mtype={3}&channel={4}&from={5}&pid={6}",
                    _thirdUrl,
                    "YOUR_APP_ID",
                    "wx",
                    "351",
                    this._serverInstance.agent_id, this._serverInstance.place_id, pid == null ? "" : pid
                    );
            }
        }

        /// <summary>
        /// For the non-NorveFenSDK path, the link depends on the currently selected game.
        /// </summary>
        public String GetForgetUrl()
        {
            if (this._sdkID == 1)
            {
                return NorveFenSDK.Instance.GetForgetUrl();
            }
            else
            {
                return this._serverInstance.GetForgetUrl(this._serverInstance._selectGame);
            }
        }

        /// <summary>
        /// Thin wrapper over RequestPlaceAccount.
        /// </summary>
        public Boolean GetPlaceAccount()
        {
            return RequestPlaceAccount();
        }

        /// <summary>
        /// Reports the type with channel, MAC address, selected server, own IP, agent and place
        /// ids. The target is ServerController.GetMacUrl(), with a fixed stats address used when
        /// that is null or empty; nothing is returned to the caller.
        /// </summary>
        public void ReportData(int type)
        {
            String mac = Utils.GetMacAddressByNetworkInformation(false);
            String urlParam = String.Format("type={0}&platform={1}&mac={2}&serverid={3}&ip={4}&agentId={5}&placeId={6}",
                type,
                this._serverInstance._channelId,
                mac,
                this._serverInstance._selectServerId,
                this._serverInstance._selfIp,
                this._serverInstance.agent_id,
                this._serverInstance.place_id);
            String tempMacUrl = this._serverInstance.GetMacUrl() ;
            if (tempMacUrl == null || tempMacUrl.Length < 1)
            {
                tempMacUrl = "http://ht.stats.example/extapi?action=mac";
            }
            Utils.reportData(tempMacUrl, urlParam);
        }

        /// <summary>
        /// Only SDK id 1 forwards the report; other ids send nothing.
        /// </summary>
        public void SDKReportData(String type)
        {
            if (this._sdkID == 1)
            {
                NorveFenSDK.Instance.ReportData(type);
            }
        }

        public bool CheckRealName()
        {
            if (this._realname)
            {
                return true;
            }
            return false;
        }

        public void GoToRealName()
        {

        }

        /// <summary>
        /// SDK id 1 opens NorveFenSDK's agreement link; any other id opens the agreement URL
        /// configured for the selected game.
        /// </summary>
        public void GoAgreement()
        {
            if (this._sdkID == 1)
            {
                Utils.OpenUrl(NorveFenSDK.Instance.agreementUrl);
            }
            else
            {
                Utils.OpenUrl(this._serverInstance.GetAgreementUrl(this._serverInstance._selectGame));
            }
        }

        public void SetInstallNameToken(String nameToken)
        {
        }

        /// <summary>
        /// Only NorveFenSDK offers quick registration; other SDK ids always return false.
        /// </summary>
        public Boolean RequestQuickRegist(Window window, Delegate del)
        {
            if (this._sdkID == 1)
            {
                return NorveFenSDK.Instance.RequestQuickRegist(window, del);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Game id of the currently selected game; the requests add it as game_id only when it is
        /// non-empty.
        /// </summary>
        public String GetGid()
        {
            return this._serverInstance.GetGid(this._serverInstance._selectGame);
        }

        /// <summary>
        /// Public background list address and version string; GetBgUrl and GetBgVersion read them,
        /// so reassigning them changes what those return.
        /// </summary>
        public String bgUrl = "http://www.launcher.example/torvilix/wd_bg.json";
        public String bgVersion = "v1";
        public String GetBgUrl()
        {
            // Appends the current timestamp as v, so each fetch uses a distinct URL, e.g.
            // bgUrl?v=<timestamp>.
            return bgUrl + "?v=" + Utils.GetTimestamp();
        }

        public String GetBgVersion()
        {
            return bgVersion;
        }

        /// <summary>
        /// Reads account, password, phone, name, idCard, phoneCode and serverId as strings from
        /// data; a missing key gives null. Shows a message box and returns false on rejected
        /// characters, transport failure, a non-zero status or any exception during the request.
        /// </summary>
        public Boolean RequestRegist(JObject data)
        {
            String account = (String)data.GetValue("account");
            String password = (String)data.GetValue("password");
            String phone = (String)data.GetValue("phone");
            String name = (String)data.GetValue("name");
            String idCard = (String)data.GetValue("idCard");
            String phoneCode = (String)data.GetValue("phoneCode");
            String serverId = (String)data.GetValue("serverId");
            // Keys must stay unique, since Dictionary.Add throws on a duplicate and this code runs
            // before the try block.
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary.Add("platform", this._serverInstance._channelId);
            dictionary.Add("cpgameid", this._serverInstance.GetOperid(this._serverInstance._selectGame));
            dictionary.Add("subject", Command.GetSDKSubject());
            dictionary.Add("uname", account);
            dictionary.Add("pwd", password);
            String gameId = this.GetGid();
            if (gameId != null && gameId.Length > 0)
            {
                dictionary.Add("game_id", gameId);
            }
            if (serverId != null && serverId.Length > 0)
            {
                dictionary.Add("server_id", serverId);
            }
            // agent_id and place_id are added only when set; here place_id keeps its own key,
            // whereas RequestPlaceAccount and ReportLauncherData send it as site_id.
            if (this._serverInstance.agent_id != null && this._serverInstance.agent_id.Length > 0)
            {
                dictionary.Add("agent_id", this._serverInstance.agent_id);
            }
            if (this._serverInstance.place_id != null && this._serverInstance.place_id.Length > 0)
            {
                dictionary.Add("place_id", this._serverInstance.place_id);
            }

            // Real-name fields follow the server's requirement alone, whatever the SDK id.
            if (this._serverInstance._needRealName)
            {
                dictionary.Add("truename", name);
                dictionary.Add("id_card", idCard);
            }
            // Phone fields depend on needPhone, which also requires NorveFenSDK. The phone session
            // id comes from the earlier GetPhoneCode step.
            if (this.needPhone())
            {
                dictionary.Add("phone", phone);
                dictionary.Add("phpsessid", this.GetPhoneSessionId());
            }
            // The device UUID is added only when Utils.GetUUID yields a non-empty value.
            String uuid = Utils.GetUUID();
            if (uuid != null && uuid.Length > 0)
            {
                dictionary.Add("uuid", uuid);
            }
            String httpBody = Utils.BuildQuery(dictionary);
            // A non-empty result from Command.GetErrorStr is shown followed by 是特殊字符 (is a special
            // character), and no request is sent.
            String errStr = Command.GetErrorStr(httpBody);
            if (errStr != null && errStr.Length > 0)
            {
                MessageBox.Show(errStr + "是特殊字符", "提示");
                return false;
            }

            // The sign covers the exact query without the sign itself, so every parameter must be
            // added before this step and none after it.
            String sign = Utils.Md5(httpBody + Define.secret_key, true);
            httpBody = httpBody + "&sign=" + sign;
            byte[] postData = System.Text.Encoding.UTF8.GetBytes(httpBody);
            try
            {
                Boolean success;
                string resStr;
                // success and resStr come back as out parameters; on failure resStr itself is
                // shown as the error text.
                Command.HttpPost(Command.GetSDKUrl() + "reg", postData, out success, out resStr);
                if (success)
                {
                    // The reply is read as a JSON array whose first element carries status, msg
                    // and data; an empty array or a missing key throws and ends in the catch
                    // below.
                    JArray ja = Utils.GetHttpJson(resStr);
                    if (ja[0]["status"].ToString() == "0")
                    {
                        // data is parsed again as an object; registration does not set _nowTime,
                        // _regTime or _bindPhone, unlike RequestLogin.
                        JObject jobject = JObject.Parse(ja[0]["data"].ToString());
                        // The credentials the user entered are kept next to the token and ids the
                        // server returned.
                        this._account = account;
                        this._password = password;
                        this._token = jobject.Value<string>("token");
                        this._uid = jobject.Value<string>("uid");
                        this._uname = jobject.Value<string>("uname");
                        this._openid = jobject.Value<string>("openid");
                        this._realName = jobject.Value<string>("is_adult");
                        this._age = jobject.Value<string>("age");
                        this._fcm = jobject.Value<string>("fcm");
                        this._sessionid = jobject.Value<string>("sessionid");
                        return true;
                    }
                    else
                    {
                        // A non-zero status shows msg prefixed with 错误 (error) and falls through
                        // to return false.
                        MessageBox.Show(String.Format("错误 {0}", ja[0]["msg"].ToString()), "提示");
                    }
                }
                else
                {
                    MessageBox.Show(resStr, "提示");
                }
                return false;
            }
            catch (Exception e)
            {
                // Network and parsing exceptions reach the user only as their message text.
                MessageBox.Show(e.Message, "提示");
                return false;
            }
        }

        /// <summary>
        /// Same parameter, check and signing steps as RequestRegist without real-name or phone
        /// fields, posted to the login endpoint.
        /// </summary>
        public Boolean RequestLogin(JObject data)
        {
            String account = (String)data.GetValue("account");
            String password = (String)data.GetValue("password");
            String serverId = (String)data.GetValue("serverId");
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary.Add("platform", this._serverInstance._channelId);
            dictionary.Add("cpgameid", this._serverInstance.GetOperid(this._serverInstance._selectGame));
            dictionary.Add("subject", Command.GetSDKSubject());
            dictionary.Add("uname", account);
            dictionary.Add("pwd", password);
            String gameId = this.GetGid();
            if (gameId != null && gameId.Length > 0)
            {
                dictionary.Add("game_id", gameId);
            }
            if (serverId != null && serverId.Length > 0)
            {
                dictionary.Add("server_id", serverId);
            }
            if (this._serverInstance.agent_id != null && this._serverInstance.agent_id.Length > 0)
            {
                dictionary.Add("agent_id", this._serverInstance.agent_id);
            }
            if (this._serverInstance.place_id != null && this._serverInstance.place_id.Length > 0)
            {
                dictionary.Add("place_id", this._serverInstance.place_id);
            }
            String uuid = Utils.GetUUID();
            if (uuid != null && uuid.Length > 0)
            {
                dictionary.Add("uuid", uuid);
            }
            String httpBody = Utils.BuildQuery(dictionary);
            String errStr = Command.GetErrorStr(httpBody);
            if (errStr != null && errStr.Length > 0)
            {
                MessageBox.Show(errStr + "是特殊字符", "提示");
                return false;
            }

            String sign = Utils.Md5(httpBody + Define.secret_key, true);
            httpBody = httpBody + "&sign=" + sign;
            byte[] postData = System.Text.Encoding.UTF8.GetBytes(httpBody);
            try
            {
                Boolean success;
                String resStr;
                Command.HttpPost(Command.GetSDKUrl() + "login", postData, out success, out resStr);
                if (success)
                {
                    JArray ja = Utils.GetHttpJson(resStr);
                    if (ja[0]["status"].ToString() == "0")
                    {
                        // Besides the registration fields, a login also stores nowtime, reg_time
                        // and bindPhone.
                        JObject jobject = JObject.Parse(ja[0]["data"].ToString());
                        this._account = account;
                        this._password = password;
                        this._token = jobject.Value<string>("token");
                        this._uid = jobject.Value<string>("uid");
                        this._uname = jobject.Value<string>("uname");
                        this._openid = jobject.Value<string>("openid");
                        this._nowTime = jobject.Value<string>("nowtime");
                        this._regTime = jobject.Value<string>("reg_time");
                        this._realName = jobject.Value<string>("is_adult");
                        this._age = jobject.Value<string>("age");
                        this._bindPhone = jobject.Value<string>("bindPhone");
                        this._fcm = jobject.Value<string>("fcm");
                        this._sessionid = jobject.Value<string>("sessionid");
                        return true;
                    }
                    else
                    {
                        MessageBox.Show(String.Format("错误 {0}", ja[0]["msg"].ToString()), "提示");
                    }
                }
                else
                {
                    MessageBox.Show(resStr, "提示");
                }
                return false;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "提示");
                return false;
            }
        }
    
        /// <summary>
        /// Posts real-name data to bind_name; a successful reply changes only _fcm.
        /// </summary>
        public Boolean RequestBindCard(JObject data)
        {
            // userid and sessionid come from the caller's data, not from the stored _uid and
            // _sessionid, and these four values are added without emptiness checks.
            String userid = (String)data.GetValue("userid");
            String truename = (String)data.GetValue("truename");
            String id_card = (String)data.GetValue("id_card");
            String sessionid = (String)data.GetValue("sessionid");
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary.Add("platform", this._serverInstance._channelId);
            dictionary.Add("cpgameid", this._serverInstance.GetOperid(this._serverInstance._selectGame));
            dictionary.Add("subject", Command.GetSDKSubject());
            dictionary.Add("userid", userid);
            dictionary.Add("truename", truename);
            dictionary.Add("id_card", id_card);
            dictionary.Add("sessionid", sessionid);
            String gameId = this.GetGid();
            if (gameId != null && gameId.Length > 0)
            {
                dictionary.Add("game_id", gameId);
            }
            String httpBody = Utils.BuildQuery(dictionary);
            String errStr = Command.GetErrorStr(httpBody);
            if (errStr != null && errStr.Length > 0)
            {
                MessageBox.Show(errStr + "是特殊字符", "提示");
                return false;
            }

            String sign = Utils.Md5(httpBody + Define.secret_key, true);
            httpBody = httpBody + "&sign=" + sign;
            byte[] postData = System.Text.Encoding.UTF8.GetBytes(httpBody);
            try
            {
                Boolean success;
                string resStr;
                Command.HttpPost(Command.GetSDKUrl() + "bind_name", postData, out success, out resStr);
                if (success)
                {
                    JArray ja = Utils.GetHttpJson(resStr);
                    if (ja[0]["status"].ToString() == "0")
                    {
                        JObject jobject = JObject.Parse(ja[0]["data"].ToString());
                        this._fcm = jobject.Value<string>("fcm");
                        return true;
                    }
                    else
                    {
                        MessageBox.Show(String.Format("错误 {0}", ja[0]["msg"].ToString()), "提示");
                    }
                }
                else
                {
                    MessageBox.Show(resStr, "提示");
                }
                return false;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "提示");
                return false;
            }
        }

        /// <summary>
        /// True only for NorveFenSDK when real-name registration is required.
        /// </summary>
        public Boolean needPhone()
        {
            if (this._sdkID == 1 && this._serverInstance._needRealName)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null for other SDK ids; RequestRegist asks for it only when needPhone is true,
        /// which already requires SDK id 1.
        /// </summary>
        public String GetPhoneSessionId()
        {
            if (this._sdkID == 1)
            {
                return NorveFenSDK.Instance._phoneSessionid;
            }
            return null;
        }

        /// <summary>
        /// Base of the QQ and WeChat authorization links built when _sdkID is not 1.
        /// </summary>
        public String _thirdUrl = "https://www.launcher.example/api/web/authorization.php";
        /// <summary>
        /// Parses a third-party login callback URL; it succeeds only when the code parameter equals
        /// 200, and then copies uid, openid, username, token and the other session values from the
        /// URL parameters.
        /// </summary>
        public bool CheckThirdLoginParams(String url)
        {
            try
            {
                if (url == null || url.Length < 1)
                {
                    return false;
                }
                if (url.IndexOf("code=") < 0)
                {
                    return false;
                }
                // Puts & before code= when none precedes it, e.g. ...?code=200&uid=7 becomes
                // ...?&code=200&uid=7; Replace changes every occurrence of code= in the URL.
                if (url.IndexOf("&code=") < 0)
                {
                    url = url.Replace("code=", "&code=");
                }
                JObject result = Utils.ParseParam(url);
                if (result == null || result.Count < 1)
                {
                    return false;
                }
                String code = (String)result.GetValue("code");
                // Any code other than 200, or none at all, returns false and leaves the session
                // fields untouched.
                if (code != null && code == "200")
                {
                    this._uid = result.Value<String>("uid");
                    this._openid = result.Value<String>("openid");
                    this._uname = result.Value<String>("username");
                    this._token = result.Value<String>("token");
                    this._realName = result.Value<String>("is_adult");
                    this._age = result.Value<String>("age");
                    this._bindPhone = result.Value<String>("bindPhone");
                    this._sessionid = result.Value<String>("sessionid");
                    this._fcm = result.Value<String>("fcm");
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                // Exceptions, including those from Utils.ParseParam, are shown in a message box
                // and treated as failure.
                MessageBox.Show(e.Message, "提示");
                return false;
            }
        }
        /// <summary>
        /// Asks login_verify for an account tied to the current agent and place. Unlike the other
        /// requests it shows no message, and every failure, including rejected characters and
        /// exceptions, returns false. On status 0 it stores only the returned username and password
        /// in _account and _password, leaving the token unchanged.
        /// </summary>
        public Boolean RequestPlaceAccount()
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary.Add("platform", this._serverInstance._channelId);
            dictionary.Add("cpgameid", this._serverInstance.GetOperid(this._serverInstance._selectGame));
            dictionary.Add("subject", Command.GetSDKSubject());
            if (this._serverInstance.agent_id != null && this._serverInstance.agent_id.Length > 0)
            {
                dictionary.Add("agent_id", this._serverInstance.agent_id);
            }
            if (this._serverInstance.place_id != null && this._serverInstance.place_id.Length > 0)
            {
                // place_id is sent under the key site_id for this endpoint.
                dictionary.Add("site_id", this._serverInstance.place_id);
            }
            String gameId = this.GetGid();
            if (gameId != null && gameId.Length > 0)
            {
                dictionary.Add("game_id", gameId);
            }
            String httpBody = Utils.BuildQuery(dictionary);
            String errStr = Command.GetErrorStr(httpBody);
            if (errStr != null && errStr.Length > 0)
            {
                return false;
            }

            String sign = Utils.Md5(httpBody + Define.secret_key, true);
            httpBody = httpBody + "&sign=" + sign;
            byte[] postData = System.Text.Encoding.UTF8.GetBytes(httpBody);
            try
            {
                Boolean success;
                string resStr;
                Command.HttpPost(Command.GetSDKUrl() + "login_verify", postData, out success, out resStr);
                if (success)
                {
                    JArray ja = Utils.GetHttpJson(resStr);
                    if (ja[0]["status"].ToString() == "0")
                    {
                        JObject jobject = JObject.Parse(ja[0]["data"].ToString());
                        // The account fields come from the reply here, not from user input.
                        this._account = jobject.Value<string>("username");
                        this._password = jobject.Value<string>("password");
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Posts a data_type 7 report to yylog without the GetErrorStr check. The reply is never
        /// read and any exception is ignored, so callers get no result.
        /// </summary>
        public void ReportLauncherData()
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary.Add("platform", this._serverInstance._channelId);
            dictionary.Add("cpgameid", this._serverInstance.GetOperid(this._serverInstance._selectGame));
            dictionary.Add("subject", Command.GetSDKSubject());
            dictionary.Add("data_type", "7");
            if (this._serverInstance.agent_id != null && this._serverInstance.agent_id.Length > 0)
            {
                dictionary.Add("agent_id", this._serverInstance.agent_id);
            }
            if (this._serverInstance.place_id != null && this._serverInstance.place_id.Length > 0)
            {
                dictionary.Add("site_id", this._serverInstance.place_id);
            }
            String gameId = this.GetGid();
            if (gameId != null && gameId.Length > 0)
            {
                dictionary.Add("game_id", gameId);
            }
            String httpBody = Utils.BuildQuery(dictionary);

            String sign = Utils.Md5(httpBody + Define.secret_key, true);
            httpBody = httpBody + "&sign=" + sign;
            byte[] postData = System.Text.Encoding.UTF8.GetBytes(httpBody);
            try
            {
                Boolean success;
                string resStr;
                // Neither success nor resStr is examined after this call.
                Command.HttpPost(Command.GetSDKUrl() + "yylog", postData, out success, out resStr);
            }
            catch
            {
            }
        }
    }
}
