using System;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VelleLio.Tests
{
    /// <summary>
    /// The SDK requests against the stand-in, which checks their sign.
    /// </summary>
    [Collection("launcher")]
    public class SdkTests
    {
        private readonly StandIn _standIn;
        private readonly ServerController _server;
        private readonly SDKController _sdk = SDKController.Instance;

        public SdkTests(StandIn standIn)
        {
            _standIn = standIn;
            _server = StandIn.LoadGameList();
            _server.agent_id = "1001";
            _server.place_id = "2002";
        }

        private String WaitForReceived(String start)
        {
            for (int i = 0; i < 100; i++)
            {
                String line = _standIn.Server.Received.LastOrDefault(l => l.StartsWith(start));
                if (line != null)
                {
                    return line;
                }
                Thread.Sleep(50);
            }
            return null;
        }

        [Fact]
        public void PlaceAccountComesFromTheStandIn()
        {
            Assert.True(_sdk.RequestPlaceAccount());
            String account = _sdk._account;
            Assert.StartsWith("site2002", account);
            Assert.True(_sdk.RequestPlaceAccount());
            Assert.Equal(account, _sdk._account);
        }

        [Fact]
        public void ForbiddenCharacterSendsNothing()
        {
            // GetErrorStr returns each forbidden character in the order it appears: the quote in
            // a'b, then "<".
            Assert.Equal("'<", Command.GetErrorStr("uname=a'b&pwd=<"));
            Assert.Equal("", Command.GetErrorStr("uname=ab&pwd=cd"));

            _sdk._account = "kept";
            _server.place_id = "20'02";
            // A quote in the place id makes the request fail before anything is sent, so the
            // stored account is left as it was.
            Assert.False(_sdk.RequestPlaceAccount());
            Assert.Equal("kept", _sdk._account);
        }

        [Fact]
        public void ReportsReachTheStandInWithTheirFields()
        {
            _sdk.ReportLauncherData();
            Assert.Equal("yylog platform=3343&cpgameid=101&subject=yshj&data_type=7&agent_id=1001&site_id=2002&game_id=1001",
                WaitForReceived("yylog"));

            Boolean isOK;
            String respStr;
            Command.HttpRequest(_server.GetServerListURL("yshj"), out isOK, out respStr);
            _server._srvList = JsonConvert.DeserializeObject<SrvList>(Utils.decodeServerInfo(respStr));
            _server._selectServerId = "2";
            _server._selfIp = "127.0.0.1";
            _sdk.ReportData(5);
            Assert.Equal("mac action=mac&type=5&platform=3343&mac=" + Utils.GetMacAddressByNetworkInformation(false)
                + "&serverid=2&ip=127.0.0.1&agentId=1001&placeId=2002", WaitForReceived("mac action=mac&type=5"));
        }

        [Fact]
        public void ThirdPartyLoginLinkAndReply()
        {
            String pid = Utils.GetUUID();
            // When GetUUID gives null, the pid ends up empty.
            Assert.EndsWith("&login_type=qq&mtype=351&channel=1001&from=2002&pid=" + (pid == null ? "" : pid), _sdk.GetQQLoginUrl());

            // CheckThirdLoginParams shows a message box on failure, so its parsing is checked on the
            // URL as it rewrites it.
            JObject result = Utils.ParseParam("http://cb.example/back?&code=200&uid=7&token=t%2B1&&username=");
            // Empty pieces between "&" are skipped, values are URL-decoded (t%2B1 becomes t+1),
            // and an empty value is kept.
            Assert.Equal("{\"code\":\"200\",\"uid\":\"7\",\"token\":\"t+1\",\"username\":\"\"}", result.ToString(Formatting.None));
        }

        [Fact]
        public void LogoutClearsTheToken()
        {
            _sdk._token = "token";
            // Any non-empty token passes CheckToken.
            Assert.True(_sdk.CheckToken());
            _sdk.Logout();
            Assert.False(_sdk.CheckToken());
            // Logout also clears the selected game.
            Assert.Equal("", _server._selectGame);
        }

        [Fact]
        public void PhoneCodeKeepsTheStandInsSessionId()
        {
            NorveFenSDK.Instance.GetPhoneCode("13800000000");
            String sessionid = NorveFenSDK.Instance._phoneSessionid;
            Assert.Matches("^[0-9a-f]{32}$", sessionid);

            String sdkUrl = Define.sdk_url[Define.SDK_ID];
            // Nothing listens on a free port, so this request fails, and the session id from the
            // first request must survive that failure.
            Define.sdk_url[Define.SDK_ID] = "http://127.0.0.1:" + StandIn.FreePort() + "/v1/";
            try
            {
                NorveFenSDK.Instance.GetPhoneCode("13800000000");
            }
            finally
            {
                Define.sdk_url[Define.SDK_ID] = sdkUrl;
            }
            Assert.Equal(sessionid, NorveFenSDK.Instance._phoneSessionid);
        }
    }
}
