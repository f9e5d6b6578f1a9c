using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELDADOR.Networking2;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The lobby's menus: loadout, upgrades and store, and with a teammate, sending items and chat.</summary>
    public class InGameMenuTests : InGameTest
    {
        static Button Button(Component under, string name) { return under.GetComponentsInChildren<Button>(true).First(b => b.name == name); }

        [Fact]
        public void TheLoadoutTakesAnAvatarAndACoreOfTheSlotsTypeAndShowsTheirStats()
        {
            var context = Progressed(save =>
            {
                save.Avatars.Add(new AvatarSet { Guid = "avatar-tank", RarityIndex = 3, AvatarEnhancementLevels = new List<int> { 0, 0, 0 } });
                save.Cores.Add(new CoreSet { Guid = "core-cannon", RarityIndex = 1, CoreEnhancementLevels = new List<int> { 0, 0, 0 } });
            });
            Do("click PlaySingle", "wait 2", "click ShowLoadoutMenu", "click ChangeAvatarButton", "wait 1");
            var overlay = context.tanxController.playerOverlayUI;
            var avatars = overlay.AvatarSelection.AvatarHolder.GetComponentsInChildren<AvatarButton>();
            Assert.Equal(new[] { "Epic Tank", "Basic Tank" }, avatars.Select(a => a.AvatarName.text));
            Press(avatars[0]);
            Assert.StartsWith("Rarity: Epic\nHealth: 140", overlay.AvatarSelection.SelectedAvatarButton.Detail.text);
            Do("click ConfirmPurchases", "wait 1");
            Assert.Equal("Epic Tank", context.tanxController.AvatarButton.AvatarName.text);

            var emptySlot = context.tanxController.selectedCoreButtons[1].GetComponent<CoreButton>();
            emptySlot.OnPointerEnter(null);
            Assert.False(emptySlot.ModHolder.activeSelf);
            Do("click selectedCoreButton2", "wait 1");
            Assert.Equal("Hull Cores", overlay.CoreSelection.CoreTypeTitle.text);
            Assert.Empty(overlay.CoreSelection.CoreHolder.GetComponentsInChildren<CoreButton>());
            Do("click CloseCoreMenu", "click selectedCoreButton1", "wait 1");
            var cores = overlay.CoreSelection.CoreHolder.GetComponentsInChildren<CoreButton>();
            Assert.Equal(new[] { "Rare Cannon", "Basic Cannon" }, cores.Select(c => c.CoreName.text));
            Press(cores[0]);
            Do("click ConfirmPurchases", "wait 1");
            Assert.Equal("Rare Cannon", context.tanxController.selectedCoreButtons[0].GetComponent<CoreButton>().CoreName.text);
            var save = Saved();
            Assert.Equal((3, 1), (save.SelectedAvatar.RarityIndex, save.Cores[save.EquippedCoreIndexes[0]].RarityIndex));
        }

        [Fact]
        public void UpgradesArePendingUntilAcceptedAndLeavingTheMenuDropsThem()
        {
            var context = Progressed(save => save.Credits = 1000);
            Do("click PlaySingle", "wait 2", "click ChangeAvatarButton", "click UpgradeAvatarEnhancement0", "click UpgradeAvatarEnhancement0");
            var overlay = context.tanxController.playerOverlayUI;
            var info = context.tanxController.MyPlayerInfo;
            Assert.Equal("<color=#FFFFFF>Credits:</color> 700<size=10>C</size>", overlay.AvatarSelection.CreditsAmt.text);
            Assert.Equal("120 > 130", overlay.AvatarSelection.UpgradeHolder.GetChild(0).Find("Upgrade Info").GetComponent<Text>().text);
            Do("click CloseAvatarMenu", "click ChangeAvatarButton");
            Assert.Equal((0, 1000), (info.AvatarInstance.EnhancementLevels[0].Value, info.Credits.Value));
            Assert.Equal("<color=#FFFFFF>Credits:</color> 1,000<size=10>C</size>", overlay.AvatarSelection.CreditsAmt.text);

            Do("click UpgradeAvatarEnhancement0", "click ConfirmPurchases");
            Assert.Equal((1, 900), (info.AvatarInstance.EnhancementLevels[0].Value, info.Credits.Value));
            var save = Saved();
            Assert.Equal((1, 900), (save.Avatars[0].AvatarEnhancementLevels[0], save.Credits));
        }

        [Fact]
        public void TheStoreSellsForThePriceOnlyWithEnoughCreditsAndBuysBackButNotTheLastAvatar()
        {
            var context = Progressed(save => save.Credits = 600);
            Do("click PlaySingle", "wait 2", "click StoreButton", "wait 1");
            var store = context.tanxController.StoreScript;
            var info = context.tanxController.MyPlayerInfo;
            Assert.Equal(new[] { "Basic Cannon" }, store.StoreContent.GetComponentsInChildren<CoreButton>().Select(c => c.CoreName.text));
            Assert.Equal("Cost: 250<size=10>C</size>", store.CostText.text);
            Do("click BuySellButton", "click BuySellButton", "click BuySellButton");
            Assert.Equal((3, 100), (info.AvailableCores.Count.Value, info.Credits.Value));
            Assert.False(store.BuySellButton.interactable);
            store.BuySelectedStoreItem();
            Assert.Equal((3, 100, 3), (info.AvailableCores.Count.Value, info.Credits.Value, Saved().Cores.Count));

            Do("click SellTab", "wait 1", "click BuySellButton", "click SellSelectedStoreItem", "wait 1");
            Assert.Equal((2, 150), (info.AvailableCores.Count.Value, info.Credits.Value));
            Do("click Avatars", "wait 1", "click BuySellButton", "click SellSelectedStoreItem", "wait 1");
            Assert.Equal("Can't sell your last avatar!", context.tanxController.playerOverlayUI.ErrorText.text);
            Assert.Equal(1, info.AvailableAvatars.Count.Value);
            Do("click BuyTab", "wait 1");
            store.BuySelectedStoreItem();
            Assert.Equal((1, 150), (info.AvailableAvatars.Count.Value, info.Credits.Value));
        }

        [Fact]
        public void TheStoreOffersRarerItemsAsTheCampaignGoesOn()
        {
            var context = Progressed(save => save.LastUnlockedMap = new[] { -1, 1, 4 });
            Do("click PlaySingle", "wait 2", "click StoreButton", "wait 1");
            var store = context.tanxController.StoreScript;
            var offered = store.StoreContent.GetComponentsInChildren<CoreButton>();
            Assert.Equal(new[] { "Rare Cannon", "Basic Cannon" }, offered.Select(c => c.CoreName.text));
            Press(offered[0]);
            Assert.Equal("Cost: 500<size=10>C</size>", store.CostText.text);
        }

        [Fact]
        public void AnItemSentToATeammateLeavesTheSenderAndIsAnnouncedToTheTeammateButNotTheLastAvatar()
        {
            Start();
            foreach (var profile in new[] { "Host", "Guest1", "Guest2" }) CreateProfile(profile);
            var screens = HostAndJoin("", 1, 2);
            var overlay = screens[0].tanxController.playerOverlayUI;
            var send = overlay.sendPanel;
            Press(Button(screens[1].tanxController, "ExitGame"));
            Assert.True(Run(() => screens[0].PlayerInfos[1].Value.Disconnected.Value));
            Press(overlay.sendBtn);
            EngineLoop.Frame();
            Assert.Equal(new[] { "Guest2", "Empty" }, send.sendToButtons.Take(2).Select(b => b.GetComponentInChildren<Text>().text));
            var core = send.coreInstanceToSend;
            Press(Button(send, "ConfirmSend"));
            Assert.Equal("To Guest2?", send.confirmSendPlayer.text);
            Press(Button(send, "SendItem"));
            Assert.Empty(screens[0].tanxController.MyPlayerInfo.AvailableCores);
            var guest = screens[2].tanxController.MyPlayerInfo;
            Assert.True(Run(() => guest.AvailableCores.Count.Value == 2 && MasterCanvas.Instance.itemReceivedPanel.SenderInfo.text != ""));
            Assert.Equal(core.Id, guest.AvailableCores[1].Value.Id);
            Assert.Equal(2, JsonUtility.FromJson<PlayerSave>(File.ReadAllText(Path.Combine(Data, "playerData-3.json"))).Cores.Count);
            Assert.Equal(("Basic Cannon", "Sent by: \nHost"), (MasterCanvas.Instance.itemReceivedPanel.ItemName.text, MasterCanvas.Instance.itemReceivedPanel.SenderInfo.text));

            Press(send.categoryButtons[4]);
            EngineLoop.Frame();
            Press(Button(send, "ConfirmSend"));
            Assert.Equal("You can't send your last avatar!", overlay.ErrorText.text);
            Assert.Single(screens[0].tanxController.MyPlayerInfo.AvailableAvatars);
        }

        [Fact]
        public void ChatFromTheLobbyAndInGameAndQuickChatReachEveryPlayer()
        {
            Start();
            CreateProfile("Host");
            CreateProfile("Guest1");
            var screens = HostAndJoin("", 1);
            var guest = screens[1].tanxController.playerOverlayUI;
            screens[0].tanxController.playerOverlayUI.MenusChatInputField.text = "Ready?";
            Do("press Return");
            Run(() => guest.MenusChatTextHolder.text != "");
            Assert.Equal("<color=#61A3FFFF><b>Host</b>: Ready?</color>", guest.MenusChatTextHolder.text);

            Press(guest.GameController.startGameButton);
            Assert.True(Run(() => screens[0].tanxController.startGameButton.interactable));
            Press(screens[0].tanxController.startGameButton);
            Assert.True(Run(() => screens[1].GameState.Value == 1));
            Do("press Y", "wait 1");
            Assert.True(guest.InGameChatPanel.activeSelf);
            guest.InGameChatInputField.text = "Go!";
            Do("press Return", "press Alpha1", "wait 1", "press Alpha2");
            var host = screens[0].tanxController.playerOverlayUI;
            Assert.True(Run(() => host.InGameChatTextHolder.transform.childCount == 3));
            var lines = host.InGameChatTextHolder.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
            Assert.Contains("<color=#00F949FF><b>Guest1</b>: Go!</color>", lines);
            Assert.Contains("<color=#00F949FF><b>Guest1</b>: On my way.</color>", lines);
        }
    }
}
