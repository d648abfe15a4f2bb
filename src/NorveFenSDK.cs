using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using Newtonsoft.Json.Linq;

namespace VelleLio
{
    /// <summary>
    /// The SDK that SDKController hands its work to when its SDK id is 1: phone codes, quick
    /// registration, reports and its own pages. Requests are signed as SDKController signs its own.
    /// </summary>
    public class NorveFenSDK
    {
        private static NorveFenSDK instance = new NorveFenSDK();

        public static NorveFenSDK Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Given by GetPhoneCode; registration sends it as phpsessid.
        /// </summary>
        public String _phoneSessionid;
        public String agreementUrl = "http://www.launcher.example/norvefen/agreement.html";
        public String forgetUrl = "http://www.launcher.example/norvefen/forget.html";
        public String thirdUrl = "http://www.launcher.example/norvefen/authorization.php";

        private ServerController _serverInstance = ServerController.Instance;

        /// <summary>
        /// The fields that every SDK request starts with.
        /// </summary>
        private Dictionary<string, string> NewRequest()
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary.Add("platform", this._serverInstance._channelId);
            dictionary.Add("cpgameid", this._serverInstance.GetOperid(this._serverInstance._selectGame));
            dictionary.Add("subject", Command.GetSDKSubject());
            return dictionary;
        }

        /// <summary>
        /// Signs and posts the request. Gives the reply's data on status "0"; otherwise null, with
        /// the reason in msg. A malformed reply throws.
        /// </summary>
        private JObject PostRequest(String name, Dictionary<string, string> dictionary, out String msg)
        {
            String httpBody = Utils.BuildQuery(dictionary);
            msg = Command.GetErrorStr(httpBody);
            if (msg.Length > 0)
            {
                msg = msg + "是特殊字符";
                return null;
            }
            String sign = Utils.Md5(httpBody + Define.secret_key, true);
            byte[] postData = Encoding.UTF8.GetBytes(httpBody + "&sign=" + sign);
            Boolean success;
            String resStr;
            Command.HttpPost(Command.GetSDKUrl() + name, postData, out success, out resStr);
            if (!success)
            {
                msg = resStr;
                return null;
            }
            JArray ja = Utils.GetHttpJson(resStr);
            if (ja[0]["status"].ToString() != "0")
            {
                msg = String.Format("错误 {0}", ja[0]["msg"].ToString());
                return null;
            }
            return JObject.Parse(ja[0]["data"].ToString());
        }

        /// <summary>
        /// Asks for a code to be sent to the phone and keeps the session id of the reply. A failure
        /// leaves the session id unchanged.
        /// </summary>
        public void GetPhoneCode(String phone)
        {
            Dictionary<string, string> dictionary = NewRequest();
            dictionary.Add("phone", phone);
            try
            {
                String msg;
                JObject data = PostRequest("phone_code", dictionary, out msg);
                if (data != null)
                {
                    this._phoneSessionid = data.Value<string>("sessionid");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fire-and-forget report; the reply is ignored.
        /// </summary>
        public void ReportData(String type)
        {
            Dictionary<string, string> dictionary = NewRequest();
            dictionary.Add("data_type", type);
            try
            {
                String msg;
                PostRequest("yylog", dictionary, out msg);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Registers a new account with a name and password that the server makes, and signs it in.
        /// </summary>
        public Boolean RequestQuickRegist(Window window, Delegate del)
        {
            try
            {
                String msg;
                JObject jobject = PostRequest("quick_reg", NewRequest(), out msg);
                if (jobject == null)
                {
                    MessageBox.Show(msg, "提示");
                    return false;
                }
                SDKController sdk = SDKController.Instance;
                sdk._account = jobject.Value<string>("username");
                sdk._password = jobject.Value<string>("password");
                sdk._token = jobject.Value<string>("token");
                sdk._uid = jobject.Value<string>("uid");
                sdk._uname = jobject.Value<string>("uname");
                sdk._openid = jobject.Value<string>("openid");
                sdk._realName = jobject.Value<string>("is_adult");
                sdk._age = jobject.Value<string>("age");
                sdk._fcm = jobject.Value<string>("fcm");
                sdk._sessionid = jobject.Value<string>("sessionid");
                window.Dispatcher.Invoke(del);
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "提示");
                return false;
            }
        }

        public String GetForgetUrl()
        {
            return forgetUrl;
        }

        public String GetQQLoginUrl()
        {
            return thirdUrl + "?login_type=qq&channel=" + this._serverInstance.agent_id;
        }

        public String GetWXLoginUrl()
        {
            return thirdUrl + "?login_type=wx&channel=" + this._serverInstance.agent_id;
        }
    }
}
