/*
 * Runs a store panel where the player either buys cores and avatars from the catalogue or sells
 * ones already owned, and the buying flag decides which of the two the tabs, list and action
 * button follow. A filter index of 0 to 3 picks a core type, and any other index shows avatars.
 * The populate coroutines clear the grid, wait for the end of the frame, then fill it with buttons
 * whose clicks go to ProcessStoreCoreClick or ProcessStoreAvatarClick. Those methods record the
 * selection and update the cost or sale text. ExecuteStoreAction then buys at once or opens a
 * confirmation panel, whose sale path pays the player and removes the item from the inventory at
 * the end of the frame.
 */
using PELDADOR.Networking2;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class StoreScript : MonoBehaviour
{

	/// <summary>
	/// Set in Awake, so the last StoreScript to wake is the one other code reaches through this
	/// field.
	/// </summary>
	public static StoreScript Instance;

	public TanxController TanxController;

	public Button BuyTab;
	public Button SellTab;
	public Button[] FilterButtons;

	public GridLayoutGroup StoreContent;

	public GameObject AvatarInfo;
	public AvatarButton SelectedAvatarButton;
	public CoreButton SelectedCoreButton;

	public CoreInstance SelectedStoreCore;
	public AvatarInstance SelectedStoreAvatar;
	public Text CostText;

	public Button BuySellButton;
	public Text ItemToSell;
	public Text ItemToSellCredits;

	/// <summary>
	/// Last filter index passed to a populate coroutine; BuySellToggle reuses it so switching mode
	/// keeps the same filter.
	/// </summary>
	public int activeIndex;

	PlayerInfo MyPlayerInfo => TanxController.MyPlayerInfo;

	void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// Re-runs the current mode's populate coroutine for the clicked filter, so a tab click never
	/// changes between buying and selling.
	/// </summary>
	public void ExecuteTabClick(int index)
	{
		if (buying)
			PopulateStore(index);
		else
			PopulateInventory(index);
	}

	public void ShowStore()
	{
		ShowStore(0);
	}
	/// <summary>
	/// Always leaves the panel in buying mode with the buy tab marked, whatever mode it was closed
	/// in, then fills the grid for the given filter.
	/// </summary>
	public void ShowStore(int index)
	{
		gameObject.SetActive(true);

		if (!buying)
		{
			buying = !buying;

			BuyTab.transform.GetChild(1).gameObject.SetActive(buying);
			SellTab.transform.GetChild(1).gameObject.SetActive(!buying);
			BuySellButton.transform.GetChild(0).GetComponent<Text>().text = buying ? "Buy" : "Sell";
		}

		BuyTab.transform.GetChild(1).gameObject.SetActive(true);
		SellTab.transform.GetChild(1).gameObject.SetActive(false);
		PopulateStore(index);
	}

	public void ShowStoreFromCoreSelector()
	{
		// The core selector's selectingIndex is passed straight through as the filter index, so a
		// value from 0 to 3 opens the matching core type.
		ShowStore(TanxController.playerOverlayUI.selectingIndex);
	}

	public void ShowStoreFromAvatarSelector()
	{
		// Index 4 matches none of the core types in the populate mapping, so the avatar branch
		// runs.
		ShowStore(4);
	}

	public void CloseStorePanel()
	{
		// Rebuilds whichever selector panels are open so bought or sold items appear there before
		// the store is hidden.
		if(TanxController.playerOverlayUI.CoreSelection.gameObject.activeSelf)
		{
		TanxController.playerOverlayUI.PopulateCoreButtons();
		}

		if(TanxController.playerOverlayUI.AvatarSelection.gameObject.activeSelf)
		{
		TanxController.playerOverlayUI.PopluateAvatarButtons();
		}
		TanxController.playerOverlayUI.DeactivateImmediate(this.gameObject);
	}


	public void ExecuteStoreAction()
	{
		// Buying spends credits at once, while selling only opens ConfirmSalePanel; the actual
		// sale runs later from SellSelectedStoreItem.
		if (buying)
		{
			BuySelectedStoreItem();
		}
		else
		{
			ShowConfirmSale();
		}
	}


	/// <summary>
	/// Flips the mode, swaps the marker child on the two tabs and relabels the action button, then
	/// repopulates the same filter in the new mode.
	/// </summary>
	public void BuySellToggle()
	{
		buying = !buying;

		BuyTab.transform.GetChild(1).gameObject.SetActive(buying);
		SellTab.transform.GetChild(1).gameObject.SetActive(!buying);
		BuySellButton.transform.GetChild(0).GetComponent<Text>().text = buying ? "Buy" : "Sell";

		

		if (buying)
		{
			PopulateStore(activeIndex);
		}
		else
		{
			PopulateInventory(activeIndex);
		}
	}

	public void ToggleToBuying()
	{
		if (!buying)
			BuySellToggle();
	}

	/// <summary>
	/// Enables the action button after the switch, since in selling mode it opens the confirmation
	/// panel rather than spending credits.
	/// </summary>
	public void ToggleToSelling()
	{
		if (buying)
		{
			BuySellToggle();
			BuySellButton.interactable = true;
		}
	}

	public void PopulateInventory(int typeIndex)
	{
		// Runs as a coroutine because clearing the grid must finish at the end of the frame before
		// the new buttons are counted.
		StartCoroutine(ExecutePopulateInventory(typeIndex));
	}

	/// <summary>
	/// Used button filtering to show the appropriate items in the current possession.
	/// </summary>
	public IEnumerator ExecutePopulateInventory(int typeIndex)
	{

		// Mapping: 0 Artillery, 1 Hull, 2 Tech, 3 Ultimate; any other index keeps None and falls
		// to the avatar branch.
		activeIndex = typeIndex;

		CoreType coreType = CoreType.None;
		if (typeIndex == 0)
			coreType = CoreType.Artillery;
		else if (typeIndex == 1)
			coreType = CoreType.Hull;
		else if (typeIndex == 2)
			coreType = CoreType.Tech;
		else if (typeIndex == 3)
			coreType = CoreType.Ultimate;

		for (int i = 0; i < FilterButtons.Length; i++)
		{
			// Marks only the filter button whose position equals typeIndex; with index 4 and fewer
			// buttons, none is marked.
			FilterButtons[i].transform.GetChild(1).gameObject.SetActive(i == typeIndex);
		}


		// GetComponentsInChildren includes StoreContent's own transform, so it is skipped to keep
		// the grid itself.
		foreach (Transform trans in StoreContent.GetComponentsInChildren<Transform>())
		{
			if (trans != StoreContent.transform)
			{
				Destroy(trans.gameObject);
			}
		}

		// Destroy takes effect at the end of the frame; without this wait the later
		// GetComponentsInChildren calls would still find the old buttons and could select one of
		// them.
		yield return new WaitForEndOfFrame();


		// Sorting by descending rarity puts the rarest owned items first, and the first button
		// becomes the default selection below.
		NF<CoreInstance>[] OrderedInventoryCores = MyPlayerInfo.AvailableCores.OrderByDescending(c => c.Value.Rarity).ToArray();
		NF<AvatarInstance>[] OrderedInventoryAvatars = MyPlayerInfo.AvailableAvatars.OrderByDescending(ab => ab.Value.Rarity).ToArray();


		// Clears the selection when no owned core has this type, which also holds whenever
		// coreType is None.
		if (!OrderedInventoryCores.Where(c => c.Value.Core.CoreType == coreType).Any())
		{
			ProcessStoreCoreClick(null);
		}

		if (coreType != CoreType.None)
		{
			AvatarInfo.SetActive(false);
			SelectedCoreButton.CoreIcon.transform.localScale = new Vector3(.85f, .85f, .85f);

			foreach (NF<CoreInstance> coreInstance in OrderedInventoryCores.Where(c => c.Value.Core.CoreType == coreType))
			{
				CoreButton coreBtnClone = Instantiate(TanxController.coreBtnPrefab, StoreContent.transform).GetComponent<CoreButton>();
				coreBtnClone.playerOverlayUI = TanxController.playerOverlayUI;
				coreBtnClone.CoreInstance = coreInstance.Value;
				// Inventory buttons drop the upgrade and equipped markers so only the item itself
				// shows in the grid.
				Destroy(coreBtnClone.UpgradableIcon);
				Destroy(coreBtnClone.Equipped);


				// The listener captures the clone and reads its CoreInstance at click time, so a
				// later reassignment through RefreshStoreItem changes what the click selects.
				coreBtnClone.GetComponent<Button>().onClick.AddListener(() =>
				{
					ProcessStoreCoreClick(coreBtnClone.CoreInstance);
				});

			}
			if (StoreContent.GetComponentsInChildren<CoreButton>().Length == 0)
			{
				ProcessStoreCoreClick(null);
			}
			else
			{
				// Selects the first, rarest, button so the cost and sale text always describe a
				// visible item.
				ProcessStoreCoreClick(StoreContent.GetComponentsInChildren<CoreButton>()[0].CoreInstance);
			}
		}
		else//AVATARS
		{
			AvatarInfo.SetActive(true);
			SelectedAvatarButton.AvatarIcon.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);


			foreach (NF<AvatarInstance> avatarInstance in OrderedInventoryAvatars)
			{
				AvatarButton avatarBtnClone = Instantiate(TanxController.avatarBtnPrefab, StoreContent.transform).GetComponent<AvatarButton>();
				avatarBtnClone.playerOverlayUI = TanxController.playerOverlayUI;
				avatarBtnClone.AvatarInstance = avatarInstance.Value;
				Destroy(avatarBtnClone.UpgradableIcon);

				avatarBtnClone.GetComponent<Button>().onClick.AddListener(() =>
				{
					ProcessStoreAvatarClick(avatarBtnClone.AvatarInstance);
				});
			}

			if (StoreContent.GetComponentsInChildren<AvatarButton>().Length == 0)
			{
				ProcessStoreAvatarClick(null);
			}
			else
			{
				ProcessStoreAvatarClick(StoreContent.GetComponentsInChildren<AvatarButton>()[0].AvatarInstance);
			}
		}
	}

	public void PopulateStore(int typeIndex)
	{
		StartCoroutine(ExecutePopulateStore(typeIndex));
	}

	/// <summary>
	/// Used button filtering to show the appropriate items in the store.
	/// </summary>
	public IEnumerator ExecutePopulateStore(int typeIndex)
	{
		activeIndex = typeIndex;

		CoreType coreType = CoreType.None;
		if (typeIndex == 0)
			coreType = CoreType.Artillery;
		else if (typeIndex == 1)
			coreType = CoreType.Hull;
		else if (typeIndex == 2)
			coreType = CoreType.Tech;
		else if (typeIndex == 3)
			coreType = CoreType.Ultimate;

		for (int i = 0; i < FilterButtons.Length; i++)
		{
			FilterButtons[i].transform.GetChild(1).gameObject.SetActive(i == typeIndex);
		}


		foreach (Transform trans in StoreContent.GetComponentsInChildren<Transform>())
		{
			if (trans != StoreContent.transform)
			{
				Destroy(trans.gameObject);
			}
		}

		yield return new WaitForEndOfFrame();

		// Catalogue items flagged AI-only or removed from the store are left out before any button
		// is built.
		Core[] cores = CoreHolder.instance.cores.Where(c => !c.OnlyUsableByAI && !c.RemoveFromStore).ToArray();
		Avatar[] avatars = AvatarHolder.instance.avatars.Where( a => !a.RemoveFromStore).ToArray();
		int highestRarityIndex = 0;
		// The rarity cap comes from the first entry in PlayerInfos, not from MyPlayerInfo.
		PlayerInfo info = TanxController.tanxContext.PlayerInfos[0].Value;
		// Checks run from the highest cap down and the first that matches wins. For example,
		// LastUnlockedMap[1] at 2 and LastUnlockedMap[2] at 4 fail the first two checks and pass
		// the third, giving a cap of 2. If every check fails the cap stays 0.
		if ((info.LastUnlockedMap[1].Value >= 5 && info.LastUnlockedMap[2].Value > 3) || info.LastUnlockedMap[1].Value >= 6)
		{
			highestRarityIndex = 4;
		}
		else if (info.LastUnlockedMap[1].Value >= 4)
		{
			highestRarityIndex = 3;
		}
		else if ((info.LastUnlockedMap[1].Value >= 2 && info.LastUnlockedMap[2].Value > 3)||info.LastUnlockedMap[1].Value >= 3)
		{
			highestRarityIndex = 2;
		}
		else if(info.LastUnlockedMap[1].Value >= 1)
		{
			highestRarityIndex = 1;
		}
		// UnrestrictedStore overrides the progress checks and opens all five rarity indices.
		if (GlobalSettings.Instance.UnrestrictedStore)
			highestRarityIndex = 4;
		if (coreType != CoreType.None)
		{
			AvatarInfo.SetActive(false);
			SelectedCoreButton.CoreIcon.transform.localScale = new Vector3(.85f, .85f, .85f);

			
			// Walks rarities from the cap down to 0, so higher rarities are listed first and a
			// core offered in several rarities gets one button per rarity.
			for (int rarityIndex = highestRarityIndex; rarityIndex>=0; rarityIndex--)
			{
				foreach (Core core in cores.Where(c => c.CoreType == coreType))
				{
					if (!core.Rarities.Contains((ItemRarity)rarityIndex))
					{
						continue;
					}
						CoreButton coreBtnClone = Instantiate(TanxController.coreBtnPrefab, StoreContent.transform).GetComponent<CoreButton>();
						coreBtnClone.playerOverlayUI = TanxController.playerOverlayUI;
						coreBtnClone.IsStoreItem = true;

						// Each button gets a fresh instance at that rarity, so the buy path copies
						// from it rather than handing this object to the player.
						coreBtnClone.CoreInstance = TanxController.tanxContext.CreateCoreInstance(core.Guid, (ItemRarity)rarityIndex);
						Destroy(coreBtnClone.UpgradableIcon);
						Destroy(coreBtnClone.Equipped);


						coreBtnClone.GetComponent<Button>().onClick.AddListener(() =>
						{
							ProcessStoreCoreClick(coreBtnClone.CoreInstance);
						});
					
				}
			}

			if (StoreContent.GetComponentsInChildren<CoreButton>().Length == 0)
			{
				ProcessStoreCoreClick(null);
			}
			else
			{
				ProcessStoreCoreClick(StoreContent.GetComponentsInChildren<CoreButton>()[0].CoreInstance);
			}
		}
		else//AVATARS
		{
			AvatarInfo.SetActive(true);
			SelectedAvatarButton.AvatarIcon.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);



			// Same descending rarity walk as for cores, with one button per avatar and rarity it
			// offers.
			for (int rarityIndex = highestRarityIndex; rarityIndex >= 0; rarityIndex--)
			{
				foreach (Avatar avatar in avatars)
				{
					if (!avatar.Rarities.Contains((ItemRarity)rarityIndex))
					{
						continue;
					}
						AvatarButton avatarBtnClone = Instantiate(TanxController.avatarBtnPrefab, StoreContent.transform).GetComponent<AvatarButton>();
					avatarBtnClone.playerOverlayUI = TanxController.playerOverlayUI;
					avatarBtnClone.IsStoreItem = true;
					avatarBtnClone.AvatarInstance = TanxController.tanxContext.CreateAvatarInstance(avatar.Guid, (ItemRarity)rarityIndex);
						Destroy(avatarBtnClone.UpgradableIcon);

						avatarBtnClone.GetComponent<Button>().onClick.AddListener(() =>
						{
							ProcessStoreAvatarClick(avatarBtnClone.AvatarInstance);
						});
					
				}
			}

			if (StoreContent.GetComponentsInChildren<AvatarButton>().Length == 0)
			{
				ProcessStoreAvatarClick(null);
			}
			else
			{
				ProcessStoreAvatarClick(StoreContent.GetComponentsInChildren<AvatarButton>()[0].AvatarInstance);
			}
		}
	}

	/// <summary>
	/// The caller must pass an instance held by a button in the grid, since FirstOrDefault returns
	/// null when none matches and the assignment would then throw.
	/// </summary>
	public void RefreshStoreItem(CoreInstance coreInstance)
	{
		StoreContent.transform.GetComponentsInChildren<CoreButton>().Where(cb => cb.CoreInstance == coreInstance).FirstOrDefault().CoreInstance = coreInstance;
	}

	public void RefreshStoreItem(AvatarInstance avatarInstance)
	{
		StoreContent.transform.GetComponentsInChildren<AvatarButton>().Where(ab => ab.AvatarInstance == avatarInstance).FirstOrDefault().AvatarInstance = avatarInstance;
	}

	/// <summary>
	/// Selecting a core clears any selected avatar, so at most one of SelectedStoreCore and
	/// SelectedStoreAvatar is set and the buy and sell paths act on that one.
	/// </summary>
	public void ProcessStoreCoreClick(CoreInstance coreInstance)
	{
		SelectedStoreAvatar = null;
		SelectedStoreCore = coreInstance;
		SelectedCoreButton.CoreInstance = coreInstance;

		foreach (CoreButton item in StoreContent.GetComponentsInChildren<CoreButton>())
		{
			// The first grandchild of each button is its highlight, shown only on the button
			// holding the selected instance; a null selection hides all of them.
			item.transform.GetChild(0).transform.GetChild(0).gameObject.SetActive(item.CoreInstance == coreInstance);
		}

		if (buying)
		{
			// The "#,##0" format adds thousands separators, so a cost of 12500 shows as 12,500,
			// followed by a smaller C suffix.
			CostText.text = coreInstance == null ? "N/A" : "Cost: " + CalculateStoreItemCost(coreInstance).ToString("#,##0") + "<size=" + StaticFunctions.GetFontSizeFraction(CostText, .75f) + ">C</size>";
			// This check compares raw credits with the cost and does not subtract
			// UpgradeTracker.TotalSpent as CheckSufficientFunds does.
			BuySellButton.interactable = coreInstance != null && (MyPlayerInfo.Credits.Value >= CalculateStoreItemCost(coreInstance) || GlobalSettings.Instance.UnlimitedCredits);
		}
		else
		{
			UpdateItemToSell(coreInstance);
		}

	}

	public void ProcessStoreAvatarClick(AvatarInstance avatarInstance)
	{
		SelectedStoreCore = null;
		SelectedStoreAvatar = avatarInstance;
		SelectedAvatarButton.AvatarInstance = avatarInstance;

		foreach (AvatarButton item in StoreContent.GetComponentsInChildren<AvatarButton>())
		{
			item.transform.GetChild(0).transform.GetChild(0).gameObject.SetActive(item.AvatarInstance == avatarInstance);
		}

		if (buying)
		{
			BuySellButton.interactable = avatarInstance != null && (MyPlayerInfo.Credits.Value >= CalculateStoreItemCost(avatarInstance) || GlobalSettings.Instance.UnlimitedCredits);
			CostText.text = avatarInstance == null ? "N/A" : "Cost: " + CalculateStoreItemCost(avatarInstance).ToString("#,##0") + "<size=" + StaticFunctions.GetFontSizeFraction(CostText, .75f) + ">C</size>";
		}
		else
		{
			UpdateItemToSell(avatarInstance);
		}
	}

	/// <summary>
	/// Basic, Rare, Unique and Epic read CorePrices entries 0 to 3, and any other rarity reads
	/// entry 4, so the table needs at least five entries.
	/// </summary>
	public float CalculateStoreItemCost(CoreInstance coreInstance)
	{
		if (coreInstance.Rarity == ItemRarity.Basic)
			return GlobalSettings.Instance.CorePrices[0];
		else if (coreInstance.Rarity == ItemRarity.Rare)
			return GlobalSettings.Instance.CorePrices[1];
		else if (coreInstance.Rarity == ItemRarity.Unique)
			return GlobalSettings.Instance.CorePrices[2];
		else if (coreInstance.Rarity == ItemRarity.Epic)
			return GlobalSettings.Instance.CorePrices[3];
		else
			return GlobalSettings.Instance.CorePrices[4];
	}

	/// <summary>
	/// Same rarity-to-index rule as for cores, read from AvatarPrices instead.
	/// </summary>
	public float CalculateStoreItemCost(AvatarInstance avatarInstance)
	{
		if (avatarInstance.Rarity == ItemRarity.Basic)
			return GlobalSettings.Instance.AvatarPrices[0];
		else if (avatarInstance.Rarity == ItemRarity.Rare)
			return GlobalSettings.Instance.AvatarPrices[1];
		else if (avatarInstance.Rarity == ItemRarity.Unique)
			return GlobalSettings.Instance.AvatarPrices[2];
		else if (avatarInstance.Rarity == ItemRarity.Epic)
			return GlobalSettings.Instance.AvatarPrices[3];
		else
			return GlobalSettings.Instance.AvatarPrices[4];
	}

	/// <summary>
	/// Credits already committed in UpgradeTracker.TotalSpent are subtracted first. For example,
	/// 1000 credits with 300 spent leaves 700, which fails a price of 800. UnlimitedCredits always
	/// passes.
	/// </summary>
	public bool CheckSufficientFunds(float price)
	{
		if (MyPlayerInfo.Credits.Value - TanxController.playerOverlayUI.UpgradeTracker.TotalSpent >= price || GlobalSettings.Instance.UnlimitedCredits)
			return true;
		else
			return false;
	}

	public void BuySelectedStoreItem()
	{



		// The two checks are separate ifs, but the click handlers set only one selection, so at
		// most one branch runs.
		if (SelectedStoreCore != null)
		{
			float price = CalculateStoreItemCost(SelectedStoreCore);

			if (!CheckSufficientFunds(price))
				return;
			// The player receives a new instance built from the selected item's core and rarity,
			// so the catalogue button keeps its own instance for repeat purchases.
			CoreInstance copyCInstance = TanxController.AddCoreInstance(MyPlayerInfo, SelectedStoreCore.Core, SelectedStoreCore.Rarity, true);

			// Auto-equips the bought core into the first empty action slot of the selected avatar
			// whose slot type matches; if none is free the core stays unequipped.
			for (int i = 0; i < TanxController.SelectedAvatar.Avatar.ActionSlots.Length; i++)
			{
				if (TanxController.EquippedCoreInstances[i] == null && TanxController.SelectedAvatar.Avatar.ActionSlots[i] == SelectedStoreCore.Core.CoreType)
				{
					TanxController.EquipCore(copyCInstance, i);
					break;
				}
			}
			RefreshStoreItem(SelectedStoreCore);
			// Credits are taken only after the item is added and equipped, so an early return
			// above leaves the balance untouched.
			TanxController.SpendCredits(price);
			BuySellButton.interactable = MyPlayerInfo.Credits.Value >= CalculateStoreItemCost(copyCInstance) || GlobalSettings.Instance.UnlimitedCredits;
		}
		if (SelectedStoreAvatar != null)
		{
			float price = CalculateStoreItemCost(SelectedStoreAvatar);
			if (!CheckSufficientFunds(price))
				return;
			AvatarInstance copyAInstance = TanxController.AddAvatarInstance(MyPlayerInfo, SelectedStoreAvatar.Avatar, SelectedStoreAvatar.Rarity, true);
			// A bought avatar is selected and accepted at once, so it becomes the player's active
			// avatar.
			TanxController.playerOverlayUI.SelectAvatar(copyAInstance);
			TanxController.playerOverlayUI.AcceptAvatarChanges(false);
			RefreshStoreItem(SelectedStoreAvatar);
			TanxController.SpendCredits(CalculateStoreItemCost(copyAInstance));
			BuySellButton.interactable = MyPlayerInfo.Credits.Value >= CalculateStoreItemCost(copyAInstance) || GlobalSettings.Instance.UnlimitedCredits;

		}
		TanxController.playerOverlayUI.RefreshAll();


	}

	/// <summary>
	/// Walks direct children only and assumes each has a CoreButton; returns null when no button
	/// holds the instance.
	/// </summary>
	public CoreButton FindCoreButton(CoreInstance coreInstance)
	{
		for (int i = 0; i < StoreContent.transform.childCount; i++)
		{
			CoreButton cButton = StoreContent.transform.GetChild(i).GetComponent<CoreButton>();
			if (cButton.CoreInstance == coreInstance)
				return cButton;
		}
		return null;
	}

	public AvatarButton FindAvatarButton(AvatarInstance avatarInstance)
	{
		for (int i = 0; i < StoreContent.transform.childCount; i++)
		{
			AvatarButton aButton = StoreContent.transform.GetChild(i).GetComponent<AvatarButton>();
			if (aButton.AvatarInstance == avatarInstance)
				return aButton;
		}
		return null;
	}


	/// <summary>
	/// Removes the item and pays its sell price with the store-item flag passed as false; unlike
	/// the confirmed sale it does not unequip, save or refresh.
	/// </summary>
	public void QuickSell(AvatarInstance avatarInstance)
	{
		MyPlayerInfo.AvailableAvatars.Remove(avatarInstance);
		TanxController.GiveCreditsToSelf(TanxController.playerOverlayUI.GetSellPrice(CalculateStoreItemCost(avatarInstance), TanxController.playerOverlayUI.GetInvestedCredits(avatarInstance), false, GetModTotal(avatarInstance)));

	}

	public void QuickSell(CoreInstance coreInstance)
	{
		MyPlayerInfo.AvailableCores.Remove(coreInstance);
		TanxController.GiveCreditsToSelf(TanxController.playerOverlayUI.GetSellPrice(CalculateStoreItemCost(coreInstance), TanxController.playerOverlayUI.GetInvestedCredits(coreInstance), false, GetModTotal(coreInstance)));

	}

	public void SellSelectedStoreItem()
	{
		// The confirmation panel is hidden first, so it closes even when the last-avatar check
		// below returns early.
		TanxController.playerOverlayUI.DeactivateImmediate(ConfirmSalePanel);
		if (SelectedStoreAvatar != null)
		{
			// Refuses to sell when only one avatar remains, so the player always keeps an avatar
			// to equip.
			if (MyPlayerInfo.AvailableAvatars.Count.Value == 1)
			{
				TanxController.playerOverlayUI.ShowErrorPopup("Can't sell your last avatar!");
				return;
			}
				
			AvatarInstance soldInstance = SelectedStoreAvatar;
			AvatarButton soldButton = FindAvatarButton(soldInstance);

			// The removal runs in a coroutine at the end of the frame, so soldInstance can still
			// be priced below while it is in the list.
			RemoveItemFromList(soldInstance);
			

			TanxController.GiveCreditsToSelf(TanxController.playerOverlayUI.GetSellPrice(CalculateStoreItemCost(soldInstance), TanxController.playerOverlayUI.GetInvestedCredits(soldInstance), soldInstance.IsStoreItem.Value, GetModTotal(soldInstance)));
			// DestroyImmediate removes the button now, so the following GetComponentsInChildren
			// call cannot pick the sold item as the next selection.
			DestroyImmediate(soldButton.gameObject);
			
			ProcessStoreAvatarClick(StoreContent.GetComponentsInChildren<AvatarButton>()[0].AvatarInstance);
			FindAvatarButton(StoreContent.GetComponentsInChildren<AvatarButton>()[0].AvatarInstance).GetComponent<Button>().Select();

		}
		if (SelectedStoreCore != null)
		{
			

			CoreInstance soldInstance = SelectedStoreCore;
			// The index is read before removal, so UpgradeTracker is told the sold item's position
			// while the list still contains it.
			int index = MyPlayerInfo.AvailableCores.IndexOf(SelectedStoreCore);
			CoreButton soldButton = FindCoreButton(soldInstance);

			TanxController.playerOverlayUI.UpgradeTracker.UpdateSoldItem(index);

			RemoveItemFromList(soldInstance);


				TanxController.GiveCreditsToSelf(TanxController.playerOverlayUI.GetSellPrice(CalculateStoreItemCost(soldInstance), TanxController.playerOverlayUI.GetInvestedCredits(soldInstance), soldInstance.IsStoreItem.Value, GetModTotal(soldInstance)));
			DestroyImmediate(soldButton.gameObject);

	
			// Counts children after the sold button is gone; an empty grid clears the selection
			// instead of indexing into nothing.
			if (StoreContent.transform.childCount == 0)
				{
					ProcessStoreCoreClick(null);
				}
				else
				{
					ProcessStoreCoreClick(StoreContent.GetComponentsInChildren<CoreButton>()[0].CoreInstance);
				FindCoreButton(StoreContent.GetComponentsInChildren<CoreButton>()[0].CoreInstance).GetComponent<Button>().Select();

			}
			
		}
		HideConfirmSale();
	}

	public void RemoveItemFromList(AvatarInstance avatarInstance)
	{
		StartCoroutine(ExecuteWaitThenRemoveFromItemList(avatarInstance));
	}

	public void RemoveItemFromList(CoreInstance coreInstance)
	{
		StartCoroutine(ExecuteWaitThenRemoveFromItemList(coreInstance));
	}

	public IEnumerator ExecuteWaitThenRemoveFromItemList(CoreInstance coreInstance)
	{
		yield return new WaitForEndOfFrame();
		int index = MyPlayerInfo.AvailableCores.IndexOf(coreInstance);
		// First unequips any of the four slots that point at the sold core.
		for (int i = 0; i < 4; i++)
		{
			if (MyPlayerInfo.EquippedCoreIndexes[i].Value == index)
			{
				TanxController.UnequipCore(i);
			}
		}

		// Then shifts the remaining slot indexes down past the removed position; -1 marks an empty
		// slot and is left alone. For example, slots holding 2 and 5 with index 3 sold become 2
		// and 4.
		for (int i = 0; i < 4; i++)
		{
			int coreIndex = MyPlayerInfo.EquippedCoreIndexes[i].Value;
			if (coreIndex != -1 && coreIndex > index)
			{
				MyPlayerInfo.EquippedCoreIndexes[i].Value--;
			}
		}



		MyPlayerInfo.AvailableCores.Remove(coreInstance);
		// Runs after the list shrinks so that slot state matches the shorter inventory before the
		// player is saved.
		StaticFunctions.CheckForNullSlots(MyPlayerInfo);
		TanxController.SavePlayer();
		TanxController.playerOverlayUI.RefreshAll();
	}

	public IEnumerator ExecuteWaitThenRemoveFromItemList(AvatarInstance avatarInstance)
	{
		AvatarInstance equippedAvatarInstance = TanxController.SelectedAvatar;
		bool refresh = false;
		// When the sold avatar is the equipped one, the first other owned avatar is chosen before
		// the frame wait and accepted at the end.
		if (equippedAvatarInstance == avatarInstance)
		{

			NF<AvatarInstance> newEquippedAvatar = MyPlayerInfo.AvailableAvatars.Where(avatar => avatar.Value != avatarInstance).FirstOrDefault();
			equippedAvatarInstance = newEquippedAvatar.Value;
			refresh = true;
		}
		yield return new WaitForEndOfFrame();

		int index = MyPlayerInfo.AvailableAvatars.IndexOf(avatarInstance);

		TanxController.playerOverlayUI.UpgradeTracker.UpdateSoldItem(index);

		// Keeps SelectedAvatarIndex pointing at the same avatar once the list shrinks. For
		// example, with 3 selected and index 1 sold it becomes 2; selling index 0 while 0 is
		// selected gives -1, which is clamped to 0 below.
		if (index <= MyPlayerInfo.SelectedAvatarIndex.Value)
			MyPlayerInfo.SelectedAvatarIndex.Value -= 1;
		if (MyPlayerInfo.SelectedAvatarIndex.Value < 0)
			MyPlayerInfo.SelectedAvatarIndex.Value = 0;
		TanxController.playerOverlayUI.SelectAvatar(equippedAvatarInstance);
		MyPlayerInfo.AvailableAvatars.Remove(avatarInstance);
		TanxController.SavePlayer();
		if (refresh)
			TanxController.playerOverlayUI.AcceptAvatarChanges(false);
		TanxController.playerOverlayUI.RefreshAll();
	}

	#region ConfirmSale
	public GameObject ConfirmSalePanel;
	public void ShowConfirmSale()
	{
		ConfirmSalePanel.SetActive(true);
	}
	public void HideConfirmSale()
	{
		ConfirmSalePanel.SetActive(false);
	}

	/// <summary>
	/// Each mod value is divided by 100 and added to 1, and the result is passed to GetSellPrice as
	/// the sale multiplier.
	/// </summary>
	public static float GetModTotal(AvatarInstance avatarInstance)
	{
		return 1 + avatarInstance.AvatarDamageMod.Value / 100 + avatarInstance.AvatarHealthMod.Value / 100;
	}

	public static float GetModTotal(CoreInstance coreInstance)
	{
		return 1 + coreInstance.CoreDamageMod.Value / 100;
	}


	public void UpdateItemToSell(CoreInstance coreInstance)
	{
		// A null selection shows placeholder text instead of a name and price.
		if (coreInstance == null)
		{
			ItemToSell.text = "None";
			ItemToSellCredits.text = "N/A";
			CostText.text = "N/A";
			return;
		}
		ItemToSell.text = coreInstance.CoreName;
		// The sell price is computed twice with the same arguments, once for the confirmation text
		// and once for the action button label.
		ItemToSellCredits.text = "For <color=#FFEA90FF><size=" + TanxController.playerOverlayUI.GetFontSizeFraction(ItemToSellCredits, 1.25f) + ">"
			+ TanxController.playerOverlayUI.GetSellPrice(CalculateStoreItemCost(coreInstance), TanxController.playerOverlayUI.GetInvestedCredits(coreInstance), coreInstance.IsStoreItem.Value, GetModTotal(coreInstance)).ToString("#,##0")
			+ "</size><size=" + TanxController.playerOverlayUI.GetFontSizeFraction(ItemToSellCredits, 0.5f) + ">C</size>?</color>";
		CostText.text = "Sell (" + TanxController.playerOverlayUI.GetSellPrice(CalculateStoreItemCost(coreInstance), TanxController.playerOverlayUI.GetInvestedCredits(coreInstance), coreInstance.IsStoreItem.Value, GetModTotal(coreInstance)).ToString("#,##0")
			+ "<size=" + TanxController.playerOverlayUI.GetFontSizeFraction(CostText, 0.75f) + ">C</size>)";

	}

	public void UpdateItemToSell(AvatarInstance avatarInstance)
	{
		// There is no null branch here, so callers must pass a selected avatar.
		ItemToSell.text = avatarInstance.AvatarName;
		ItemToSellCredits.text = "For <color=#FFEA90FF><size=" + TanxController.playerOverlayUI.GetFontSizeFraction(ItemToSellCredits, 1.25f) + ">"
			+ TanxController.playerOverlayUI.GetSellPrice(CalculateStoreItemCost(avatarInstance), TanxController.playerOverlayUI.GetInvestedCredits(avatarInstance), avatarInstance.IsStoreItem.Value, GetModTotal(avatarInstance)).ToString("#,##0")
			+ "</size><size=" + TanxController.playerOverlayUI.GetFontSizeFraction(ItemToSellCredits, 0.75f) + ">C</size>?</color>";
		CostText.text = "Sell (" + TanxController.playerOverlayUI.GetSellPrice(CalculateStoreItemCost(avatarInstance), TanxController.playerOverlayUI.GetInvestedCredits(avatarInstance), avatarInstance.IsStoreItem.Value, GetModTotal(avatarInstance)).ToString("#,##0")
			+ "<size=" + TanxController.playerOverlayUI.GetFontSizeFraction(CostText, 0.75f) + ">C</size>)";
	}

	#endregion

	/// <summary>
	/// True while the panel is in buy mode. The field starts false, and ShowStore sets it to true
	/// before the first fill.
	/// </summary>
	public bool buying;
}
