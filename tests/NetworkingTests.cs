using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Host;
using PELDADOR.Networking2;
using PELDADOR.Networking2.Example;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Tests
{
    /// <summary>The example context with a field of each kind, the hooks written down, and the
    /// map carrying the game's PositionSync and RotationSync.</summary>
    public class PeerContext : ExampleContext
    {
        public NFInt Int; public NFBool Bool; public NFString String; public NFQuaternion Rotation;
        public NFVector2Short Short; public NF<PlayerObject> Player; public NFList<NFInt, int> Ints;
        public readonly List<string> Calls = new List<string>();
        public bool Show = true; public int Destroyed; public object Shown;
        public override void SetUp() { RenderDestroyers[typeof(List<int>)] = r => Destroyed++; }
        protected override void RenderBody() { if (Show) Shown = GetOrCreate<List<int>>(null, "shown"); }
        public override void OnClientConnection(int id) { Calls.Add("OnClientConnection " + id); }
        public override void OnConnectedToServer() { Calls.Add("OnConnectedToServer " + ConnectionId); }
        public override void OnClientDisconnection(int id) { Calls.Add("OnClientDisconnection " + id); }
        public override void OnServerDisconnection() { Calls.Add("OnServerDisconnection"); }
        public override void OnFailedToConnectToHost() { Calls.Add("OnFailedToConnectToHost"); }
        public override void OnGameFull() { Calls.Add("OnGameFull"); }
        public override void GlobalNetworkInitiation(GameObject gameObject)
        {
            if (gameObject.GetComponent<PELDADOR.Networking2.Example.Map>())
            {
                InitializeNetworkObject(gameObject.AddComponent<global::PositionSync>());
                InitializeNetworkObject(gameObject.AddComponent<RotationSync>());
            }
            base.GlobalNetworkInitiation(gameObject);
        }
    }

    /// <summary>Server and clients as screens of one process (RightShift+N), talking over UDP.</summary>
    public class NetworkingTests : EngineTest
    {
        readonly List<string> errors = new List<string>();

        public NetworkingTests() { EngineLoop.Logged += OnLogged; }
        void OnLogged(LogType type, string text) { if (type != LogType.Log) errors.Add(text); }

        public override void Dispose()
        {
            base.Dispose();
            EngineLoop.Logged -= OnLogged;
        }

        PeerContext[] Screens(int count)
        {
            Scene.Load(example: true, steam: false).DefaultContext = EngineLoop.CreatePrefab("PeerContext").AddComponent<PeerContext>();
            EngineLoop.Frames(1);
            Input.Hold(KeyCode.RightShift);
            for (int i = 1; i < count; i++)
            {
                Input.Press(KeyCode.N);
                EngineLoop.Frames(2);
            }
            Input.Release(KeyCode.RightShift);
            EngineLoop.Frames(1);
            return Object.FindObjectsOfType<PeerContext>().OrderBy(x => x.GameId).ToArray();
        }

        PeerContext[] Connected(int count, bool startGame = false)
        {
            var c = Screens(count);
            Do("click UI 0/Start Server");
            if (startGame) Do("click UI 0/Start Game");
            for (int i = 1; i < count; i++) Do("click UI " + i + "/Connect Client");
            Assert.True(Run(() => c.Skip(1).All(x => x.ConnectionId > 0 && (!startGame || x.ThePlayer))));
            return c;
        }

        static T On<T>(Context context) where T : INetworkObject
        {
            return context.Objects.Values.OfType<T>().Single();
        }

        [Fact]
        public void StartServerAndConnectClientCompleteTheHandshake()
        {
            var c = Connected(2);
            Assert.True(Run(() => c[0].Calls.Contains("OnClientConnection 1") && c[0].ServerTimeCalculators.Count > 0));
            Assert.Equal(new[] { LayerMask.NameToLayer("0"), LayerMask.NameToLayer("1") }, c.Select(x => x.gameObject.layer));
            Assert.Equal(ConnectionType.Server, c[0].ConnectionType);
            Assert.Equal(0, c[0].ConnectionId);
            Assert.Equal(ConnectionType.Client, c[1].ConnectionType);
            Assert.Equal(1, c[1].ConnectionId);
            Assert.Contains("OnConnectedToServer 1", c[1].Calls);
            Assert.Equal(new[] { 1 }, c[0].ServerTimeCalculators.Keys);
            Assert.Empty(errors);
        }

        [Fact]
        public void WhatThePeersCreateChangeAndRemoveReachesTheOtherSide()
        {
            var c = Screens(2);
            Do("click UI 0/Start Server");
            Do("click UI 0/Start Game");
            c[0].String.Value = new string('x', 300) + "ő€";
            Do("click UI 1/Connect Client");
            Assert.True(Run(() => c[1].ThePlayer));
            Assert.Equal(2, On<PELDADOR.Networking2.Example.Map>(c[1]).transform.childCount);
            Assert.Equal(new string('x', 300) + "ő€", c[1].String.Value);
            var projectiles = c.Select(On<PELDADOR.Networking2.Example.Projectile>).ToArray();

            int changes = 0;
            c[1].Int.OnChange += (a, b) => changes++;
            c[1].Bool.OnChange += (a, b) => changes++;
            c[1].Rotation.OnChange += (a, b) => changes++;
            c[1].Short.OnChange += (a, b) => changes++;
            c[1].Player.OnChange += (a, b) => changes++;
            c[0].Int.Value = 5;
            c[0].Bool.Value = true;
            c[0].Rotation.Value = Quaternion.Euler(0, 90, 0);
            c[0].Short.Value = new Vector2Short(3, -4);
            c[0].Player.Value = c[0].ThePlayer;
            c[0].Ints.Add(7);
            projectiles[0].intlist.Add(0);
            projectiles[0].intlist.Add(7);
            var created = c[0].New<CreateProjectile>().Create();
            Input.Hold(KeyCode.W);
            Assert.True(Run(() => changes == 5 && c[1].ThePlayer.transform.position.z > 0.5f));
            Input.Release(KeyCode.W);
            Assert.Equal(new Vector2Short(3, -4), c[1].Short.Value);
            Assert.Same(c[1].ThePlayer, c[1].Player.Value);
            Assert.Equal(new[] { 7 }, c[1].Ints);
            c[1].Ints[0] = 9;
            Assert.True(Run(() => c[0].Ints.Single() == 9, 20));
            Assert.Equal(3, projectiles[1].intlist.Fields.Count);
            projectiles[0].intlist.Add(0);
            Assert.True(Run(() => projectiles[1].intlist.Count.Value == 3));
            Assert.Equal(new[] { 0, 7, 0 }, projectiles[1].intlist.Select(f => f.Value));
            Assert.True(c[1].Objects.ContainsKey(created.Id));
            Assert.InRange(c[1].timer.Value, c[0].timer.Value - 0.1f, c[0].timer.Value);
            Assert.Contains(Object.FindObjectsOfType<UnityEngine.UI.Text>(), t => t.transform.root.name == "UI 1" && t.text == c[1].timer.Value.ToString());

            Input.Press(KeyCode.O);
            Assert.True(Run(() => !c[0].ThePlayer && !c[1].ThePlayer, 20));
            projectiles[0].Remove();
            Assert.True(Run(() => !projectiles[1], 20));
            Assert.Empty(errors);
        }

        [Fact]
        public void SendersRunTheirBodyOnTheServerAndOnEachClient()
        {
            var c = Connected(3, startGame: true);
            var lines = c.Select(x => x.ThePlayer.gameObject.AddComponent<LineRenderer>()).ToArray();
            var toServer = c[1].New<TanxContext.DisableObjectVisualsSender>();
            toServer.NetworkBehaviour.Value = c[1].ThePlayer;
            toServer.SendToServer();
            Assert.True(Run(() => !lines[0].enabled));
            Assert.True(lines[1].enabled && lines[2].enabled);

            var toClients = c[0].New<TanxContext.DisableObjectVisualsSender>();
            toClients.NetworkBehaviour.Value = c[0].ThePlayer;
            lines[0].enabled = true;
            toClients.SendToClients();
            Assert.False(lines[0].enabled);
            Assert.True(Run(() => !lines[1].enabled && !lines[2].enabled));
        }

        [Fact]
        public void AClientPastThePlayerLimitIsToldTheGameIsFull()
        {
            var c = Screens(3);
            GlobalSettings.Instance.PlayerLimit = 2;
            Do("click UI 0/Start Server");
            Do("click UI 1/Connect Client");
            Assert.True(Run(() => c[1].ConnectionId == 1));
            Do("click UI 2/Connect Client");
            Assert.True(Run(() => c[2].Calls.Contains("OnGameFull")));
            Assert.Equal(-1, c[2].ConnectionId);
            Assert.Single(c[0].Connections);
        }

        [Fact]
        public void LeavingReachesThePeerAndAnAddressWithoutHostFails()
        {
            var c = Connected(3);
            Object.Destroy(c[1].gameObject);
            Assert.True(Run(() => c[0].Calls.Contains("OnClientDisconnection 1")));
            c[0].Reset();
            Assert.True(Run(() => c[2].Calls.Contains("OnServerDisconnection")));
            Assert.DoesNotContain("OnFailedToConnectToHost", c[2].Calls);
            c[2].ConnectToServer("127.0.0.2");
            Assert.True(Run(() => c[2].Calls.Contains("OnFailedToConnectToHost"), 1000));
        }

        [Fact]
        public void TheClientFollowsTheServersClockAndInterpolatesTheOwnersSyncs()
        {
            var c = Connected(2, startGame: true);
            var positions = c.Select(On<global::PositionSync>).ToArray();
            var rotations = c.Select(On<RotationSync>).ToArray();
            Run(() =>
            {
                positions[0].Vector3Position = new Vector3(Time.time, 0, 0);
                rotations[0].FloatRotation = Time.time * 10;
                return false;
            }, 100);
            Assert.Equal(c[0].ServerTime, c[1].ServerTime, 1);
            float delayed = c[1].ServerTimeCalculators[0].DelayedSmoothedServerTime;
            Assert.InRange(positions[1].transform.position.x, delayed - 0.03f, delayed + 0.03f);
            Assert.InRange(rotations[1].transform.rotation.eulerAngles.y, delayed * 10 - 2, delayed * 10 + 2);
            Assert.True(positions[0].transform.position.x > positions[1].transform.position.x + 0.1f);
        }

        [Fact]
        public void TheDiagnosticsSwitchesRunBetweenTwoPeers()
        {
            var c = Screens(2);
            GlobalSettings.Instance.EnableNetworkLogging = true;
            GlobalSettings.Instance.OutputNetworkByteInfo = true;
            Do("click UI 0/Start Server");
            Do("click UI 0/Start Game");
            Do("click UI 1/Connect Client");
            Assert.True(Run(() => c[1].ThePlayer));
            Input.Hold(KeyCode.W);
            Run(() => Time.time > 10.5f, 600);
            Input.Press(KeyCode.Mouse1);
            Assert.True(Run(() => !c[1].ThePlayer));
            Assert.Empty(errors);
        }

        [Fact]
        public void TypeIdsFollowTheOrdinalOrderOfTheTypeNamesWhateverTheLocale()
        {
            var names = TypeIds.TypesById.OrderBy(x => x.Key).Select(x => x.Value.FullName).ToList();
            Assert.Equal(names.OrderBy(x => x, System.StringComparer.Ordinal), names);
        }

        [Fact]
        public void AnObjectNoLongerRenderedIsDestroyedOnceAndMadeAnewWhenRenderedAgain()
        {
            var c = Screens(1)[0];
            var shown = c.Shown;
            c.Show = false;
            EngineLoop.Frames(3);
            Assert.Equal(1, c.Destroyed);
            c.Show = true;
            EngineLoop.Frames(1);
            Assert.NotSame(shown, c.Shown);
        }

        [Fact]
        public void ResetReplacesTheContextWithAFreshOneOfTheSameGameIdAndSaveSlot()
        {
            var game = Path.Combine(Path.GetTempPath(), "tanx");
            File.Copy("/bin/sleep", game, true);
            using var otherGame = Process.Start(game, "60");
            var c = Screens(2);
            otherGame.Kill();
            Assert.Equal(new[] { 100, 101 }, c.Select(x => x.SaveId));
            Do("click UI 1/Start Server");
            Do("click UI 1/Start Game");
            var player = c[1].ThePlayer;
            c[1].Reset();
            EngineLoop.Frames(2);
            var fresh = Object.FindObjectsOfType<PeerContext>().Single(x => x.GameId == 1);
            Assert.False(c[1]);
            Assert.False(player);
            Assert.Equal(LayerMask.NameToLayer("1"), fresh.gameObject.layer);
            Assert.Equal(101, fresh.SaveId);
            Do("click UI 0/Start Server");
            Assert.True(c[0].Connector.HostId >= 0);
        }
    }
}
