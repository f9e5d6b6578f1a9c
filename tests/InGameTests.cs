using System.IO;
using System.Linq;
using PELDADOR.Networking2;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>A single player's session from the lobby on, as the host program starts it.</summary>
    public abstract class InGameTest : GameTest
    {
        /// <summary>The lobby of a new single player campaign.</summary>
        protected static TanxContext Lobby(string profile = "Alice", int difficulty = 0)
        {
            var context = Start();
            CreateProfile(profile, false, difficulty);
            Do("click PlaySingle", "wait 2");
            return context;
        }

        protected static Actor[] Actors(TanxContext context, bool ai)
        {
            return context.AllPlayerObjects.Select(a => a.Value).Where(a => a && a.AI.Value == ai && !a.GetComponent<Attributes>().Died.Value).ToArray();
        }

        /// <summary>The player puts the mouse on the target, where the context's camera shows it, and
        /// fires the first slot's cannon until the target is dead.</summary>
        protected static void Kill(Actor target)
        {
            var camera = target.TanxContext.ContextCamera;
            double tan = System.Math.Tan(camera.fieldOfView * Mathf.Deg2Rad / 2);
            for (int i = 0; i < 50 && !target.GetComponent<Attributes>().Died.Value; i++)
            {
                var seen = Quaternion.Inverse(camera.transform.rotation) * (target.transform.position - camera.transform.position);
                double x = (seen.x / seen.z / tan * Screen.height / Screen.width + 1) * Screen.width / 2, y = (seen.y / seen.z / tan + 1) * Screen.height / 2;
                Do(System.FormattableString.Invariant($"mouse {x} {y}"), "press Mouse0", "wait 10");
            }
        }

        /// <summary>Lets the drones' shells, made deadly and aimed true, hit the player until it dies.</summary>
        protected static void LetDronesKillThePlayer(TanxContext context)
        {
            GlobalSettings.Instance.ReciduDamageAI = true;
            AvatarAIHolder.instance.Avatars[0].AimErrorAllowance = 0;
            var player = Actors(context, false).Single();
            for (int i = 0; i < 500 && !player.GetComponent<Attributes>().Died.Value; i++) Do("wait 1");
        }

        protected PlayerSave Saved() { return JsonUtility.FromJson<PlayerSave>(File.ReadAllText(Path.Combine(Data, "playerData.json"))); }

        /// <summary>A profile that has come this far, then the program started again.</summary>
        protected TanxContext Progressed(System.Action<PlayerSave> progress)
        {
            Start();
            CreateProfile("Alice");
            var save = Saved();
            progress(save);
            File.WriteAllText(Path.Combine(Data, "playerData.json"), JsonUtility.ToJson(save, true));
            return Start();
        }

        /// <summary>Closes the stats, opens the chest, turns every card and takes the loot.</summary>
        protected static ItemVisual[] TakeLoot(TanxController controller)
        {
            Do("click StatsCloseBtn", "wait 2", "click OpenChestBtn", "wait 80");
            var cards = controller.playerOverlayUI.LootItemPanel.GetComponentsInChildren<ItemVisual>();
            foreach (var card in cards) card.GetComponent<Button>().onClick.Invoke();
            Do("click AcceptLootBtn", "wait 5");
            return cards;
        }

        /// <summary>Starts the selected map and shoots each wave's enemy until it is dead.</summary>
        protected static void PlayMap(int waves = 2)
        {
            Do("click startGameButton", "wait 300");
            for (int i = 0; i < waves; i++)
            {
                var enemy = Actors(Object.FindObjectOfType<TanxContext>(), true).Single();
                Kill(enemy);
                Do("wait 60");
            }
        }

        protected static void Press(Component button) { button.GetComponent<Button>().onClick.Invoke(); }
    }

    /// <summary>Maps and waves, the end of a map, endless mode, pause and the simple tutorial.</summary>
    public class InGameTests : InGameTest
    {
        [Fact]
        public void AWaveEndsWhenItsEnemiesAreDeadAndFailsBackToTheLobbyWhenThePlayerIs()
        {
            var context = Lobby();
            var controller = context.tanxController;
            Do("click startGameButton", "wait 10");
            Assert.Equal("Drone x1", controller.NextWaveDetail.transform.GetChild(0).GetChild(2).GetComponent<Text>().text);
            Do("wait 300");
            var drone = Actors(context, true).Single();
            Assert.Equal("Wave 1 of 2", controller.playerOverlayUI.waveMeterText.text);

            Kill(drone);
            Assert.True(drone.GetComponent<Attributes>().Died.Value);
            Do("wait 20");
            Assert.Equal(1, context.CurrentWaveIndex.Value);
            Assert.Equal("Final Wave", context.WaveMeterText.Value);
            Assert.Single(Actors(context, true));

            LetDronesKillThePlayer(context);
            Do("wait 1");
            Assert.Equal(("Wave", "Failed"), (controller.MapStart.WorldText.text, controller.MapStart.MapText.text));
            Assert.Equal(1, TanxController.GetPlayerStat(controller.MyPlayerInfo, Stats.Kills));
            Do("wait 170");
            Assert.Equal(0, context.GameState.Value);
            Assert.True(controller.playerOverlayUI.statPanel.gameObject.activeSelf);
            Assert.Equal(new[] { -1, 0, 0 }, controller.MyPlayerInfo.LastUnlockedMap.Select(m => m.Value));
        }

        [Fact]
        public void ACompletedMapShowsTheStatsGivesTheChestsLootAndUnlocksTheNextMap()
        {
            var context = Lobby();
            var controller = context.tanxController;
            PlayMap();
            Assert.Equal(("Planet 1 - 1", "Complete"), (controller.MapStart.WorldText.text, controller.MapStart.MapText.text));
            Do("wait 200");
            Assert.Equal(0, context.GameState.Value);
            var row = controller.playerOverlayUI.statHolder.GetComponentInChildren<StatItem>();
            Assert.Equal(("Alice", "Basic Tank", "2"), (row.PlayerName.text, row.AvatarName.text, row.Kills.text));
            Assert.Equal(new[] { -1, 0, 1 }, Saved().LastUnlockedMap);

            var cards = TakeLoot(controller);
            Assert.InRange(cards.Length, 2, 5);
            int credits = int.Parse(cards.Last().CreditsAmt.text);
            Assert.Equal(credits, controller.MyPlayerInfo.Credits.Value);
            Assert.Equal(1, context.MapIndex.Value);
            var save = Saved();
            Assert.Equal((cards.Length + 1, credits), (save.Avatars.Count + save.Cores.Count, save.Credits));
        }

        [Fact]
        public void CompletingTheLastMapCompletesTheGameWhichUnlocksEndlessMode()
        {
            var context = Progressed(save => save.LastUnlockedMap = new[] { -1, 1, 7 });
            Do("click PlaySingle", "wait 10");
            Assert.Equal((1, 7), (context.PlanetIndex.Value, context.MapIndex.Value));
            PlayMap();
            Do("wait 200");
            TakeLoot(context.tanxController);
            Assert.True(context.tanxController.playerOverlayUI.GameCompleteMenu.gameObject.activeSelf);
            Assert.True(Saved().GameCompleted);

            Do("click ExitGame", "wait 2", "click PlaySingleEndless", "wait 2");
            context = Object.FindObjectOfType<TanxContext>();
            Assert.True(context.endlessMode.Value);
            Assert.Equal("Endless", context.tanxController.playerOverlayUI.MenuTitle.text);
        }

        [Fact]
        public void AHardcoreProfileWhosePlayerDiesIsGoneAtTheNextStart()
        {
            var context = Start();
            CreateProfile("Hardy", hardcore: true);
            Do("click PlaySingle", "wait 2", "click startGameButton", "wait 360");
            LetDronesKillThePlayer(context);
            Do("wait 200");
            Assert.True(Saved().DiedHardcore);
            Assert.True(context.tanxController.playerOverlayUI.hardcoreDeathWindow.activeSelf);

            Do("click ExitGameHardcore", "wait 2");
            Assert.False(File.Exists(Path.Combine(Data, "playerData.json")));
            Assert.True(Object.FindObjectOfType<TanxContext>().startScreen.createNewProfileWindow.activeSelf);
        }

        [Fact]
        public void EndlessLevelsGrowHarderAndAfterTheCheckpointPlayGoesOn()
        {
            var context = Progressed(save => save.GameCompleted = true);
            GlobalSettings.Instance.EndlessTestMode = true;
            GlobalSettings.Instance.testStartingLevel = 4;
            GlobalSettings.Instance.ReciduDamage = GlobalSettings.Instance.DisableAIActions = true;
            Do("click PlaySingleEndless", "wait 2", "click startGameButton", "wait 300");
            context = Object.FindObjectOfType<TanxContext>();
            var controller = context.tanxController;
            Assert.Equal(("Endless Mode", "Wave 5"), (controller.MapStart.WorldText.text, controller.MapStart.MapText.text));
            var enemies = Actors(context, true);
            Assert.InRange(enemies.Length, 4, 6);
            float health = enemies[0].GetComponent<Attributes>().GetAttributeValue(CharacterAttribute.Health);
            // The one kind of enemy (10 damage a second) is no stronger than the planet's others: its damage is scaled up.
            Assert.Equal(250f / 10f * 1.5f * 100f * 1.25f, enemies[0].GetComponent<Attributes>().GetAttributeValue(CharacterAttribute.DamageBoost), 1);
            foreach (var enemy in enemies) Kill(enemy);

            Do("wait 20");
            Assert.Equal((5, 5), (context.endlessLevel.Value, Saved().EndlessLevel));
            Assert.True(context.EndlessFadeIn.Value);
            Do("wait 200");
            Assert.Equal(("Checkpoint Reached!", "Wave 6"), (controller.MapStart.WorldText.text, controller.MapStart.MapText.text));
            Assert.False(context.EndlessFadeIn.Value);
            Do("wait 210");
            enemies = Actors(context, true);
            Assert.InRange(enemies.Length, 4, 6);
            Assert.True(enemies[0].GetComponent<Attributes>().GetAttributeValue(CharacterAttribute.Health) > health);
            Assert.Single(Actors(context, false));
        }

        [Fact]
        public void TheLobbyKeepsLockedMapsLockedAndTheLoweredDifficultyAppliesToTheEnemies()
        {
            var context = Lobby("Alice", difficulty: 2);
            var controller = context.tanxController;
            var maps = controller.mapBtnHolder.GetComponentsInChildren<Toggle>();
            Assert.Equal(new[] { true, false, false, false, false, false, false, false }, maps.Select(m => m.interactable));
            Do("click planetForward", "wait 1");
            Assert.Equal(("Planet 2", "Defeat <color=#FFEA90FF>Planet 1</color> to unlock!"), (controller.mapName.text, controller.lockedText.text));
            Assert.Equal("Map Locked", controller.startGameButton.GetComponentInChildren<Text>().text);
            Assert.False(controller.startGameButton.interactable);

            Do("click planetBackward", "wait 10", "click reduceDifficultyBtn", "click ReduceDifficulty");
            Assert.EndsWith("Difficulty: Normal", controller.playerOverlayUI.progressText.text);
            Assert.Equal(new[] { 0, 0, 0 }, Saved().LastUnlockedMap);
            Do("click startGameButton", "wait 300");
            Assert.Equal(100, Actors(context, true).Single().GetComponent<Attributes>().GetAttributeValue(CharacterAttribute.Health));
        }

        [Fact]
        public void EscapePausesTheGameWithItsOptionsAndTheMainMenuLeadsBackToTheStartScreen()
        {
            var context = Lobby();
            var overlay = context.tanxController.playerOverlayUI;
            Do("click startGameButton", "wait 20", "press Escape", "wait 1");
            Assert.True(overlay.PausePanel.activeSelf);
            Assert.Equal(0, Time.timeScale);
            Do("click OpenOptions", "wait 1");
            Assert.True(MasterCanvas.Instance.OptionsPanel.activeSelf);
            Do("press Escape", "wait 1", "click CloseOptions", "click ExitInGameMenu", "wait 1");
            Assert.Equal((false, 1f), (overlay.PausePanel.activeSelf, Time.timeScale));

            Do("press Escape", "wait 1", "click PauseMainMenuBtn", "wait 5");
            Assert.Equal(0, context.GameState.Value);
            Assert.Empty(context.AllPlayerObjects);
            Do("click ExitGame", "wait 2");
            Assert.True(Object.FindObjectOfType<TanxContext>().startScreen.gameObject.activeSelf);
        }

        [Fact]
        public void TheSimpleTutorialAsksToMoveThenToFireAndIsDoneOnce()
        {
            var context = Lobby();
            var tutorial = context.tanxController.SimpleTutorial;
            Do("click startGameButton", "wait 170");
            Assert.Equal((1f, 0f), (tutorial.MovementTooltip.alpha, tutorial.ActionKeysTooltip.alpha));
            Do("wait 50", "hold W", "wait 50", "release W", "wait 25");
            Assert.Equal((0f, 1f), (tutorial.MovementTooltip.alpha, tutorial.ActionKeysTooltip.alpha));
            Do("press Space", "wait 50");
            Assert.Equal(0f, tutorial.ActionKeysTooltip.alpha);
            Assert.True(Saved().TutorialComplete);
        }

        [Fact]
        public void ATutorialStepThatGoesOnByItselfWithoutAClipShowsTheNextStep()
        {
            var overlay = Lobby().tanxController.playerOverlayUI;
            overlay.TutorialScript.Text.gameObject.AddComponent<Text>();
            overlay.TutorialScript.SequenceGroup = new[] {
                new TutorialSequence { Text = "Hi", AutoContinue = true, DisabledActions = new int[0] },
                new TutorialSequence { Text = "Go", DisabledActions = new int[0] } };
            overlay.TutorialPanel.SetActive(true);
            Do("wait 50");
            Assert.Equal("Go", overlay.TutorialScript.Text.GetComponent<Text>().text);
        }
    }
}
