/*
 * Exercises the launcher's server-list handling against the local GameServer that the shared
 * StandIn fixture runs. Tests that need live data first load the game list with
 * StandIn.LoadGameList, then LoadServerList fetches the list for the selected game through
 * Request, which blocks until ServerListCallback records the response. The status, body and
 * exception are kept in instance fields, so each Request overwrites the previous result. The
 * decoded SrvList is then passed to Command's recommendation, filtering and grouping methods, and
 * the tests check the server ids they return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VelleLio.Tests
{
    /// <summary>
    /// The server list as ServerListCallback handles it, and its rules.
    /// </summary>
    [Collection("launcher")]
    public class ServerListTests
    {
        private readonly StandIn _standIn;
        private String _respStr;
        private int _statusCode;
        private WebException _webEx;
        /// <summary>
        /// Signalled by ServerListCallback and waited on by Request; it is the only link between
        /// the asynchronous request and the test thread.
        /// </summary>
        private ManualResetEventSlim _called = new ManualResetEventSlim();

        public ServerListTests(StandIn standIn)
        {
            _standIn = standIn;
        }

        private void ServerListCallback(object asyObj, string respStr, int statusCode, WebException webEx)
        {
            _respStr = respStr;
            _statusCode = statusCode;
            _webEx = webEx;
            _called.Set();
        }

        private void Request(String url)
        {
            // Resetting before sending keeps a Set left over from an earlier request from
            // satisfying this wait.
            _called.Reset();
            Command.HttpAsyncRequest(url, "GET", ServerListCallback);
            // The ten-second timeout turns a callback that never arrives into a failed assertion
            // instead of a hung test.
            Assert.True(_called.Wait(10000));
        }

        private SrvList LoadServerList(ServerController server)
        {
            Request(server.GetServerListURL(server._selectGame));
            Assert.Equal(200, _statusCode);
            Assert.Null(_webEx);
            // The body is decoded with Utils.decodeServerInfo before it is parsed as JSON, and the
            // result is stored on the controller so later calls such as IsRealHaveRole see it.
            server._srvList = JsonConvert.DeserializeObject<SrvList>(Utils.decodeServerInfo(_respStr));
            server._selfIp = Command.RequestSelfIP(server.GetClientIpUrl());
            return server._srvList;
        }

        private static String Ids(IEnumerable<SrvInfo> servers)
        {
            return String.Join(",", servers.Select(srv => srv.srvid));
        }

        [Fact]
        public void WhiteMachineSeesAllServersAndOthersNoBeta()
        {
            ServerController server = StandIn.LoadGameList();
            SrvList srvList = LoadServerList(server);
            // The self address reported by the local server is the loopback address, which this
            // test expects to count as a white-listed machine.
            Assert.Equal("127.0.0.1", server._selfIp);

            String recommentServerId;
            JObject recommentData;
            Command.GetRecommentServer(srvList, out recommentServerId, out recommentData);
            Assert.Equal("2", recommentServerId);

            SrvInfo recomment;
            List<SrvInfo> all, filter;
            Command.GetShowServerList(srvList, false, recommentServerId, recommentData, out recomment, out all, out filter);
            Assert.True(server._isWhiteIp);
            Assert.Equal("1,2,3,4", Ids(all));
            Assert.Equal("1,2,3", Ids(filter));
            Assert.Equal("2", recomment.srvid);
            List<GroupData> groups = Command.GetGroupData(all, srvList, 2);
            // Server 1 appears in no group, while the test server 4 gets a group of its own.
            Assert.Equal("一组:2,3 测试组:4", String.Join(" ", groups.Select(g => g.name + ":" + Ids(g.serverList))));

            // Changing only the self address flips the same controller to a non-white machine;
            // server 4 then drops out of the filtered list and asking for it as the recommendation
            // yields null.
            server._selfIp = "ordinary";
            Command.GetShowServerList(srvList, false, "4", recommentData, out recomment, out all, out filter);
            Assert.False(server._isWhiteIp);
            Assert.Null(recomment);
            Assert.Equal("s1", Command.GetGroupData(filter, srvList, 200).Single().tag);
            Assert.Equal("三区", Command.GetSrvInfoById("3", filter).srvname);
            Assert.Null(Command.GetSrvInfoById("4", filter));

            // Passing true for the second argument brings server 4 back into the filtered list and
            // lets it be recommended again.
            Command.GetShowServerList(srvList, true, "4", recommentData, out recomment, out all, out filter);
            Assert.Equal("1,2,3,4", Ids(filter));
            Assert.Equal("4", recomment.srvid);
        }

        [Fact]
        public void WithoutReferTheFirstOfReferArrIsRecommended()
        {
            // With refer empty, the recommendation falls back to the first entry of referArr, here
            // "3" rather than "2".
            SrvList srvList = new SrvList { refer = "", referArr = new List<String> { "3", "2" } };
            String recommentServerId;
            JObject recommentData;
            Command.GetRecommentServer(srvList, out recommentServerId, out recommentData);
            Assert.Equal("3", recommentServerId);
        }

        [Fact]
        public void RolesAreAskedForTheSignedInPlayer()
        {
            ServerController server = StandIn.LoadGameList();
            LoadServerList(server);
            // Role lookup follows the signed-in uid: 10001 has a role in the served data, while
            // 99999 and a null uid do not.
            SDKController.Instance._uid = "10001";
            Assert.True(server.IsRealHaveRole());
            SDKController.Instance._uid = "99999";
            Assert.False(server.IsRealHaveRole());
            SDKController.Instance._uid = null;
            Assert.False(server.IsRealHaveRole());
        }

        [Fact]
        public void FailedRequestsReachTheCallbackWithTheirException()
        {
            // FreePort hands back a port that was just released, so nothing listens there and the
            // connection fails before any HTTP status, giving 0.
            Request("http://127.0.0.1:" + StandIn.FreePort() + "/srvlist/yshj.txt");
            Assert.Equal(0, _statusCode);
            Assert.NotNull(_webEx);

            Request(_standIn.Address + "/srvlist/none.txt");
            Assert.Equal(404, _statusCode);
            Assert.NotNull(_webEx);

            // An empty URL also reaches the callback with status 0 and an exception, and
            // RequestSelfIP returns null for it.
            Request("");
            Assert.Equal(0, _statusCode);
            Assert.NotNull(_webEx);
            Assert.Null(Command.RequestSelfIP(""));
        }
    }
}
