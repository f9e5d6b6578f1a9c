using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using PELDADOR.Networking2;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The game as the host starts it, with fresh folders for the saves and PlayerPrefs and
    /// for the Steam stand-in; Start() again is a restart of the program on the same folders.</summary>
    public abstract class GameTest : EngineTest
    {
        static readonly string[] Folders = { "UNITY_PERSISTENT_DATA_PATH", "STEAM_STANDIN_DIR" };
        readonly string[] before = Folders.Select(Environment.GetEnvironmentVariable).ToArray();
        protected readonly string Data = Directory.CreateTempSubdirectory().FullName;

        protected GameTest()
        {
            Environment.SetEnvironmentVariable(Folders[0], Data);
            Environment.SetEnvironmentVariable(Folders[1], Directory.CreateTempSubdirectory().FullName);
        }

        public override void Dispose()
        {
            base.Dispose();
            for (int i = 0; i < Folders.Length; i++) Environment.SetEnvironmentVariable(Folders[i], before[i]);
        }

        protected static TanxContext Start()
        {
            EngineLoop.Reset();
            Scene.Load(example: false, steam: false);
            EngineLoop.Frames(3);
            return UnityEngine.Object.FindObjectOfType<TanxContext>();
        }

        /// <summary>Creates a profile from the start screen (the first one from the window that opens by itself).</summary>
        protected static void CreateProfile(string name, bool hardcore = false, int difficulty = 0)
        {
            if (!UnityEngine.Object.FindObjectOfType<TanxContext>().startScreen.createNewProfileWindow.activeSelf)
                Do("click OpenProfiles", "wait 2", "click createNewProfileBtn");
            Do("type profileNameInput " + name, "type difficultyDropdown " + difficulty, "wait 1");
            if (hardcore) Do("click hardcoreToggle", "click createNewCreateBtn");
            Do("click createNewCreateBtn", "wait 2");
        }

        /// <summary>The first screen hosts the first profile's campaign; a screen added for each guest profile
        /// (GameStart.AddScreen) connects to it over UDP, by address when one is given, one after the other.</summary>
        protected static TanxContext[] HostAndJoin(string address, params int[] guests)
        {
            var host = UnityEngine.Object.FindObjectOfType<TanxContext>();
            host.selectedSaveIndex = 0;
            host.startScreen.HostCampaign.onClick.Invoke();
            Assert.True(host.Connector.HostId >= 0, "UDP port 8000 is taken by another program");
            var screens = new List<TanxContext> { host };
            foreach (int profile in guests)
            {
                host.GameStart.AddScreen();
                EngineLoop.Frames(2);
                var guest = UnityEngine.Object.FindObjectsOfType<TanxContext>().Single(c => !screens.Contains(c));
                screens.Add(guest);
                guest.selectedSaveIndex = profile;
                guest.startScreen.IPAddress.text = address;
                guest.startScreen.IPAddress.onEndEdit.Invoke(address);
                guest.startScreen.Connect.onClick.Invoke();
                Run(() => !guest || guest.tanxController && guest.tanxController.Loaded && host.ConnectedPlayerInfos.Count(p => !string.IsNullOrEmpty(p.Name.Value)) == screens.Count);
            }
            return screens.ToArray();
        }
    }

    public class GameStartTests : GameTest
    {
        [Fact]
        public void TheStartScreenShowsTheVersionAndOpensTheCreateWindowWhileThereIsNoProfile()
        {
            var context = Start();
            var screen = context.startScreen;
            Assert.Equal("v" + Application.version, screen.VersionInfo.text);
            Assert.True(screen.createNewProfileWindow.activeInHierarchy);
            Assert.Equal("No Profile", screen.currentProfileWindow.GetComponent<ProfileObj>().details.text);

            CreateProfile("Alice");
            screen = Start().startScreen;
            Assert.False(screen.createNewProfileWindow.activeSelf);
            Assert.StartsWith("Alice", screen.currentProfileWindow.GetComponent<ProfileObj>().details.text);
        }

        [Fact]
        public void TheContextsFieldIndicesFollowTheOrdinalOrderOfTheirNamesWhateverTheLocale()
        {
            var context = Start();
            var names = context.Fields.Select(x => typeof(TanxContext).GetFields().Single(f => f.GetValue(context) == x).Name).ToList();
            Assert.Equal(names.OrderBy(x => x, StringComparer.Ordinal), names);
        }
    }
}
