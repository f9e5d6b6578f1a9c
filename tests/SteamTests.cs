using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Host;
using PELDADOR.Networking2;
using PELDADOR.Networking2.Example;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Steam jobs between stand-in users: this process is user 2 ("Joiner"); a host that another
    /// user runs is the host program in a second process as user 1 ("Hosty").
    /// </summary>
    public class SteamTests : EngineTest
    {
        static readonly CSteamID HostUser = new CSteamID(1);
        readonly string folder = Path.Combine(Path.GetTempPath(), "steam-tests-" + Guid.NewGuid().ToString("N"));
        readonly StringBuilder hostOutput = new StringBuilder();
        Process host;

        public SteamTests()
        {
            Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", folder);
            Environment.SetEnvironmentVariable("STEAM_STANDIN_ID", "2");
            Environment.SetEnvironmentVariable("STEAM_STANDIN_NAME", "Joiner");
        }

        public override void Dispose()
        {
            base.Dispose();
            SteamAPI.Shutdown();
            if (host != null && !host.HasExited) host.Kill();
            host?.WaitForExit(5000);
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        /// <summary>Starts `host --example --steam` as user 1 and types the lines into it.</summary>
        void StartHost(params string[] lines)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "host.dll") + " --example --steam")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
            };
            start.Environment["STEAM_STANDIN_ID"] = "1";
            start.Environment["STEAM_STANDIN_NAME"] = "Hosty";
            start.Environment["UNITY_PERSISTENT_DATA_PATH"] = Path.Combine(folder, "host-data");
            host = Process.Start(start);
            host.OutputDataReceived += (sender, e) => { lock (hostOutput) hostOutput.AppendLine(e.Data); };
            host.BeginOutputReadLine();
            foreach (var line in lines) host.StandardInput.WriteLine(line);
        }

        bool HostPrinted(string text) { lock (hostOutput) return hostOutput.ToString().Contains(text); }

        [Fact]
        public void HostWithSteamMakesAFriendsLobbyWithItsIdAndNameAndAcceptsAP2PSession()
        {
            StartHost("wait 2", "click Start Server");
            new GameObject("SteamManager").AddComponent<SteamManager>();
            FriendGameInfo_t game = default;
            Assert.True(Run(() => SteamFriends.GetFriendGamePlayed(HostUser, out game) && SteamMatchmaking.GetLobbyData(game.m_steamIDLobby, "name") != ""));
            Assert.Equal("1", SteamMatchmaking.GetLobbyData(game.m_steamIDLobby, "id"));
            Assert.Equal("Hosty", SteamMatchmaking.GetLobbyData(game.m_steamIDLobby, "name"));

            SteamNetworking.SendP2PPacket(HostUser, new[] { Connector.SteamConnectByte }, 1, EP2PSend.k_EP2PSendReliable);
            var reply = new byte[16];
            Assert.True(Run(() => SteamNetworking.ReadP2PPacket(reply, 16, out _, out _)));
            Assert.Equal((byte)MessageType.Connect, reply[0]);
        }

        /// <summary>What SteamJoinPanel's Join button does, on the example scene's context (the
        /// button's TanxScreenStart needs the game's start screen); waits for the host's player.</summary>
        static ExampleContext JoinHost()
        {
            var context = UnityEngine.Object.FindObjectOfType<ExampleContext>();
            context.ConnectionType = ConnectionType.Client;
            context.SteamConnectToServer(HostUser);
            Assert.True(Run(() => context.ThePlayer != null && context.timer.Value > 0f));
            return context;
        }

        [Fact]
        public void AJoinerWhoseHostHasGoneDropsTheSession()
        {
            StartHost("wait 2", "click Start Server", "click Start Game");
            Scene.Load(example: true, steam: true);
            FriendGameInfo_t game = default;
            Assert.True(Run(() => SteamFriends.GetFriendGamePlayed(HostUser, out game) && game.m_steamIDLobby.IsValid()));
            var context = JoinHost();
            host.StandardInput.WriteLine("quit");
            Assert.True(Run(() => context.Connector.SteamConnections.Count == 0));
        }

        [Fact]
        public void JoinPanelListsTheHostingFriendAndTheJoinReplicatesOverP2PUntilTheJoinerLeaves()
        {
            StartHost("wait 2", "click Start Server", "click Start Game");
            Scene.Load(example: true, steam: true);
            var panel = new GameObject("SteamJoinPanel").AddComponent<SteamJoinPanel>();
            panel.FriendsPlayingTitle = UIHelper.CreateText();
            panel.ButtonTemplate = UIHelper.CreateButton();
            Assert.True(Run(() => panel.FriendsPlayingTitle.text == "Friends Playing (1 found)"));
            Assert.NotNull(panel.transform.Find("Join Hosty"));

            var context = JoinHost();
            Assert.Equal(1, context.ConnectionId);
            Assert.Equal(2, UnityEngine.Object.FindObjectOfType<PELDADOR.Networking2.Example.Map>().transform.childCount);

            UnityEngine.Object.Destroy(context.gameObject);
            Assert.True(Run(() => HostPrinted("Really Disconnecting the friend")));
        }

        static AchievementSet Set(Achievement achievement)
        {
            return new AchievementSet { achievement = achievement, achievedIcon = new Sprite(), unachievedIcon = new Sprite() };
        }

        /// <summary>A session of the example server with the stats object, the holder and the toast
        /// panel (a 1 s animation): the game's sender raises the kills; gives the titles shown, in turn.</summary>
        static List<string> PlayAndCountKills(int kills)
        {
            Scene.Load(example: true, steam: true);
            EngineLoop.Frames(2);
            Commands.Execute("click Start Game", TextWriter.Null);
            new GameObject("SteamStatsAndAchievements").AddComponent(typeof(GlobalSettings).Assembly.GetType("SteamStatsAndAchievements"));
            var holder = new GameObject("AchievementHolder").AddComponent<AchievementHolder>();
            holder.achievements = new[] { Set(Achievement.TOTAL_KILLS_100), Set(Achievement.TOTAL_KILLS_1000), Set(Achievement.TOTAL_KILLS_10000) };
            holder.achievementsToUnlockVisually = new List<string>();
            var panel = new GameObject("AchievementPanel").AddComponent<AchievementPanel>();
            panel.gameObject.AddComponent<AudioSource>();
            panel.TitleText = UIHelper.CreateText();
            panel.DescriptionText = UIHelper.CreateText();
            panel.Icon = UIHelper.CreateImage();
            var animation = new GameObject("Animation").AddComponent<Animation>();
            animation.transform.SetParent(panel.transform, false);
            animation.clip = new AnimationClip { length = 1f };
            EngineLoop.Frames(3);

            var sender = UnityEngine.Object.FindObjectOfType<ExampleContext>().New<TanxContext.SteamStatChangeSender>();
            sender.stat.Value = "Total Kills";
            sender.amount.Value = kills;
            sender.sendToAll.Value = true;
            sender.SendToServer();
            var shown = new List<string>();
            for (string title = ""; Time.time < 4f; EngineLoop.Frame())
                if (panel.TitleText.text != title)
                    shown.Add((title = panel.TitleText.text) + " at " + (int)Time.time);
            return shown;
        }

        static AchievementObj Row(Achievement achievement)
        {
            var row = new GameObject("AchievementObj").AddComponent<AchievementObj>();
            row.icon = UIHelper.CreateImage();
            row.achievementName = UIHelper.CreateText();
            row.description = UIHelper.CreateText();
            row.activeBG = new GameObject("activeBG");
            row.Achievement = achievement;
            return row;
        }

        [Fact]
        public void KillsRaisedByTheGameUnlockAchievementsShownInTurnAndStoredForTheNextSession()
        {
            Assert.Equal(new[] { "TOTAL_KILLS_100 at 0", "TOTAL_KILLS_1000 at 1" }, PlayAndCountKills(1000));
            var done = Row(Achievement.TOTAL_KILLS_1000);
            var notYet = Row(Achievement.TOTAL_KILLS_10000);
            Assert.True(done.activeBG.activeSelf);
            Assert.Same(AchievementHolder.instance.achievements[1].achievedIcon, done.icon.sprite);
            Assert.False(notYet.activeBG.activeSelf);
            Assert.Same(AchievementHolder.instance.achievements[2].unachievedIcon, notYet.icon.sprite);

            EngineLoop.Reset();
            Assert.Equal(new[] { "TOTAL_KILLS_10000 at 0" }, PlayAndCountKills(9000));
        }
    }
}
