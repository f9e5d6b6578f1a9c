// The game's scene: what it holds besides GameStart, in code, and no more. GlobalSettings gets the
// values the scene would give it; the holders get the game's data (GameData); the scene's
// singletons (MasterCanvas, sound players, achievements, Steam stats) and the TanxContext prefab
// with its start screen and controller are blank placeholders made from their fields' types
// (Placeholders), with what the code reads by position, by name or by component added to them:
// windows that open later start closed, controls that the code treats as parts of a window are
// inside it, the buttons the inspector wires call their methods (a method that no button field
// names gets a button of that name) and holders that are read by child index get those children.
using System;
using System.Linq;
using PELDADOR.Networking2;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class GameScene
    {
        /// <summary>Builds the game's scene objects and gives the TanxContext prefab for GameStart.</summary>
        public static TanxContext Load(GlobalSettings settings)
        {
            var avatar = GameData.Avatar();
            var actors = ScriptableObject.CreateInstance<CollisionMaterial>();
            actors.name = "playerCollisionMaterial";
            var core = GameData.Core(actors);
            var enemy = GameData.Enemy(core);
            Settings(settings, avatar, core);

            Scene<AvatarHolder>().avatars = new[] { avatar };
            Scene<CoreHolder>().cores = new[] { core };
            Scene<MapHolder>().planets = new[] { GameData.Planet(enemy, hazard: actors), GameData.Planet(enemy, "Planet 2") };
            Scene<AvatarAIHolder>().Avatars = new[] { enemy };
            Scene<PrefabHolder>().Prefabs = new[] { "AI Waiting Effect", "Beckon Effect", "Death Effect", "Teleport Effect", "Pickup Effect" }
                .Select(name => Placeholders.Prefab(name)).ToArray();
            Scene<AvatarPrefabHolder>().StrippedAvatarPrefabs = avatar.RarityNames.Select(name => Placeholders.Prefab(name)).ToArray();
            Scene<ConsumableItemHolder>();
            Scene<AchievementHolder>().achievements = GameData.Achievements();
            Scene<AudioClipHolder>();
            Scene<GUISoundPlayer>();
            Scene<BackgroundMusicPlayer>();
            Scene<AudioListener>();
            Placeholders.Child(Scene<AchievementPanel>().transform, "Animation", typeof(Animation));
            Scene(typeof(GlobalSettings).Assembly.GetType("SteamStatsAndAchievements"));
            MasterCanvas(Scene<MasterCanvas>());

            var context = Placeholders.Prefab<TanxContext>("TanxContext");
            StartScreen(context.startScreenPrefab);
            context.profileObjPrefab = Placeholders.Prefab("ProfileObj", typeof(ProfileObj));
            context.profileObjPrefab.AddComponent<Button>();
            Controller(context.tanxControllerPrefab);
            InGameScene.Load(context, actors);

            return context;
        }

        static T Scene<T>() where T : Component { return (T)Scene(typeof(T)); }
        internal static Component Scene(Type type)
        {
            var go = Placeholders.Inactive(type.Name, type);
            go.SetActive(true);
            return go.GetComponent(type);
        }

        static void Settings(GlobalSettings s, Avatar avatar, Core core)
        {
            float[] byRarity = { 1f, 1.1f, 1.25f, 1.4f, 1.6f };
            s.AIHealthPerPlayer = 0.5f;
            s.AIDamagePerPlayer = 0.25f;
            s.BrawlImpairmentMod = 1f;
            s.TeamOneHealthBarColor = Color.green;
            s.TeamTwoHealthBarColor = Color.red;
            s.WorldCreditModifiers = new[] { 1f, 1.5f, 2f, 2.5f, 3f, 3.5f, 4f };
            s.WorldHealthModifiers = new[] { 1f, 1.5f, 2f, 2.5f, 3f, 3.5f, 4f };
            s.WorldDamageModifiers = new[] { 1f, 1.5f, 2f, 2.5f, 3f, 3.5f, 4f };
            s.PerPlayerHealthModifier = new[] { 1f, 1.5f, 2f, 2.5f };
            s.PerPlayerDamageModifier = new[] { 1f, 1.25f, 1.5f, 1.75f };
            s.StoreItemSellBack = 0.5f;
            s.AvatarPrices = new[] { 500f, 1000f, 2000f, 4000f, 8000f };
            s.CorePrices = new[] { 250f, 500f, 1000f, 2000f, 4000f };
            s.CoreDamageModifiers = byRarity;
            s.CoreCostModifiers = byRarity;
            s.CorePerLevelMods = byRarity;
            s.AvatarCostModifiers = byRarity;
            s.AvatarHealthModifiers = byRarity;
            s.AvatarDamageModifiers = byRarity;
            s.AvatarPerLevelMods = byRarity;
            s.difficultySets = new[]
            {
                new GlobalSettings.DifficultySet { difficultyName = "Easy", enemyHealthMod = 0.75f, enemyDamageMod = 0.75f },
                new GlobalSettings.DifficultySet { difficultyName = "Normal", enemyHealthMod = 1f, enemyDamageMod = 1f },
                new GlobalSettings.DifficultySet { difficultyName = "Hard", enemyHealthMod = 1.5f, enemyDamageMod = 1.5f },
            };
            s.startingAvatars = new[] { avatar };
            s.startingCores = new[] { core };
            s.endlessHealthMultiplier = 1f;
            s.endlessDamageMultiplier = 1f;
            s.perWaveHealthMultiplier = 1.1f;
            s.perWaveDamageMultiplier = 1.05f;
            s.avatarPerLevelDmgBonus = 0.05f;
            s.avatarPerLevelHealthBonus = 0.05f;
            s.corePerLevelDmgBonus = 0.05f;
            s.coreCostModStart = 1f;
            s.avatarCostModStart = 1f;
            s.coreEnhCostModifier = 1.5f;
            s.avatarEnhCostModifier = 1.5f;
            s.baseRewardCredits = 100f;
            s.perLevelRewardCredits = 50f;
            s.MinConsumableWaitTime = 20f;
            s.MaxConsumableWaitTime = 40f;
            s.MinDropWaitTime = 10f;
            s.MaxDropWaitTime = 20f;
            s.ConsumableDuration = 10f;
            s.BlinkTime = 3f;
            s.PickupEffectName = "Pickup Effect";
            s.PickupRarityChances = new[] { 50f, 25f, 15f, 7f, 3f };
            s.Informational = new[] { "Enemies incoming!", "On my way.", "Need help!", "Careful!" };
            s.Compliments = new[] { "Nice shot!", "Well played!", "Great job!", "Thanks!" };
            s.Reactions = new[] { "Wow!", "Oops!", "Close one!", "Yes!" };
            s.Apologies = new[] { "Sorry!", "My bad.", "Oops, sorry.", "Won't happen again." };
        }

        static void MasterCanvas(MasterCanvas canvas)
        {
            // The key rows stay open: Start writes the saved keys into their labels.
            Inside(canvas.OptionsPanel, canvas.MasterSlider, canvas.SfxSlider, canvas.MusicSlider, canvas.VoiceSlider,
                canvas.VolumePanel.transform, canvas.ControlsHighlight, canvas.VolumeHighlight, canvas.SelectKeyPanel.transform);
            Inside(canvas.SelectKeyPanel, canvas.SelectKeyText);
            Inside(canvas.achievementPanel, canvas.achievementHolder, canvas.achievementProgressText);
            Inside(canvas.errorPopup, canvas.errorText, canvas.errorCloseBtn);
            Closed(canvas.OptionsPanel, canvas.SelectKeyPanel, canvas.achievementPanel, canvas.errorPopup);
            foreach (var slider in new[] { canvas.MasterSlider, canvas.MusicSlider, canvas.SfxSlider, canvas.VoiceSlider })
                slider.maxValue = 20;
            string[] keys = { "Up", "Down", "Left", "Right", "Fire1", "Fire2", "Fire3", "Fire4" };
            canvas.BindingButtons = keys.Select((key, i) =>
            {
                var row = Placeholders.Child(canvas.ControlsPanel.transform, key);
                Placeholders.Child(row.transform, "Label", typeof(Text)).GetComponent<Text>().text = key;
                var button = Placeholders.Child(row.transform, "Bind" + key, typeof(UIButtonExtended), typeof(KeybindHolder)).GetComponent<UIButtonExtended>();
                button.onClick.AddPersistentListener(canvas, "StartWaitingForKeybindInput", i);
                return button;
            }).ToArray();
            canvas.achievementObjPrefab = Placeholders.Prefab("AchievementObj", typeof(AchievementObj));
            Wire(canvas, canvas.OptionsPanel, "CloseOptions", "ShowControlsPanel", "ShowVolumePanel");
            Wire(canvas, canvas.achievementPanel, "CloseAchievements");
        }

        static void StartScreen(TanxScreenStart screen)
        {
            screen.gameObject.AddComponent<Canvas>();
            Inside(screen.createNewProfileWindow, screen.profileNameInput, screen.difficultyDropdown, screen.hardcoreToggle, screen.createNewCreateBtn,
                screen.createNewCancelBtn, screen.hardcoreWarningWindow.transform);
            Inside(screen.profileSelector, screen.profileHolder, screen.createNewProfileBtn);
            Inside(screen.deleteProfileWindow, screen.deleteProfileObj);
            Inside(screen.ConnectingPanel, screen.ConnectingText);
            Inside(screen.ErrorPopup, screen.ErrorText, screen.ErrorPopupCloseBtn);
            Closed(screen.profileSelector, screen.createNewProfileWindow, screen.hardcoreWarningWindow, screen.deleteProfileWindow, screen.ErrorPopup, screen.ConnectingPanel);
            Placeholders.Fill(screen.currentProfileWindow.AddComponent<ProfileObj>(), screen.currentProfileWindow.GetComponent<ProfileObj>());
            screen.createNewCreateBtn.onClick.AddPersistentListener(screen, "CreateNewProfile");
            screen.createNewCancelBtn.onClick.AddPersistentListener(screen, "CloseNewProfile");
            screen.createNewProfileBtn.onClick.AddPersistentListener(screen, "OpenNewProfile");
            screen.NameField.onEndEdit.AddPersistentListener(screen, "UpdatePlayerName");
            Wire(screen, screen.gameObject, "OpenProfiles", "OpenOptions", "OpenAchievements");
            Wire(screen, screen.profileSelector, "OpenDeleteProfile", "CloseProfiles");
            Wire(screen, screen.deleteProfileWindow, "DeleteProfile", "CloseDeleteProfile");
            Wire(screen, screen.hardcoreWarningWindow, "CreateNewProfile");
            Placeholders.Child(screen.transform, "SteamJoinPanel", typeof(SteamJoinPanel));
        }

        static void Controller(TanxController controller)
        {
            controller.mapBtnHolder.gameObject.AddComponent<ToggleGroup>();
            Placeholders.Children(controller.mapBtnHolder, 8, typeof(Toggle), typeof(Image));
            foreach (Transform map in controller.mapBtnHolder)
                Placeholders.Child(map, "Highlight", typeof(Image));
            var loadoutCamera = Placeholders.Child(controller.LoadoutScene.transform, "Camera", typeof(Camera)).GetComponent<Camera>();
            loadoutCamera.targetTexture = controller.playerOverlayUI.LoadoutRT = new RenderTexture(512, 512, 24);
            controller.selectedCoreButtons = Slots(controller.transform, "selectedCoreButton");
            controller.loadoutSelectedCoreButtons = Slots(controller.transform, "loadoutSelectedCoreButton");
            controller.coreBtnPrefab = Placeholders.Prefab("CoreButton", typeof(CoreButton), typeof(Button));
            controller.avatarBtnPrefab = Placeholders.Prefab("AvatarButton", typeof(AvatarButton), typeof(Button));
            for (int i = 0; i < GlobalSettings.Instance.PlayerLimit; i++)
            {
                var row = Placeholders.Child(controller.squadHolder, "Player" + (i + 1));
                Placeholders.Child(row.transform, "Name", typeof(Text));
                Placeholders.Child(row.transform, "Avatar Name", typeof(Text));
                Placeholders.Child(row.transform, "Icon", typeof(Image));
                Placeholders.Children(Placeholders.Child(row.transform, "Slots").transform, 4, typeof(Image));
            }
            var overlay = controller.playerOverlayUI;
            overlay.gameObject.AddComponent<Canvas>();
            overlay.TutorialScript.transform.SetParent(overlay.TutorialPanel.transform, false);
            Closed(overlay.TutorialPanel, overlay.CoreSelection.gameObject, overlay.AvatarSelection.gameObject, overlay.StorePanel, overlay.sendPanel.gameObject,
                overlay.PausePanel, overlay.DebugPanel, overlay.ConfirmSalePanel, overlay.reduceDifficultyWindow, overlay.hardcoreDeathWindow, overlay.ErrorPopup, overlay.GameCompleteMenu.gameObject);
            Placeholders.Children(overlay.mapTitleHolder, 2, typeof(Text));
            UpgradeRows(overlay.CoreSelection.UpgradeHolder);
            UpgradeRows(overlay.AvatarSelection.UpgradeHolder);
            Placeholders.Child(overlay.BgCanvas.transform, "Background", typeof(Image));
            overlay.MapImages = new[] { "MapImage1", "MapImage2" }.Select(name => Placeholders.Child(overlay.transform, name, typeof(CanvasGroupFader), typeof(Image)).GetComponent<CanvasGroupFader>()).ToArray();
            controller.SimpleTutorial.MovementTooltip.alpha = 0;
            controller.SimpleTutorial.ActionKeysTooltip.alpha = 0;
            foreach (var prefab in new[] { controller.gameObject, controller.coreBtnPrefab, controller.avatarBtnPrefab })
            {
                foreach (var button in prefab.GetComponentsInChildren<CoreButton>(true))
                    Placeholders.Children(button.BtnEnhancementLevels, 3);
                foreach (var button in prefab.GetComponentsInChildren<AvatarButton>(true))
                {
                    Placeholders.Children(button.BtnEnhancementLevels, 3);
                    Placeholders.Children(button.SlotDisplayHolder, 4, typeof(Image));
                }
            }
        }

        /// <summary>The four action slots' core buttons.</summary>
        static Button[] Slots(Transform parent, string name)
        {
            return Enumerable.Range(1, 4).Select(i => Placeholders.Child(parent, name + i, typeof(Button), typeof(CoreButton)).GetComponent<Button>()).ToArray();
        }

        /// <summary>The three enhancement rows of a loadout panel, with the parts the code finds by name.</summary>
        static void UpgradeRows(Transform holder)
        {
            for (int i = 0; i < 3; i++)
            {
                var row = Placeholders.Child(holder, "Enhancement" + (i + 1)).transform;
                foreach (var name in new[] { "Type", "Cost", "Upgrade Info" })
                    Placeholders.Child(row, name, typeof(Text));
                Placeholders.Children(Placeholders.Child(row, "Meter").transform, 10, typeof(Image));
                Placeholders.Children(Placeholders.Child(row, "Meter Glows").transform, 10);
            }
        }

        /// <summary>Controls that the code treats as parts of a window (it opens, closes or checks them together) go inside it.</summary>
        internal static void Inside(GameObject window, params Component[] parts)
        {
            foreach (var part in parts) part.transform.SetParent(window.transform, false);
        }

        /// <summary>Objects of the scene that start closed (the code opens them).</summary>
        static void Closed(params GameObject[] objects)
        {
            foreach (var go in objects) go.SetActive(false);
        }

        /// <summary>Buttons, under parent, that the inspector wires to these methods of target.</summary>
        internal static void Wire(Component target, GameObject parent, params string[] methods)
        {
            foreach (var method in methods)
                Placeholders.Child(parent.transform, method, typeof(Button)).GetComponent<Button>().onClick.AddPersistentListener(target, method);
        }

        internal static void Wire(Component target, GameObject parent, string method, int argument)
        {
            Placeholders.Child(parent.transform, method + argument, typeof(Button)).GetComponent<Button>().onClick.AddPersistentListener(target, method, argument);
        }
    }
}
