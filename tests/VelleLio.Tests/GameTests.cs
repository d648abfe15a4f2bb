using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VelleLio.Tests
{
    /// <summary>
    /// Game list, versions, install parameters, fonts and the start of the game.
    /// </summary>
    [Collection("launcher")]
    public class GameTests
    {
        private readonly StandIn _standIn;

        public GameTests(StandIn standIn)
        {
            _standIn = standIn;
        }

        [Fact]
        public void GameListGivesTheSelectedGamesAddresses()
        {
            ServerController server = StandIn.LoadGameList();

            Assert.Equal(_standIn.Address + "/modlist/modlist_3343.txt", server._url_modInfo);
            Assert.Equal("yshj", server._selectGame);
            Assert.Equal("yshj", server.GetGameName("yshj"));
            Assert.Equal("101", server.GetOperid("yshj"));
            Assert.Equal(_standIn.Address + "/srvlist/yshj.txt", server.GetServerListURL("yshj"));
            Assert.Equal(_standIn.Address + "/games/yshj/version.json", server.GetGameVersionUrl("yshj"));
            Assert.Equal(_standIn.Address + "/games/yshj/yshj.zip", server.GetGameUrl("yshj"));
            Assert.True(server._needRealName);
        }

        [Fact]
        public void UnknownGameAndFailedRequestGiveNothing()
        {
            ServerController server = StandIn.LoadGameList();

            // An unknown game id gives null for its model and empty strings for its fields; it
            // does not throw.
            Assert.Null(server.GetModelDataByGame("none"));
            Assert.Equal("", server.GetGameName("none"));
            Assert.Equal("", server.GetGameVersionUrl("none"));
            // Refreshing for an unknown game sets _needRealName to false, although yshj had set it
            // to true.
            server.RefreshRealName("none");
            Assert.False(server._needRealName);

            Boolean isOK;
            String respStr;
            // A list that is not there makes HttpRequest report isOK false, with the status text,
            // such as 404, in respStr.
            Command.HttpRequest(_standIn.Address + "/modlist/modlist_0.txt", out isOK, out respStr);
            Assert.False(isOK);
            Assert.Contains("404", respStr);
        }

        [Fact]
        public void DownloadIsNeededWithoutStartFileAndUpdateWhenVersionsDiffer()
        {
            ServerController server = StandIn.LoadGameList();
            String gamePath = StandIn.EmptyGameFolder("yshj");
            Boolean isOK;
            String respStr;
            Command.HttpRequest(server.GetGameVersionUrl("yshj"), out isOK, out respStr);
            // The served version is stored on the controller before the checks, since the update
            // check and the update URL are compared against it.
            server._gameVersion = JsonConvert.DeserializeObject<GameVersion>(respStr);

            // With no start file and no local version record, both a download and an update are
            // reported.
            Assert.True(Command.CheckDownload("yshj"));
            Assert.Null(Utils.getLocalGameVersion("yshj"));
            Assert.True(server.CheckGameUpdate("yshj"));
            Assert.Equal(_standIn.Address + "/games/yshj/yshj_1.0.1.zip", server.GetUpdateUrl("yshj"));

            // An empty start file is enough to stop the download check; WriteLocalVersion stores
            // the served version, 1.0.1, so the versions match and no update is reported.
            File.WriteAllText(Utils.getGameStartPath("yshj", "yshj"), "");
            Command.WriteLocalVersion("yshj");

            Assert.False(Command.CheckDownload("yshj"));
            Assert.Equal("1.0.1", Utils.getLocalGameVersion("yshj").version);
            Assert.False(server.CheckGameUpdate("yshj"));
            Assert.True(Command.CheckUpdate("1.0.0", "1.0.1"));
            // An empty or null remote version never counts as an update.
            Assert.False(Command.CheckUpdate("1.0.0", ""));
            Assert.False(Command.CheckUpdate("1.0.0", null));
        }

        [Fact]
        public void StartWritesConfigAndRunsStartFileInItsFolder()
        {
            String gamePath = StandIn.EmptyGameFolder("yshj");
            JObject gameConfigObj = new JObject();
            gameConfigObj["gameId"] = "yshj";
            gameConfigObj["serverId"] = "2";
            Utils.saveGameConfig(gameConfigObj);
            // The config is saved into the folder of the game named by gameId.
            Assert.Equal("2", JObject.Parse(File.ReadAllText(gamePath + "config.json")).Value<String>("serverId"));

            String startPath = Utils.getGameStartPath("yshj", "yshj");
            // The script writes its arguments to args.txt in its working directory, so finding
            // that file in the game folder shows the process ran there.
            File.WriteAllText(startPath, "#!/bin/sh\necho \"$@\" > args.txt\n");
            // File.SetUnixFileMode is not supported on Windows, so this test can run only on Unix.
            File.SetUnixFileMode(startPath, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            Process process = Command.StartProcess(startPath, new String[] { "-a", "b" });
            Assert.True(process.WaitForExit(10000));
            Assert.Equal("-a b", File.ReadAllText(gamePath + "args.txt").Trim());
        }

        [Fact]
        public void InstallParametersComeFromParamIni()
        {
            String path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            // InstallName also appears in another section and has spaces around "=", so the reads
            // must stay within the named section and trim the value.
            File.WriteAllText(path, "[Other]\nInstallName=x_1_2\n[InstallParam]\nInstallName = VelleLio_1001_2002\nCMD=\nNETBAR=1\n");
            try
            {
                String installName = IniFileUtils.ReadContentValue("InstallParam", "InstallName", path);
                String installCmd = IniFileUtils.ReadContentValue("InstallParam", "CMD", path);
                Assert.Equal("VelleLio_1001_2002", installName);
                Assert.Equal("", installCmd);
                Assert.Equal("", IniFileUtils.ReadContentValue("InstallParam", "openFcm", path));
                // With CMD empty, the parameters come from the parts of InstallName after its
                // underscores; a non-empty CMD such as cmd_7_8 is used instead, and a name with no
                // underscore gives none.
                Assert.Equal(new[] { "1001", "2002" }, Utils.GetInstallParams(installName, installCmd, 2));
                Assert.Equal(new[] { "7", "8" }, Utils.GetInstallParams(installName, "cmd_7_8", 2));
                Assert.Empty(Utils.GetInstallParams("single", "", 2));
            }
            finally
            {
                File.Delete(path);
            }
            // Once the file is deleted, reading throws FileNotFoundException instead of returning
            // an empty string.
            Assert.Throws<FileNotFoundException>(() => IniFileUtils.ReadContentValue("InstallParam", "CMD", path));
        }

        [Fact]
        public void FontsAreRenamedBeforeDownload()
        {
            String gamePath = StandIn.EmptyGameFolder("yshj");
            File.WriteAllText(gamePath + "font.ttf", "new");
            File.WriteAllText(gamePath + "font.ttf.old", "older");

            // The font is moved to font.ttf.old, overwriting the older copy already there.
            Command.RenameFontFile("yshj");

            Assert.False(File.Exists(gamePath + "font.ttf"));
            Assert.Equal("new", File.ReadAllText(gamePath + "font.ttf.old"));
        }
    }
}
