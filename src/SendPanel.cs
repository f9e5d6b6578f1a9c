/*
 * Lets the local player give one core or avatar from their inventory to another connected player,
 * and adds items received from others to whichever inventory views are open. InitializeSendPanel
 * fills the recipient buttons and opens the first category. PopulateInventory rebuilds the item
 * grid for a category, and clicking an item goes through ProcessCoreClick or ProcessAvatarClick,
 * which keep at most one of coreInstanceToSend and avatarInstanceToSend set. ConfirmSend opens a
 * confirmation panel, then SendItem corrects equipped-slot and selected-avatar indexes before
 * moving the item between player lists, telling the server and saving. Category indexes 0 to 3
 * pick core types and 4 picks avatars, a mapping repeated in several methods.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PELDADOR.Networking2;
using UnityEngine;
using UnityEngine.UI;

public class SendPanel : MonoBehaviour
{
    [Header("Controllers")]
    public TanxController tanxController;

    /// <summary>
    /// Child 1 of each category button is its highlight marker, and the array order must match
    /// category indexes 0 to 4 because highlighting compares the array position with the index.
    /// </summary>
    [Header("Buttons")]
    public Button[] categoryButtons;
    /// <summary>
    /// Child 1 of each recipient button is its selection marker; button i sends to the player at
    /// PlayerInfos[playerIndexes[i]].
    /// </summary>
    public Button[] sendToButtons;

    [Header("Containers and Items")]
    public CoreInstance coreInstanceToSend;
    public AvatarInstance avatarInstanceToSend;
    /// <summary>
    /// An index into tanxContext.PlayerInfos, not into sendToButtons; SelectRecipient sets it, and
    /// ConfirmSend and SendItem read it.
    /// </summary>
    public int playerIndexToSend;

    [Header("Menu Components")]
    public GameObject confirmSendPanel;
    public Text confirmSendItem;
    public Text confirmSendPlayer;
    public Transform inventoryContents;
    /// <summary>
    /// Preview slot showing the avatar currently picked; ProcessAvatarClick keeps it in sync.
    /// </summary>
    public AvatarButton selectedAvatarButton;
    /// <summary>
    /// Preview slot showing the core currently picked; ProcessCoreClick keeps it in sync.
    /// </summary>
    public CoreButton selectedCoreButton;
    public GameObject AvatarInfo;

    /// <summary>
    /// Maps a recipient button position to that player's index in PlayerInfos, so buttons can skip
    /// disconnected players and the local player.
    /// </summary>
    [HideInInspector]
    public List<int> playerIndexes;
    /// <summary>
    /// Category index of the grid now shown, read by RefreshSelection and by the received-item
    /// handlers to decide whether a new item belongs in the grid.
    /// </summary>
    [HideInInspector]
    public int activeSendIndex;

    // Start is called before the first frame update
    void Start()
    {
        coreInstanceToSend = null;
        avatarInstanceToSend = null;
        playerIndexes = new List<int>();
    }

    /// <summary>
    /// Rebuilds the recipient list from the current player set, then opens the first core category
    /// and selects the first recipient.
    /// </summary>
    public void InitializeSendPanel()
    {
        coreInstanceToSend = null;
        avatarInstanceToSend = null;

        // Resets every recipient button to a disabled "Empty" state with its marker hidden, so
        // buttons left over from a larger earlier player list do not stay usable.
        foreach (Button btn in sendToButtons)
        {
            btn.interactable = false;
            btn.GetComponentInChildren<Text>().text = "Empty";
            btn.transform.GetChild(1).gameObject.SetActive(false);
        }

        List<PlayerInfo> allPlayerInfo = new List<PlayerInfo>();
        // Only connected players are offered as recipients.
        foreach (var player in tanxController.tanxContext.PlayerInfos)
        {
            if (!player.Value.Disconnected.Value)
            {
                allPlayerInfo.Add(player.Value);
            }
        }

        if (playerIndexes == null)
        {
            playerIndexes = new List<int>();
        }
        // Clearing keeps the list in step with the buttons written below; without it indexes from
        // an earlier opening would shift every mapping.
        playerIndexes.Clear();

        int buttonIndex = 0;
        // Example: PlayerInfos holds me at 0, a disconnected player at 1 and C at 2; only C passes
        // both filters, so playerIndexes becomes [2] and button 0 shows C's name. There must be at
        // least as many buttons as other connected players.
        for (int i = 0; i < allPlayerInfo.Count; i++)
        {
            if (allPlayerInfo[i] != tanxController.MyPlayerInfo)
            {
                playerIndexes.Add(tanxController.tanxContext.PlayerInfos.IndexOf(allPlayerInfo[i]));
                sendToButtons[buttonIndex].interactable = true;
                sendToButtons[buttonIndex].GetComponentInChildren<Text>().text = allPlayerInfo[i].Name.Value;
                buttonIndex++;
            }
        }

        PopulateInventory(0);
        SelectRecipient(0);
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Out-of-range indexes, such as 0 when nobody else is connected, leave the selection and
    /// playerIndexToSend unchanged.
    /// </summary>
    public void SelectRecipient(int index)
    {
        if(playerIndexes.Count > index)
        {
            for (int i = 0; i < sendToButtons.Length; i++)
            {
                sendToButtons[i].transform.GetChild(1).gameObject.SetActive(i == index);
            }
            playerIndexToSend = playerIndexes[index];
        }
    }

    /// <summary>
    /// Records the category first, so code that runs before the coroutine finishes already sees the
    /// new tab.
    /// </summary>
    public void PopulateInventory(int typeIndex)
    {
        activeSendIndex = typeIndex;
        StartCoroutine(ExecutePopulateInventory(typeIndex));
    }


    // Populate the inventory
    public IEnumerator ExecutePopulateInventory(int typeIndex)
    {
        // Indexes 0 to 3 map to core types; any other value leaves None, which takes the avatar
        // branch below.
        CoreType coreType = CoreType.None;
        if (typeIndex == 0)
        {
            coreType = CoreType.Artillery;
        }
        else if (typeIndex == 1)
        {
            coreType = CoreType.Hull;
        }
        else if (typeIndex == 2)
        {
            coreType = CoreType.Tech;
        }
        else if (typeIndex == 3)
        {
            coreType = CoreType.Ultimate;
        }

        for (int i = 0; i < categoryButtons.Length; i++)
        {
            categoryButtons[i].transform.GetChild(1).gameObject.SetActive(i == typeIndex);
        }

        // GetComponentsInChildren also returns the container's own Transform, so it is skipped to
        // keep the container alive.
        foreach (Transform child in inventoryContents.GetComponentsInChildren<Transform>())
        {
            if (child == inventoryContents.transform)
            {
                continue;
            }
            Destroy(child.gameObject);
        }

        // Unity destroys objects only at the end of the frame, so waiting lets the old buttons
        // leave before new ones are added and the first child is read as the default selection.
        yield return new WaitForEndOfFrame();

        // Both lists are sorted by descending rarity, so the first button, and so the default
        // selection, is the rarest item.
        NF<CoreInstance>[] sortedCores = tanxController.MyPlayerInfo.AvailableCores.OrderByDescending(core => core.Value.Rarity).ToArray();
        NF<AvatarInstance>[] sortedAvatars = tanxController.MyPlayerInfo.AvailableAvatars.OrderByDescending(avatar => avatar.Value.Rarity).ToArray();

        // With no cores of this type the selection is cleared at once; this also clears
        // avatarInstanceToSend because ProcessCoreClick resets it.
        if (!sortedCores.Where(c => c.Value.Core.CoreType == coreType).Any())
        {
            ProcessCoreClick(null);
        }

        if (coreType != CoreType.None)
        {
            AvatarInfo.SetActive(false);
            // Icon scale differs between the core and avatar previews, so it is reset on each
            // category switch.
            selectedCoreButton.CoreIcon.transform.localScale = new Vector3(.85f, .85f, .85f);

            bool coreFound = false;
            foreach (var core in sortedCores.Where(c => c.Value.Core.CoreType == coreType))
            {
                //Instantiate a core button in the inventory panel
                CoreButton coreBtnClone = Instantiate(tanxController.coreBtnPrefab, inventoryContents).GetComponent<CoreButton>();
                coreBtnClone.playerOverlayUI = tanxController.playerOverlayUI;
                coreBtnClone.CoreInstance = core.Value;
                // Grid buttons here only pick an item, so the upgradable and equipped markers are
                // removed from each clone.
                Destroy(coreBtnClone.UpgradableIcon);
                Destroy(coreBtnClone.Equipped);
                // The foreach variable is captured fresh each iteration, so each button reports
                // its own core.
                coreBtnClone.GetComponent<Button>().onClick.AddListener(() => ProcessCoreClick(core.Value));
                coreFound = true;
            }
            // After the rebuild the first child is the rarest matching core, which becomes the
            // default choice.
            if (coreFound)
                ProcessCoreClick(inventoryContents.GetComponentsInChildren<CoreButton>()[0].CoreInstance);
            else
                ProcessCoreClick(null);
        }
        else
        {
            AvatarInfo.SetActive(true);
            selectedAvatarButton.AvatarIcon.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

            bool avatarFound = false;
            foreach (var avatar in sortedAvatars)
            {
                //Instantiate an avatar button in the inventory panel
                AvatarButton avatarBtnClone = Instantiate(tanxController.avatarBtnPrefab, inventoryContents).GetComponent<AvatarButton>();
                avatarBtnClone.playerOverlayUI = tanxController.playerOverlayUI;
                avatarBtnClone.AvatarInstance = avatar.Value;
                Destroy(avatarBtnClone.UpgradableIcon);
                // Reads the instance through the button clone rather than the loop variable, so it
                // follows any later change to that button's AvatarInstance.
                avatarBtnClone.GetComponent<Button>().onClick.AddListener(() => ProcessAvatarClick(avatarBtnClone.AvatarInstance));
                avatarFound = true;
            }
            if (avatarFound)
                ProcessAvatarClick(inventoryContents.GetComponentsInChildren<AvatarButton>()[0].AvatarInstance);
            else
                ProcessAvatarClick(null);
        }
    }

    /// <summary>
    /// Picking a core always clears any chosen avatar, so only one item is pending at a time;
    /// passing null clears both.
    /// </summary>
    public void ProcessCoreClick(CoreInstance coreInstance)
    {
        avatarInstanceToSend = null;
        coreInstanceToSend = coreInstance;
        selectedCoreButton.CoreInstance = coreInstance;

        foreach (CoreButton coreBtn in inventoryContents.GetComponentsInChildren<CoreButton>())
        {
            // Child 0 of child 0 is the highlight; only the button holding this exact instance
            // shows it, and null hides them all.
            coreBtn.transform.GetChild(0).transform.GetChild(0).gameObject.SetActive(coreBtn.CoreInstance == coreInstance);
        }
    }

    /// <summary>
    /// Mirror of ProcessCoreClick for avatars: clears any chosen core and highlights only the
    /// matching avatar button.
    /// </summary>
    public void ProcessAvatarClick(AvatarInstance avatarInstance)
    {
        coreInstanceToSend = null;
        avatarInstanceToSend = avatarInstance;
        selectedAvatarButton.AvatarInstance = avatarInstance;

        foreach (AvatarButton avatarBtn in inventoryContents.GetComponentsInChildren<AvatarButton>())
        {
            avatarBtn.transform.GetChild(0).transform.GetChild(0).gameObject.SetActive(avatarBtn.AvatarInstance == avatarInstance);
        }
    }

    public void ConfirmSend()
    {
        if (avatarInstanceToSend != null)
        {
            // Refuses to open confirmation when the avatar is the player's only one, so the player
            // always keeps an avatar and SendItem can always find a replacement.
            if (tanxController.MyPlayerInfo.AvailableAvatars.Count.Value == 1)
            {
                tanxController.playerOverlayUI.ShowErrorPopup("You can't send your last avatar!");
            }
            else
            {
                confirmSendPanel.SetActive(true);
                confirmSendItem.text = avatarInstanceToSend.AvatarName;
            }
        }
        else if (coreInstanceToSend != null)
        {
            confirmSendPanel.SetActive(true);
            confirmSendItem.text = coreInstanceToSend.CoreName;
        }
        else
        {
            // With nothing chosen, no panel opens and only a log line is written.
            Debug.Log("WTF am I trying to send?");
        }
        // Runs in every branch, including the refusal, so the recipient text is always refreshed.
        confirmSendPlayer.text = "To " + tanxController.tanxContext.PlayerInfos[playerIndexToSend].Value.Name.Value + "?";
    }

    /// <summary>
    /// Called after confirmation; it must run while coreInstanceToSend or avatarInstanceToSend is
    /// still set, and it clears both at the end.
    /// </summary>
    public void SendItem()
    {
        confirmSendPanel.SetActive(false);
        // Finds the local player's position in PlayerInfos for the server message; it stays 0 if
        // no match is found.
        int fromIndex = 0;
        for (int i = 0; i < tanxController.tanxContext.PlayerInfos.Count.Value; i++)
        {
            if (tanxController.tanxContext.PlayerInfos[i].Value == tanxController.MyPlayerInfo)
            {
                fromIndex = i;
                break;
            }
        }
        if (coreInstanceToSend != null)
        {
            // Taken before the core is removed, because equipped slots store positions in
            // AvailableCores.
            int indexOfCore = tanxController.MyPlayerInfo.AvailableCores.IndexOf(coreInstanceToSend);
            // There are four equip slots; any slot that points at the outgoing core is handed to
            // UnequipCore first.
            for (int i = 0; i < 4; i++)
            {
                if (tanxController.MyPlayerInfo.EquippedCoreIndexes[i].Value == indexOfCore)
                {
                    tanxController.UnequipCore(i);
                }
            }
            // Removing the core shifts every later entry down by one, so slot indexes above it are
            // lowered to keep pointing at the same cores; -1 marks an empty slot and is left
            // alone. Example: removing index 2 turns a slot value of 5 into 4, while a value of 1
            // stays 1.
            for (int i = 0; i < 4; i++)
            {
                int equippedIndex = tanxController.MyPlayerInfo.EquippedCoreIndexes[i].Value;
                if (equippedIndex != -1 && equippedIndex > indexOfCore)
                {
                    tanxController.MyPlayerInfo.EquippedCoreIndexes[i].Value--;
                }
            }

            SendCoreToTeammate(coreInstanceToSend, fromIndex, playerIndexToSend);
            // The sent core's button is destroyed only at frame end, so this selection uses the
            // children as they are now; RefreshSelection started by SendCoreToTeammate reselects
            // once it is gone.
            if (inventoryContents.transform.childCount == 0)
            {
                ProcessCoreClick(null);
            }
            else
            {
                ProcessCoreClick(inventoryContents.GetComponentsInChildren<CoreButton>()[0].CoreInstance);
                FindCoreButton(inventoryContents.GetComponentsInChildren<CoreButton>()[0].CoreInstance).GetComponent<Button>().Select();
            }
            StaticFunctions.CheckForNullSlots(tanxController.MyPlayerInfo);
            tanxController.SavePlayer();
        }
        else
        {
            AvatarInstance newSelectedAvatar = tanxController.SelectedAvatar;
            AvatarInstance selectedAvatarInstance = avatarInstanceToSend;
            FindAvatarButton(selectedAvatarInstance);

            bool replaceSelectedAvatar = false;
            // When the outgoing avatar is the active one, the first other avatar replaces it;
            // ConfirmSend's last-avatar check means another one exists.
            if (newSelectedAvatar == selectedAvatarInstance)
            {
                newSelectedAvatar = tanxController.MyPlayerInfo.AvailableAvatars.Where(avatar => avatar.Value != selectedAvatarInstance).FirstOrDefault().Value;
                replaceSelectedAvatar = true;
            }

            // Remove Upgrade Icon from send button
            int sendAvatarIndex = tanxController.MyPlayerInfo.AvailableAvatars.IndexOf(selectedAvatarInstance);
            tanxController.playerOverlayUI.UpgradeTracker.UpdateSoldItem(sendAvatarIndex);
            // Removing an entry at or before the selected position shifts the selection down one.
            // Example: avatars [X, Y, Z] with Z selected at 2; sending X at 0 leaves the selection
            // at 1, still Z.
            if (sendAvatarIndex <= tanxController.MyPlayerInfo.SelectedAvatarIndex.Value)
            {
                tanxController.MyPlayerInfo.SelectedAvatarIndex.Value--;
            }

            // The replacement is selected before the avatar leaves the list; AcceptAvatarChanges
            // runs only when the active avatar itself was sent.
            tanxController.playerOverlayUI.SelectAvatar(newSelectedAvatar);
            if (replaceSelectedAvatar)
            {
                tanxController.playerOverlayUI.AcceptAvatarChanges(false);
            }

            SendAvatarToTeammate(avatarInstanceToSend, fromIndex, playerIndexToSend);
            // This expects at least one avatar button left in the grid, which the last-avatar
            // check in ConfirmSend is there to ensure.
            ProcessAvatarClick(inventoryContents.GetComponentsInChildren<AvatarButton>()[0].AvatarInstance);
            FindAvatarButton(inventoryContents.GetComponentsInChildren<AvatarButton>()[0].AvatarInstance).GetComponent<Button>().Select();
            tanxController.SavePlayer();
        }

        // Clearing both fields means a second SendItem call without a new selection takes the
        // avatar branch with a null avatar.
        coreInstanceToSend = null;
        avatarInstanceToSend = null;
    }

    /// <summary>
    /// Moves the instance from the local list to the recipient's list, reports it to the server,
    /// then removes its grid button if the panel is showing.
    /// </summary>
    public void SendCoreToTeammate(CoreInstance coreInstance, int fromIndex, int toIndex)
    {
        tanxController.MyPlayerInfo.AvailableCores.Remove(coreInstance);
        tanxController.tanxContext.PlayerInfos[toIndex].Value.AvailableCores.Add(coreInstance);
        tanxController.tanxContext.SendItemReceivedToServer(fromIndex, toIndex, coreInstance);
        if (gameObject.activeSelf)
        {
            foreach (CoreButton coreBtn in inventoryContents.GetComponentsInChildren<CoreButton>())
            {
                if (coreInstance == coreBtn.CoreInstance)
                {
                    Destroy(coreBtn.gameObject);
                    // Reselection waits one frame in RefreshSelection so the destroyed button is
                    // no longer counted.
                    StartCoroutine(RefreshSelection());
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Same flow as SendCoreToTeammate, for avatars.
    /// </summary>
    public void SendAvatarToTeammate(AvatarInstance avatarInstance, int fromIndex, int toIndex)
    {
        tanxController.MyPlayerInfo.AvailableAvatars.Remove(avatarInstance);
        tanxController.tanxContext.PlayerInfos[toIndex].Value.AvailableAvatars.Add(avatarInstance);
        tanxController.tanxContext.SendItemReceivedToServer(fromIndex, toIndex, avatarInstance);
        if (gameObject.activeSelf)
        {
            foreach (AvatarButton avatarButton in inventoryContents.GetComponentsInChildren<AvatarButton>())
            {
                if (avatarInstance == avatarButton.AvatarInstance)
                {
                    Destroy(avatarButton.gameObject);
                    StartCoroutine(RefreshSelection());
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Runs after frame end so destroyed buttons are gone; tabs below 4 hold cores and index 4
    /// holds avatars, and an empty grid clears the selection.
    /// </summary>
    public IEnumerator RefreshSelection()
    {
        yield return new WaitForEndOfFrame();
        if (activeSendIndex < 4)
        {
            if (inventoryContents.childCount == 0)
            {
                ProcessCoreClick(null);
            }
            else
            {
                ProcessCoreClick(inventoryContents.GetChild(0).GetComponent<CoreButton>().CoreInstance);
            }
        }
        else
        {
            if (inventoryContents.childCount == 0)
            {
                ProcessAvatarClick(null);
            }
            else
            {
                ProcessAvatarClick(inventoryContents.GetChild(0).GetComponent<AvatarButton>().AvatarInstance);
            }
        }
    }

    /// <summary>
    /// Linear search of the direct children only; returns null when no button holds this instance.
    /// Every direct child must have a CoreButton.
    /// </summary>
    public CoreButton FindCoreButton(CoreInstance coreInstance)
    {
        for (int i = 0; i < inventoryContents.transform.childCount; i++)
        {
            var coreButton = inventoryContents.transform.GetChild(i).GetComponent<CoreButton>();
            if (coreButton.CoreInstance == coreInstance)
            {
                return coreButton;
            }
        }
        return null;
    }

    /// <summary>
    /// Same search for avatar buttons; every direct child must have an AvatarButton, and null means
    /// none matched.
    /// </summary>
    public AvatarButton FindAvatarButton(AvatarInstance avatarInstance)
    {
        for (int i = 0; i < inventoryContents.transform.childCount; i++)
        {
            var avatarButton = inventoryContents.transform.GetChild(i).GetComponent<AvatarButton>();
            if (avatarButton.AvatarInstance == avatarInstance)
            {
                return avatarButton;
            }
        }
        return null;
    }

    /// <summary>
    /// Handles a core sent by another player: it queues a notice for itemReceivedPanel, then adds a
    /// button to each open view that is showing this core's type, so the item appears without a
    /// rebuild.
    /// </summary>
    public void DisplayItemReceivedNotification(int senderIndex, CoreInstance coreInstance)
    {
        ItemReceivedInfo itemReceivedInfo = new ItemReceivedInfo();
        itemReceivedInfo.avatarInstance = null;
        itemReceivedInfo.coreInstance = coreInstance;
        itemReceivedInfo.senderName = tanxController.tanxContext.PlayerInfos[senderIndex].Value.Name.Value;
        MasterCanvas.Instance.itemReceivedPanel.itemReceivedInfoQueue.Add(itemReceivedInfo);

        // The store grid gets a button only when it is open, not in the middle of buying, and on
        // the tab matching this core's type, using the same 0 to 3 mapping.
        if (tanxController.playerOverlayUI.StorePanel.activeSelf && !tanxController.StoreScript.buying)
        {
            CoreType coreTypeTest = CoreType.None;
            if (tanxController.StoreScript.activeIndex == 0)
            {
                coreTypeTest = CoreType.Artillery;
            }
            else if (tanxController.StoreScript.activeIndex == 1)
            {
                coreTypeTest = CoreType.Hull;
            }
            else if (tanxController.StoreScript.activeIndex == 2)
            {
                coreTypeTest = CoreType.Tech;
            }
            else if (tanxController.StoreScript.activeIndex == 3)
            {
                coreTypeTest = CoreType.Ultimate;
            }

            if (coreTypeTest == coreInstance.Core.CoreType)
            {
                //Instantiate a core button in the inventory panel
                CoreButton coreBtnClone = Instantiate(tanxController.coreBtnPrefab, tanxController.StoreScript.StoreContent.transform).GetComponent<CoreButton>();
                coreBtnClone.playerOverlayUI = tanxController.playerOverlayUI;
                coreBtnClone.CoreInstance = coreInstance;
                Destroy(coreBtnClone.UpgradableIcon);
                Destroy(coreBtnClone.Equipped);
                coreBtnClone.GetComponent<Button>().onClick.AddListener(() => tanxController.StoreScript.ProcessStoreCoreClick(coreBtnClone.CoreInstance));
                // New buttons start with their highlight hidden so the current selection in that
                // view is not disturbed.
                coreBtnClone.transform.GetChild(0).transform.GetChild(0).gameObject.SetActive(false);
            }
        }

        // Checks the send panel reached through playerOverlayUI and its activeSendIndex, with the
        // same index-to-type mapping.
        if (tanxController.playerOverlayUI.sendPanel.gameObject.activeSelf)
        {
            CoreType coreTypeTest = CoreType.None;
            if (tanxController.playerOverlayUI.sendPanel.activeSendIndex == 0)
            {
                coreTypeTest = CoreType.Artillery;
            }
            else if (tanxController.playerOverlayUI.sendPanel.activeSendIndex == 1)
            {
                coreTypeTest = CoreType.Hull;
            }
            else if (tanxController.playerOverlayUI.sendPanel.activeSendIndex == 2)
            {
                coreTypeTest = CoreType.Tech;
            }
            else if (tanxController.playerOverlayUI.sendPanel.activeSendIndex == 3)
            {
                coreTypeTest = CoreType.Ultimate;
            }

            if (coreTypeTest == coreInstance.Core.CoreType)
            {
                //Instantiate a core button in the inventory panel
                CoreButton coreBtnClone = Instantiate(tanxController.coreBtnPrefab, tanxController.playerOverlayUI.sendPanel.inventoryContents).GetComponent<CoreButton>();
                coreBtnClone.playerOverlayUI = tanxController.playerOverlayUI;
                coreBtnClone.CoreInstance = coreInstance;
                Destroy(coreBtnClone.UpgradableIcon);
                Destroy(coreBtnClone.Equipped);
                coreBtnClone.GetComponent<Button>().onClick.AddListener(() => tanxController.playerOverlayUI.sendPanel.ProcessCoreClick(coreBtnClone.CoreInstance));
                coreBtnClone.transform.GetChild(0).transform.GetChild(0).gameObject.SetActive(false);
            }
        }

        // The core picker gets a button only if this core's type fits the action slot being chosen
        // for the currently selected avatar.
        if (tanxController.playerOverlayUI.CoreSelection.gameObject.activeSelf)
        {
            Avatar CurrentAvatar = AvatarHolder.instance.GetAvatar(tanxController.MyPlayerInfo.AvailableAvatars[tanxController.MyPlayerInfo.SelectedAvatarIndex.Value].Value.Guid);
            if (coreInstance.Core.CoreType == CurrentAvatar.ActionSlots[tanxController.playerOverlayUI.selectingIndex])
            {
                // Created without a parent and then reparented; with Unity's default
                // world-position-stays behaviour the local transform is then reset so the button
                // lies flat at the holder's origin at unit scale.
                GameObject coreClone = Instantiate(tanxController.coreBtnPrefab);
                coreClone.GetComponent<CoreButton>().playerOverlayUI = tanxController.playerOverlayUI;
                coreClone.GetComponent<CoreButton>().CoreInstance = coreInstance;
                coreClone.transform.SetParent(tanxController.playerOverlayUI.CoreSelection.CoreHolder);
                coreClone.transform.localPosition = Vector3.zero;
                coreClone.transform.localRotation = Quaternion.Euler(Vector3.zero);
                coreClone.transform.localScale = Vector3.one;
                Button btnComp = coreClone.GetComponent<Button>();
                // Registered in playerOverlayUI.CoreButtons so that code tracking the picker's
                // buttons includes it.
                tanxController.playerOverlayUI.CoreButtons.Add(coreClone.GetComponent<CoreButton>());

                btnComp.onClick.AddListener(() => tanxController.playerOverlayUI.SelectCore(coreInstance));
                coreClone.transform.GetChild(0).transform.GetChild(0).gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Avatar version of the handler: queues the notice, then adds a button to the store and send
    /// grids only when they are on the avatar tab (index 4), and to the avatar picker whenever it
    /// is open.
    /// </summary>
    public void DisplayItemReceivedNotification(int senderIndex, AvatarInstance avatarInstance)
    {
        ItemReceivedInfo itemReceivedInfo = new ItemReceivedInfo();
        itemReceivedInfo.avatarInstance = avatarInstance;
        itemReceivedInfo.coreInstance = null;
        itemReceivedInfo.senderName = tanxController.tanxContext.PlayerInfos[senderIndex].Value.Name.Value;
        MasterCanvas.Instance.itemReceivedPanel.itemReceivedInfoQueue.Add(itemReceivedInfo);

        if (tanxController.playerOverlayUI.StorePanel.activeSelf && !tanxController.StoreScript.buying && tanxController.StoreScript.activeIndex == 4)
        {
            //Instantiate an avatar button in the inventory panel
            AvatarButton avatarBtnClone = Instantiate(tanxController.avatarBtnPrefab, tanxController.StoreScript.StoreContent.transform).GetComponent<AvatarButton>();
            avatarBtnClone.playerOverlayUI = tanxController.playerOverlayUI;
            avatarBtnClone.AvatarInstance = avatarInstance;
            Destroy(avatarBtnClone.UpgradableIcon);
            Destroy(avatarBtnClone.Equipped);
            avatarBtnClone.GetComponent<Button>().onClick.AddListener(() => tanxController.StoreScript.ProcessStoreAvatarClick(avatarBtnClone.AvatarInstance));
            avatarBtnClone.transform.GetChild(0).transform.GetChild(0).gameObject.SetActive(false);
        }

        if (tanxController.playerOverlayUI.sendPanel.gameObject.activeSelf && tanxController.playerOverlayUI.sendPanel.activeSendIndex == 4)
        {
            //Instantiate an avatar button in the inventory panel
            AvatarButton avatarBtnClone = Instantiate(tanxController.avatarBtnPrefab, tanxController.playerOverlayUI.sendPanel.inventoryContents).GetComponent<AvatarButton>();
            avatarBtnClone.playerOverlayUI = tanxController.playerOverlayUI;
            avatarBtnClone.AvatarInstance = avatarInstance;
            Destroy(avatarBtnClone.UpgradableIcon);
            Destroy(avatarBtnClone.Equipped);
            avatarBtnClone.GetComponent<Button>().onClick.AddListener(() => tanxController.playerOverlayUI.sendPanel.ProcessAvatarClick(avatarBtnClone.AvatarInstance));
            avatarBtnClone.transform.GetChild(0).transform.GetChild(0).gameObject.SetActive(false);
        }

        if (tanxController.playerOverlayUI.AvatarSelection.gameObject.activeSelf)
        {
            GameObject avatarClone = Instantiate(tanxController.avatarBtnPrefab);
            avatarClone.GetComponent<AvatarButton>().playerOverlayUI = tanxController.playerOverlayUI;
            avatarClone.GetComponent<AvatarButton>().AvatarInstance = avatarInstance;
            avatarClone.transform.SetParent(tanxController.playerOverlayUI.AvatarSelection.AvatarHolder);
            avatarClone.transform.localPosition = Vector3.zero;
            avatarClone.transform.localRotation = Quaternion.Euler(Vector3.zero);
            avatarClone.transform.localScale = Vector3.one;
            // The icon child is also reset to unit scale, as well as the root.
            avatarClone.transform.GetChild(0).localScale = Vector3.one;
            Button button = avatarClone.GetComponent<Button>();
            tanxController.playerOverlayUI.AvatarButtons.Add(avatarClone.GetComponent<AvatarButton>());

            // The lambda captures avatarInstance directly, so the picker selects the received
            // avatar.
            button.onClick.AddListener(() => tanxController.playerOverlayUI.SelectAvatar(avatarInstance));
            avatarClone.transform.GetChild(0).transform.GetChild(0).gameObject.SetActive(false);
        }
    }
}
