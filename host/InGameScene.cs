// What the lobby's and the game's jobs (maps, loadout, upgrades, store, send, chat, waves, end of
// map, endless, pause) read of the scene by position or by component, and the buttons that the
// inspector wires for them, as GameScene does for the start screen: blank placeholders only. The
// actor prefabs (one per avatar rarity and enemy, named as the code looks them up) and the pickups
// (named as the code looks them up) carry the components that their code reads of them.
using System.Linq;
using PELDADOR.Networking2;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using static Host.GameScene;

namespace Host
{
    public static class InGameScene
    {
        public static void Load(TanxContext context, CollisionMaterial actors)
        {
            // each player's tank is marked in the player's chat colour in a game of several players
            context.PlayerIndicatorColors = new[] { new Color(0.38f, 0.64f, 1f), new Color(0f, 0.98f, 0.29f), new Color(1f, 0.73f, 0f), new Color(0.8f, 0.25f, 1f) };
            context.PlayerIndicatorPrefab.AddComponent<MeshRenderer>();
            var controller = context.tanxControllerPrefab;
            var overlay = controller.playerOverlayUI;
            Placeholders.Children(overlay.centerBonusDetail, 2, typeof(Text));
            controller.MapStart.gameObject.AddComponent<Animation>();
            var settings = GlobalSettings.Instance;
            var behaviour = settings.DefaultAIBehaviour = ScriptableObject.CreateInstance<AIBehaviour>();
            behaviour.behaviourChains.Add(new AIBehaviourChain { movementChain = new AIMovementChain { movements = { new AIMovement() } } });
            overlay.WorldCanvas.name = "World Canvas";
            overlay.WorldCanvas.transform.SetParent(controller.transform, false);
            settings.DefaultNavMesh = Placeholders.Child(settings.transform, "DefaultNavMesh", typeof(NavMeshSurface)).GetComponent<NavMeshSurface>();
            controller.NextWaveDetail.AddComponent<Animation>();
            Placeholders.Children(Placeholders.Child(controller.NextWaveDetail.transform, "Details").transform, 2, typeof(Text));
            controller.NextWaveDetailItem.AddComponent<Text>();
            controller.NextWaveDetail.SetActive(false);
            overlay.CurDamageBar.gameObject.AddComponent<Image>();
            overlay.waveMeterFill.gameObject.AddComponent<Test_Fill>();
            Placeholders.Child(controller.inGameBGCanvas.transform, "Background", typeof(Image));
            Placeholders.Children(overlay.ActionCooldownPanel.transform, 4, typeof(CooldownDisplay), typeof(CoreButton));
            foreach (var slot in overlay.ActionCooldownPanel.GetComponentsInChildren<CooldownDisplay>(true))
            {
                slot.ultiReady.AddComponent<AlphaPulse>();
                Placeholders.Children(slot.GetComponent<CoreButton>().BtnEnhancementLevels, 3);
            }
            ConsumableItemHolder.Instance.ConsumableItems = new[] { "Credits Buff", "Health Buff", "Ulti Boost Buff" }
                .SelectMany(buff => new[] { 1, 2, 3 }.Select(level => Pickup(buff, level))).ToArray();
            Lobby(controller);
            Loadout(controller);
            Store(controller);
            Send(controller);
            EndOfMap(controller);
            var names = AvatarHolder.instance.avatars.SelectMany(a => a.RarityNames).Concat(AvatarAIHolder.instance.Avatars.SelectMany(a => a.RarityNames));
            AvatarPrefabHolder.instance.AvatarPrefabs = names.Select(name => ActorPrefab(name, actors)).ToArray();
        }

        /// <summary>The buttons that the inspector wires: planet arrows, lowering the difficulty, the debug
        /// panel, leaving the lobby, the pause window and the hardcore death window.</summary>
        static void Lobby(TanxController controller)
        {
            var overlay = controller.playerOverlayUI;
            // the lobby sets its map toggles from the chosen map every frame, also when the code picks the map
            controller.mapBtnHolder.GetComponent<ToggleGroup>().allowSwitchOff = true;
            controller.planetForward.onClick.AddPersistentListener(controller, "SwitchPlanet", 1);
            controller.planetBackward.onClick.AddPersistentListener(controller, "SwitchPlanet", -1);
            overlay.reduceDifficultyBtn.onClick.AddPersistentListener(overlay, "ShowReduceDifficultyWindow");
            Wire(overlay, overlay.reduceDifficultyWindow, "ReduceDifficulty");
            Wire(controller, overlay.DebugPanel, "KillAllEnemies");
            Wire(overlay, overlay.MainMenuPanel, "ExitGame");
            Wire(overlay, overlay.PausePanel, "ExitInGameMenu", "OpenOptions");
            overlay.PauseMainMenuBtn.onClick.AddPersistentListener(controller, "ExitToMainMenu");
            Wire(overlay, overlay.hardcoreDeathWindow, "ExitGameHardcore");
        }

        /// <summary>The loadout: the avatar and core selection windows with their enhancement rows.</summary>
        static void Loadout(TanxController controller)
        {
            var overlay = controller.playerOverlayUI;
            Wire(overlay, overlay.MainMenuPanel, "ShowLoadoutMenu");
            Wire(overlay, overlay.LoadoutPanel, "AcceptLoadout");
            controller.ChangeAvatarButton.onClick.AddPersistentListener(overlay, "ShowAvatarSelectPanel");
            for (int i = 0; i < 4; i++)
            {
                controller.selectedCoreButtons[i].onClick.AddPersistentListener(overlay, "ShowCoreSelectPanel", i);
                controller.loadoutSelectedCoreButtons[i].onClick.AddPersistentListener(overlay, "ShowCoreSelectPanel", i);
            }
            // each window shows its own chosen item
            overlay.LoadoutAvatarButton = Own<AvatarButton>(overlay.LoadoutPanel, "LoadoutAvatarButton");
            overlay.AvatarSelection.SelectedAvatarButton = Own<AvatarButton>(overlay.AvatarSelection, "SelectedAvatarButton");
            overlay.CoreSelection.SelectedCoreButton = Own<CoreButton>(overlay.CoreSelection, "SelectedCoreButton");
            controller.StoreScript.SelectedAvatarButton = Own<AvatarButton>(controller.StoreScript, "SelectedAvatarButton");
            controller.StoreScript.SelectedCoreButton = Own<CoreButton>(controller.StoreScript, "SelectedCoreButton");
            overlay.sendPanel.selectedAvatarButton = Own<AvatarButton>(overlay.sendPanel, "SelectedAvatarButton");
            overlay.sendPanel.selectedCoreButton = Own<CoreButton>(overlay.sendPanel, "SelectedCoreButton");
            var tracker = overlay.UpgradeTracker;
            Wire(tracker, overlay.CoreSelection.gameObject, "ConfirmPurchases", "CloseCoreMenu");
            Wire(tracker, overlay.AvatarSelection.gameObject, "ConfirmPurchases", "CloseAvatarMenu");
            for (int i = 0; i < 3; i++)
            {
                Wire(overlay, overlay.CoreSelection.UpgradeHolder.GetChild(i).gameObject, "UpgradeCoreEnhancement", i);
                Wire(overlay, overlay.AvatarSelection.UpgradeHolder.GetChild(i).gameObject, "UpgradeAvatarEnhancement", i);
            }
            // the item buttons' first child holds the mark of the chosen one; the code gives them the overlay
            foreach (var button in new[] { controller.coreBtnPrefab, controller.avatarBtnPrefab })
            {
                Placeholders.Child(Placeholders.Child(button.transform, "Frame").transform, "Chosen").transform.parent.SetAsFirstSibling();
                Object.DestroyImmediate(button.GetComponentInChildren<PlayerOverlayUI>(true).gameObject);
            }
        }

        static T Own<T>(Component window, string name) where T : Component { return Own<T>(window.gameObject, name); }
        static T Own<T>(GameObject window, string name) where T : Component
        {
            var item = Placeholders.Child(window.transform, name, typeof(T));
            foreach (var holder in new[] { "BtnEnhancementLevels", "SlotDisplayHolder" })
            {
                var field = typeof(T).GetField(holder);
                if (field != null) Placeholders.Children((Transform)field.GetValue(item.GetComponent<T>()), holder == "SlotDisplayHolder" ? 4 : 3, typeof(Image));
            }
            return item.GetComponent<T>();
        }

        /// <summary>The store: its panel is the store's own object, with tabs, filters and the sale confirmation.</summary>
        static void Store(TanxController controller)
        {
            var overlay = controller.playerOverlayUI;
            var store = controller.StoreScript;
            overlay.StorePanel = store.gameObject;
            overlay.StoreButton.onClick.AddPersistentListener(store, "ShowStore");
            store.BuyTab.onClick.AddPersistentListener(store, "ToggleToBuying");
            store.SellTab.onClick.AddPersistentListener(store, "ToggleToSelling");
            store.BuySellButton.onClick.AddPersistentListener(store, "ExecuteStoreAction");
            store.FilterButtons = Tabs(store, "ExecuteTabClick", "Artillery", "Hull", "Tech", "Ultimate", "Avatars");
            Marks(store.BuyTab, store.SellTab);
            Wire(store, store.gameObject, "CloseStorePanel");
            Wire(store, store.ConfirmSalePanel, "SellSelectedStoreItem", "HideConfirmSale");
            store.ConfirmSalePanel.SetActive(false);
            store.gameObject.SetActive(false);
        }

        /// <summary>The send panel: item filters, the teammates to send to and the confirmation.</summary>
        static void Send(TanxController controller)
        {
            var overlay = controller.playerOverlayUI;
            var send = overlay.sendPanel;
            overlay.sendBtn.onClick.AddPersistentListener(overlay, "OpenSendPanel");
            send.categoryButtons = Tabs(send, "PopulateInventory", "Artillery", "Hull", "Tech", "Ultimate", "Avatars");
            send.sendToButtons = Tabs(send, "SelectRecipient", "Teammate1", "Teammate2", "Teammate3");
            Wire(send, send.gameObject, "ConfirmSend");
            Wire(send, send.confirmSendPanel, "SendItem");
            send.confirmSendPanel.SetActive(false);
            overlay.MenusChatPanel.AddComponent<AudioSource>();
            overlay.MenusChatTextHolder.transform.SetParent(overlay.MenusChatPanel.transform, false);
            overlay.MenusChatInputField.transform.SetParent(overlay.MenusChatPanel.transform, false);
            overlay.InGameChatInputField.transform.SetParent(overlay.InGameChatPanel.transform, false);
            overlay.ChatItemPrefab.AddComponent<Text>();
            overlay.QuickChatTitle.transform.SetParent(overlay.QuickChatPanel.transform, false);
            overlay.QuickChatOptions = Enumerable.Range(1, 4).Select(i => Placeholders.Child(overlay.QuickChatPanel.transform, "Option" + i, typeof(Text)).GetComponent<Text>()).ToArray();
            Object.FindObjectOfType<MasterCanvas>().itemReceivedPanel.gameObject.AddComponent<AudioSource>();
            Object.FindObjectOfType<AchievementPanel>().gameObject.AddComponent<AudioSource>();
        }

        /// <summary>Buttons under the target that call method with their index; the second child marks the chosen one.</summary>
        static Button[] Tabs(Component target, string method, params string[] names)
        {
            var buttons = names.Select((name, i) =>
            {
                var button = Placeholders.Child(target.transform, name, typeof(Button)).GetComponent<Button>();
                button.onClick.AddPersistentListener(target, method, i);
                return button;
            }).ToArray();
            Marks(buttons);
            return buttons;
        }

        static void Marks(params Button[] buttons)
        {
            foreach (var button in buttons) Placeholders.Child(button.transform, "Chosen");
        }

        /// <summary>The stats window, the loot chest and its window with the item cards it deals.</summary>
        static void EndOfMap(TanxController controller)
        {
            var overlay = controller.playerOverlayUI;
            Placeholders.Child(Placeholders.Child(overlay.statPanel.transform, "Stats").transform, "EXP Recieved Amount", typeof(Text));
            Inside(overlay.statPanel.gameObject, overlay.statHolder, overlay.StatsCloseBtn);
            controller.upperNotification.AddComponent<Text>();
            controller.lowerNotification.AddComponent<Text>();
            overlay.statItem = Placeholders.Prefab("StatItem", typeof(StatItem));
            Placeholders.Children(overlay.statItem.GetComponent<StatItem>().SlotHolder, 4, typeof(Image));
            controller.LootChest.gameObject.AddComponent<Animation>();
            overlay.CreditDetailItem = Placeholders.Prefab("CreditDetailItem", typeof(CreditDetailItem));
            Inside(overlay.LootPanel.gameObject, overlay.LootItemPanel, overlay.OpenChestBtn.transform, overlay.AcceptLootBtn.transform);
            overlay.OpenChestBtn.AddComponent<Button>().onClick.AddPersistentListener(controller.LootChest, "OpenChest");
            overlay.AcceptLootBtn.AddComponent<Button>().onClick.AddPersistentListener(overlay, "DeactivateLootMenu");
            var card = overlay.ItemVisualPrefab;
            card.gameObject.AddComponent<Animation>();
            card.gameObject.AddComponent<Button>().onClick.AddPersistentListener(card, "RevealItem");
            card.QuickSellBtn.onClick.AddPersistentListener(card, "ToggleQuickSell");
            card.SendBtn.onClick.AddPersistentListener(card, "ToggleSend");
            card.SendToBtnHolder.AddComponent<Animation>();
            Placeholders.Children(card.SendToBtnHolder.transform, 3, typeof(Button));
            card.QuickSell.SetActive(false);
            card.SendBG.SetActive(false);
            foreach (var window in new[] { overlay.statPanel.gameObject, overlay.LootPanel.gameObject, overlay.LootItemPanel.gameObject, controller.LootChest.gameObject })
                window.SetActive(false);
        }

        /// <summary>A pickup: credits for every player, or health or ultimate charge for the one who takes it.</summary>
        static ConsumableItem Pickup(string buff, int level)
        {
            var item = Placeholders.Prefab(buff + " " + level, typeof(ConsumableItem), typeof(SphereCollider)).GetComponent<ConsumableItem>();
            item.Rarity = (ItemRarity)(level - 1);
            item.GetComponent<SphereCollider>().isTrigger = true;
            if (buff == "Credits Buff")
                item.Credits = 25 * level;
            else
                item.Effects.consumableEffects = new[] { new ConsumableEffect
                {
                    consumableAttribute = buff == "Health Buff" ? CharacterAttribute.Health : CharacterAttribute.UltimateValue, amount = 25 * level,
                } };
            return item;
        }

        static GameObject ActorPrefab(string name, CollisionMaterial material)
        {
            var prefab = Placeholders.Prefab(name, typeof(Actor), typeof(Attributes), typeof(CharacterMovement), typeof(HealthbarGenerator),
                typeof(PositionSync), typeof(RotationSync), typeof(ColliderController), typeof(CollisionMaterials), typeof(BoxCollider), typeof(Rigidbody));
            prefab.GetComponent<CollisionMaterials>().StartingMaterials = new[] { material };
            var movement = prefab.GetComponent<CharacterMovement>();
            movement.turret.gameObject.AddComponent<RotationSync>();
            var actor = prefab.GetComponent<Actor>();
            Placeholders.Child(prefab.transform, "Body", typeof(MeshFilter), typeof(MeshRenderer));
            actor.centerFiringPosition.SetParent(movement.turret, false);
            actor.firingPositions = new[] { actor.centerFiringPosition };
            actor.PlayerIndicator = null;
            var bar = prefab.GetComponent<HealthbarGenerator>().HealthbarPrefab = Placeholders.Prefab("Healthbar", typeof(Healthbar));
            foreach (var part in new[] { "Fill", "Timer Background", "Timer Fill" })
                Placeholders.Child(bar.transform, part, typeof(Image));
            return prefab;
        }
    }
}
