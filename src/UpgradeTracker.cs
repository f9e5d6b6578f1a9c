/*
 * Holds pending, unconfirmed upgrades for whichever selection menu is open, core or avatar, and
 * commits them when the player confirms. Each tracked entry pairs an index into the player's core
 * or avatar list with three per-enhancement counts, and TotalSpent sums their costs.
 * AddTrackedEnhancement raises a count and redraws the credits label as credits minus TotalSpent.
 * ConfirmPurchases adds the counts to the real enhancement levels and spends the credits. Opening,
 * closing and confirming all wipe the pending data, so upgrades never carry over from one menu
 * session to the next. Awake reads TanxController, so it must be assigned before Awake runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeTracker : MonoBehaviour
{
    public List<TrackedItem> TrackedItems;
    public TanxController TanxController;
    public float TotalSpent;
    PlayerInfo MyPlayerInfo => TanxController.MyPlayerInfo;
    CoreSelection CoreSelection;
    AvatarSelection AvatarSelection;
    /// <summary>
    /// Picks the credits label of the open menu, checking the core menu first; with neither menu
    /// open it yields null.
    /// </summary>
    public Text CurrentCreditsText
    {
        get {
            if (CoreSelection.gameObject.activeSelf)
                return CoreSelection.CreditsAmt;
            if (AvatarSelection.gameObject.activeSelf)
                return AvatarSelection.CreditsAmt;
            return null;
        }
    }

    void Awake()
    {
        ClearTrackingData();
        CoreSelection = TanxController.playerOverlayUI.CoreSelection;
        AvatarSelection = TanxController.playerOverlayUI.AvatarSelection;
    }

    /// <summary>
    /// Keeps stored indexes aligned after an item leaves the player's list. The sold item's entry
    /// is dropped and later entries shift down by one, so if item 2 is sold, a tracked index 3
    /// becomes 2. The i-- makes the loop revisit the slot that the removal filled.
    /// </summary>
    public void UpdateSoldItem(int itemIndexSold)
    {
        for (int i = 0; i < TrackedItems.Count; i++)
        {
            TrackedItem item = TrackedItems[i];
            if (item.itemIndex == itemIndexSold)
            {
                TrackedItems.Remove(item);
                i--;
            }
            else if (item.itemIndex > itemIndexSold)
            {
                item.itemIndex--;
            }
        }
    }

    /// <summary>
    /// IndexOf gives -1 for an instance not in the list, which matches no entry made from a list
    /// position, so the result is then 0.
    /// </summary>
    public int GetTrackedEnhancementValue(CoreInstance coreInstance, int upgradeIndex)
    {
        int itemIndex = MyPlayerInfo.AvailableCores.IndexOf(coreInstance);
        return GetTrackedEnhancementValue(itemIndex, upgradeIndex);
    }
    public int GetTrackedEnhancementValue(AvatarInstance avatarInstance, int upgradeIndex)
    {
        int itemIndex = MyPlayerInfo.AvailableAvatars.IndexOf(avatarInstance);
        return GetTrackedEnhancementValue(itemIndex, upgradeIndex);
    }
    /// <summary>
    /// Returns the pending count for one enhancement slot, or 0 when the item has no tracked entry;
    /// upgradeIndex must be 0 to 2.
    /// </summary>
    public int GetTrackedEnhancementValue(int itemIndex, int upgradeIndex)
    {
        foreach (TrackedItem item in TrackedItems)
        {
            if (item.itemIndex == itemIndex)
            {
                return item.upgrades[upgradeIndex];
            }
        }
        return 0;
    }


    public void AddTrackedEnhancement(int itemIndex, int upgradeIndex, float cost)
    {
        // The cost is counted only when unlimited credits are off, so in unlimited mode the label
        // keeps showing the full balance.
        if (!GlobalSettings.Instance.UnlimitedCredits)
            TotalSpent += cost;

        // The shown balance truncates TotalSpent. For example, 1000 credits with 250.7 spent
        // displays as 750, and a result of 1250 displays as 1,250. A smaller "C" follows, set at
        // three quarters of the label's font size.
        CurrentCreditsText.text = "<color=#FFFFFF>Credits:</color> " + (MyPlayerInfo.Credits.Value - (int)TotalSpent).ToString("#,##0") + "<size=" + StaticFunctions.GetFontSizeFraction(CurrentCreditsText, .75f) + ">C</size>";

        foreach (TrackedItem item in TrackedItems)
        {
            if (item.itemIndex == itemIndex)
            {
                item.upgrades[upgradeIndex]++;
                return;
            }
        }
        // An item touched for the first time gets a new entry with all three counts at zero before
        // the increment.
        AddToTrackedEnhancementList(itemIndex).upgrades[upgradeIndex]++;

        TanxController.RefreshCreditDisplay();
    }

    TrackedItem AddToTrackedEnhancementList(int itemIndex)
    {
        TrackedItem item = new TrackedItem();
        item.itemIndex = itemIndex;
        item.upgrades = new int[3];
        TrackedItems.Add(item);
        return item;
    }

    /// <summary>
    /// Only the open menu's items are committed. TotalSpent is spent before ClearTrackingData
    /// resets it to zero, so those two calls cannot swap places.
    /// </summary>
    public void ConfirmPurchases()
    {
        if (CoreSelection.gameObject.activeSelf)
        {
            foreach (TrackedItem item in TrackedItems)
            {
                for (int i = 0; i < 3; i++)
                {
                    MyPlayerInfo.AvailableCores[item.itemIndex].Value.EnhancementLevels[i].Value += item.upgrades[i];
                }
            }
            TanxController.SpendCredits((int)TotalSpent);
            ClearTrackingData();
            CloseCoreMenu();

            // After the commit, each of the four equipped slots that holds a core index (-1 marks
            // an empty slot) has its selected and loadout buttons pointed at that core's current
            // instance.
            for (int i = 0; i < 4; i++)
            {
                if (MyPlayerInfo.EquippedCoreIndexes[i].Value != -1)
                {
                    TanxController.selectedCoreButtons[i].GetComponent<CoreButton>().CoreInstance = MyPlayerInfo.AvailableCores[MyPlayerInfo.EquippedCoreIndexes[i].Value].Value;
                    TanxController.loadoutSelectedCoreButtons[i].GetComponent<CoreButton>().CoreInstance = MyPlayerInfo.AvailableCores[MyPlayerInfo.EquippedCoreIndexes[i].Value].Value;
                }
            }
            TanxController.playerOverlayUI.AcceptCoreChanges(true);
        }
        else if (AvatarSelection.gameObject.activeSelf)
        {
            foreach (TrackedItem item in TrackedItems)
            {
                for (int i = 0; i < 3; i++)
                {
                    MyPlayerInfo.AvailableAvatars[item.itemIndex].Value.EnhancementLevels[i].Value += item.upgrades[i];
                }
            }
            TanxController.playerOverlayUI.AcceptAvatarChanges(true);
            TanxController.SpendCredits((int)TotalSpent);
            ClearTrackingData();
            TanxController.playerOverlayUI.RefreshLoadoutModel();
            CloseAvatarMenu();
        }
    }

    public void ClearTrackingData()
    {
        TrackedItems = new List<TrackedItem>();
        TotalSpent = 0;
    }

    public void OpenCoreMenu()
    {
        CoreSelection.gameObject.SetActive(true);
        ClearTrackingData();
    }
    public void OpenAvatarMenu()
    {
        AvatarSelection.gameObject.SetActive(true);
        ClearTrackingData();
    }

    public void CloseCoreMenu()
    {
        CoreSelection.gameObject.SetActive(false);
        ClearTrackingData();
        TanxController.RefreshCreditDisplay();
    }

    public void CloseAvatarMenu()
    {
        AvatarSelection.gameObject.SetActive(false);
        ClearTrackingData();
        TanxController.RefreshCreditDisplay();
    }
}
