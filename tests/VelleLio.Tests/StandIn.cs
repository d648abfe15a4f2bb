/*
 * Starts a GameServer on a free loopback port and rewrites the launcher's module-list and SDK
 * addresses in Define so the code under test talks to it. xUnit creates one instance per test
 * collection through LauncherCollection, so every test in the "launcher" collection shares it and
 * runs one at a time, and Dispose stops the server afterwards. The static helpers load the game
 * list and prepare game folders for those tests.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using VelleLio.Stubs;
using Xunit;

namespace VelleLio.Tests
{
    /// <summary>
    /// Starts the stand-in on a free loopback port and points the launcher's addresses at it.
    /// </summary>
    public class StandIn : IDisposable
    {
        public GameServer Server;
        public String Address;

        public StandIn()
        {
            // The address is fixed before the server starts so that Start and the rewritten Define
            // entries use the same port.
            Address = "http://127.0.0.1:" + FreePort();
            Server = new GameServer(Path.Combine(AppContext.BaseDirectory, "www"), Define.secret_key);
            Server.Start(Address + "/");
            Define.url_mod[Define.SDK_ID] = Address + "/modlist/modlist_%s.txt";
            Define.sdk_url[Define.SDK_ID] = Address + "/v1/";
        }

        public static int FreePort()
        {
            // Binding to port 0 makes the operating system pick an unused port, which is read back
            // and released for the caller.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Server.Stop();
        }

        /// <summary>
        /// Loads the game list and selects its game, as the main window's RequestModelList does.
        /// </summary>
        public static ServerController LoadGameList()
        {
            ServerController server = ServerController.Instance;
            Boolean isOK;
            String respStr;
            Command.HttpRequest(server.GetModelURL(), out isOK, out respStr);
            Assert.True(isOK, respStr);
            server._modelList = JsonConvert.DeserializeObject<ModelList>(Utils.decodeServerInfo(respStr));
            // The first module entry becomes the selected game, which LoadServerList later uses to
            // build the server-list URL.
            server._selectGame = server._modelList.modData[0].id;
            server.RefreshRealName(server._selectGame);
            return server;
        }

        /// <summary>
        /// A clean folder for the selected game.
        /// </summary>
        public static String EmptyGameFolder(String gameId)
        {
            String gamePath = Utils.getGameFilePath(gameId);
            // Deleting recursively and then recreating leaves the folder existing and empty,
            // whether or not it was there before.
            if (Directory.Exists(gamePath))
            {
                Directory.Delete(gamePath, true);
            }
            Directory.CreateDirectory(gamePath);
            return gamePath;
        }
    }

    [CollectionDefinition("launcher")]
    public class LauncherCollection : ICollectionFixture<StandIn>
    {
    }
}
