using System;
using System.IO;
using System.Linq;
using PELDADOR.Networking2;
using Steamworks;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The start screen's jobs: profiles, saves, options, play, host and join, achievements.</summary>
    public class MenuTests : GameTest
    {
        ProfileObj Shown(TanxContext context) { return context.startScreen.currentProfileWindow.GetComponent<ProfileObj>(); }

        string Save(int slot) { return Path.Combine(Data, slot == 0 ? "playerData.json" : "playerData-" + (slot + 1) + ".json"); }

        [Fact]
        public void CreatingAHardcoreProfileAsksFirstThenWritesTheSaveAndSelectsIt()
        {
            var context = Start();
            Do("type profileNameInput Alice", "type difficultyDropdown 2", "wait 1", "click hardcoreToggle", "click createNewCreateBtn");
            Assert.True(context.startScreen.hardcoreWarningWindow.activeInHierarchy);
            Assert.Empty(context.playerSaves);

            Do("click CreateNewProfile", "wait 2");
            var save = JsonUtility.FromJson<PlayerSave>(File.ReadAllText(Save(0)));
            Assert.Equal(("Alice", true, 1), (save.PlayerName, save.IsHardcore, save.LastUnlockedMap[0]));
            Assert.Equal(("avatar-tank", "core-cannon"), (save.SelectedAvatar.Guid, save.Cores.Single().Guid));
            Assert.Equal(0, PlayerPrefs.GetInt("SelectedSaveIndex"));
            Assert.False(context.startScreen.createNewProfileWindow.activeSelf);
            Assert.StartsWith("Alice<color=#FF0000> (Hardcore)", Shown(context).details.text);
        }

        [Fact]
        public void AProfileNeedsANameAndThereAreAtMostTen()
        {
            var context = Start();
            Do("wait 1", "click createNewCreateBtn", "click createNewCancelBtn");
            Assert.Empty(context.playerSaves);
            Assert.True(context.startScreen.createNewProfileWindow.activeSelf);

            for (int i = 1; i <= 10; i++) CreateProfile("P" + i);
            Do("click OpenProfiles", "wait 2");
            Assert.Equal(10, Directory.GetFiles(Data, "playerData*.json").Length);
            Assert.False(context.startScreen.createNewProfileBtn.interactable);

            File.WriteAllText(Save(9), "{");
            Start();
            CreateProfile("P11");
            Assert.Equal("P1", JsonUtility.FromJson<PlayerSave>(File.ReadAllText(Save(0))).PlayerName);
        }

        [Fact]
        public void AnotherProfileCanBeSelectedAndDeletingOneSelectsItsNeighbour()
        {
            var context = Start();
            CreateProfile("Alice");
            CreateProfile("Bob");
            Assert.Equal(1, PlayerPrefs.GetInt("SelectedSaveIndex"));
            Do("click OpenProfiles", "wait 2", "click Profile 1", "click CloseProfiles");
            Assert.Equal(0, PlayerPrefs.GetInt("SelectedSaveIndex"));
            Assert.StartsWith("Alice", Shown(context).details.text);

            Do("click OpenProfiles", "wait 2", "click OpenDeleteProfile", "click DeleteProfile", "wait 2", "click CloseProfiles");
            Assert.False(File.Exists(Save(0)));
            Assert.Equal(1, PlayerPrefs.GetInt("SelectedSaveIndex"));
            Assert.StartsWith("Bob", Shown(context).details.text);

            Do("click OpenProfiles", "wait 2", "click OpenDeleteProfile", "click DeleteProfile", "wait 2");
            Assert.Empty(Directory.GetFiles(Data, "playerData*.json"));
            Assert.True(context.startScreen.createNewProfileWindow.activeInHierarchy);
        }

        [Fact]
        public void SavedProgressReadsBackTheSameAfterARestart()
        {
            var context = Start();
            CreateProfile("Alice");
            Do("click PlaySingle", "wait 2");
            var info = context.tanxController.MyPlayerInfo;
            var core = context.CreateCoreInstance("core-cannon", ItemRarity.Epic);
            core.EnhancementLevels[1].Value = 2;
            core.CoreDamageMod.Value = 15;
            info.AvailableCores.Add(core);
            var avatar = context.CreateAvatarInstance("avatar-tank", ItemRarity.Rare);
            avatar.EnhancementLevels[0].Value = 3;
            info.AvailableAvatars.Add(avatar);
            info.SelectedAvatarIndex.Value = 1;
            info.Credits.Value = 1234;
            info.LastUnlockedMap[2].Value = 5;
            info.GameCompleted.Value = true;
            info.TutorialComplete.Value = true;
            context.tanxController.SavePlayer();

            context = Start();
            Do("click PlaySingleEndless", "wait 2");
            info = context.tanxController.MyPlayerInfo;
            Assert.True(context.endlessMode.Value);
            Assert.Equal((1234, true, true, 5), (info.Credits.Value, info.GameCompleted.Value, info.TutorialComplete.Value, info.LastUnlockedMap[2].Value));
            Assert.Equal((ItemRarity.Epic, 2, 15f), (info.AvailableCores[1].Value.Rarity, info.AvailableCores[1].Value.EnhancementLevels[1].Value, info.AvailableCores[1].Value.CoreDamageMod.Value));
            Assert.Equal((ItemRarity.Rare, 3), (context.tanxController.SelectedAvatar.Rarity, context.tanxController.SelectedAvatar.EnhancementLevels[0].Value));
        }

        [Fact]
        public void VolumesAreSavedOnCloseAndAReboundKeyIsReadBackAtTheNextStart()
        {
            try
            {
                Start();
                var canvas = MasterCanvas.Instance;
                Do("click OpenOptions", "type MasterSlider 5", "type MusicSlider 0");
                Assert.Equal(20f, PlayerPrefs.GetFloat("masterVol"));
                Do("click CloseOptions");
                Assert.Equal((5f, 0f, 20f), (PlayerPrefs.GetFloat("masterVol"), PlayerPrefs.GetFloat("musicVol"), PlayerPrefs.GetFloat("sfxVol")));

                Do("click OpenOptions", "click BindUp", "press UpArrow", "wait 2");
                Assert.Equal(KeyCode.UpArrow, GameInput.DefaultInputSets[0].Up);
                Assert.Equal("UpArrow", PlayerPrefs.GetString("Up"));
                Assert.False(canvas.SelectKeyPanel.activeSelf);

                GameInput.DefaultInputSets[0].Up = KeyCode.W;
                Start();
                Assert.Equal(KeyCode.UpArrow, GameInput.DefaultInputSets[0].Up);
                Assert.Equal("UPARROW", MasterCanvas.Instance.BindingButtons[0].GetComponentInChildren<UnityEngine.UI.Text>().text);
                Assert.Equal(5f, MasterCanvas.Instance.MasterSlider.value);
            }
            finally
            {
                GameInput.DefaultInputSets[0].Up = KeyCode.W;
            }
        }

        [Fact]
        public void PlaySingleShowsTheLobbyAndEndlessStaysLockedUntilTheCampaignIsComplete()
        {
            var context = Start();
            CreateProfile("Alice");
            Do("click PlaySingleEndless", "wait 1");
            Assert.Equal("Must complete Campaign Mode to unlock Endless Mode!", MasterCanvas.Instance.errorText.text);
            Assert.True(MasterCanvas.Instance.errorPopup.activeSelf);
            Assert.Null(context.tanxController);
            Assert.False(GlobalSettings.Instance.UnrestrictedEndlessMode);

            Do("click errorCloseBtn", "click PlaySingle", "wait 3");
            var controller = context.tanxController;
            Assert.False(context.startScreen.gameObject.activeSelf);
            Assert.Equal(("Campaign", "Planet 1", "Start"), (controller.playerOverlayUI.MenuTitle.text, controller.mapName.text, controller.startGameButton.GetComponentInChildren<UnityEngine.UI.Text>().text));
            Assert.Equal("Alice", controller.MyPlayerInfo.Name.Value);
            Assert.False(context.endlessMode.Value);
        }

        [Fact]
        public void AClientJoinsTheHostsCampaignByAddress()
        {
            Start();
            CreateProfile("Host");
            CreateProfile("Guest");
            var c = HostAndJoin("127.0.0.1", 1);
            Assert.True(c[1].tanxController && c[1].tanxController.Loaded && c[0].PlayerInfos.Any(p => p.Value.Name.Value == "Guest"));
            Assert.Equal(c[1].ConnectionId, c[0].PlayerInfos.Single(p => p.Value.Name.Value == "Guest").Value.ConnectionId.Value);
            Assert.Equal(ConnectionType.Client, c[1].ConnectionType);
            Assert.Equal("127.0.0.1", PlayerPrefs.GetString("IpAddress"));
            Assert.Equal("Ready", c[1].tanxController.startGameButton.GetComponentInChildren<UnityEngine.UI.Text>().text);
        }

        [Fact]
        public void AClientWhoseHardcoreOrDifficultyDiffersIsRefused()
        {
            Start();
            CreateProfile("Host");
            CreateProfile("Hard", hardcore: true, difficulty: 2);
            CreateProfile("Other", difficulty: 2);
            foreach (var (profile, message) in new[] { (1, "Cannot join a softcore game with a hardcore profile!"), (2, "Selected profile difficulty does not match host difficulty!") })
            {
                var c = HostAndJoin("", profile);
                Assert.True(Run(() => MasterCanvas.Instance.errorPopup.activeSelf));
                Assert.Equal(message, MasterCanvas.Instance.errorText.text);
                Assert.True(Run(() => !c[1] && UnityEngine.Object.FindObjectsOfType<TanxContext>().Length == 2));
                Assert.True(Run(() => c[0].ConnectedPlayerInfos.Count == 1));
                RemoveHosts();
                Start();
            }
        }

        [Fact]
        public void AReturningClientGetsItsPlayerInfoBack()
        {
            var context = Start();
            CreateProfile("Host");
            Do("click HostCampaign");
            context.OnClientConnection(1);
            context.OnClientDisconnection(1);
            Assert.Single(context.ConnectedPlayerInfos);
            context.OnClientConnection(1);
            Assert.Equal(2, context.PlayerInfos.Count.Value);
            Assert.False(context.PlayerInfos[1].Value.Disconnected.Value);
        }

        [Fact]
        public void TheAchievementsWindowListsEveryAchievementWithHowManyAreCompleted()
        {
            SteamAPI.Init();
            SteamUserStats.RequestCurrentStats();
            SteamUserStats.SetAchievement("COMPLETE_GAME");
            SteamUserStats.StoreStats();
            SteamAPI.Shutdown();

            Start();
            Do("wait 2", "click OpenAchievements");
            int count = Enum.GetValues(typeof(Achievement)).Length;
            Assert.Equal(count, MasterCanvas.Instance.achievementHolder.childCount);
            Assert.Equal("1/" + count + " Completed (1%)", MasterCanvas.Instance.achievementProgressText.text);
        }
    }
}
