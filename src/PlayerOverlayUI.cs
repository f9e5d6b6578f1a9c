/*
 * Drives the player-facing UI of a Unity scene: lobby chat and squad lists, the loadout screens
 * where cores and avatars are chosen and enhanced, the pause menu, the in-game cooldown and wave
 * displays, and the post-mission loot screen. Most state lives on GameController, its networked
 * TanxContext and the local PlayerInfo. This component reads them each frame in Update and writes
 * back selections, ready flags, team changes and saves. Enhancement purchases are priced by the
 * static GetEnhancementCost and recorded as pending entries in UpgradeTracker, whose tracked
 * counts the enhancement meters add to the stored level. RefreshAll is the common tail of most
 * actions, and DeactivateLootMenu settles a finished mission: Steam progress, map advance, loot
 * sales and sends, then a save.
 */
using PELDADOR.Networking2;
using Steamworks;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sits on a Canvas object (Start sets its plane distance). Start and Update read GameController
/// and its tanxContext at once, so those references must be set before the first frame.
/// </summary>
public class PlayerOverlayUI : MonoBehaviour
{
    /// <summary>
    /// Both shortcuts read through GameController on every access, so they follow whatever context
    /// and local player the controller holds at that moment instead of caching them.
    /// </summary>
    public TanxContext TanxContext { get { return GameController.tanxContext; } }
    public PlayerInfo MyPlayerInfo { get { return GameController.MyPlayerInfo; } }

    /// <summary>
    /// Page counters are one-based; of the four, only CurrentAvatarPage and TotalAvatarPages are
    /// written in this class, by ShowAvatarSelectPanel.
    /// </summary>
    public int CurrentCorePage = 1;
    public int CurrentAvatarPage = 1;
    public int TotalCorePages = 1;
    public int TotalAvatarPages = 1;
    /// <summary>
    /// The avatar highlighted on the selection screen, which can differ from the equipped avatar
    /// until AcceptAvatarChanges copies it into SelectedAvatarIndex.
    /// </summary>
    public AvatarInstance ViewingAvatar { get { return AvatarSelection.SelectedAvatarInstance; } }
    /// <summary>
    /// Reflects only whether the pause panel is shown; the time scale is handled separately by
    /// EnterInGameMenu and ExitInGameMenu.
    /// </summary>
    public bool Paused { get { return PausePanel.activeSelf; } }

    public Text MenuTitle;
    public TanxController GameController;
    public GameObject BGCover;
    public CanvasGroup ActionCooldownPanel;
    public GameObject ActionCooldownBG;
    public CanvasRenderer MenuPanels;
    public CanvasRenderer InGamePanels;
    public Canvas BgCanvas;
    public TooltipWindow tooltipWindow;
    public CanvasGroup WaveMeterPanel;
    public Text waveMeterText;
    public Image waveMeterFill;
    public TypeTextComponent titleText;
    public CanvasGroup startingPanel;
    public CanvasGroup statPanel;
    public Transform statHolder;
    public GameObject statItem;
    public GameObject mapLocked;
    public GameObject statCoreItem;
    public Text WaveText;
    public GameObject DebugPanel;
    public CanvasGroup MovementTip;
    public bool checkMovementTip = false;

    public Text CreditAmt;
    public Text LoadoutCredits;
    public AvatarButton LoadoutAvatarButton;
    public Transform DifficultyHolder;

    /// <summary>
    /// Start seeds both lists with every loaded button; the populate methods remove the buttons
    /// they destroy and add the ones they create, and UpdateCoreButtons and UpdateAvatarButtons
    /// walk them.
    /// </summary>
    public List<CoreButton> CoreButtons;
    public List<AvatarButton> AvatarButtons;

    public GameObject TutorialPanel;
    public TutorialScript TutorialScript;

    public CanvasGroup LootPanel;
    public CanvasGroup LootItemPanel;
    public ItemVisual ItemVisualPrefab;

    public GameObject OpenChestBtn;
    public GameObject AcceptLootBtn;
    public CanvasGroupFader LootMenuFader;
    public CanvasGroupFader LootMenuNote;

    public CanvasGroupFader[] MapImages;

    public Transform CreditDetailHolder;
    public GameObject CreditDetailItem;

    public Canvas WorldCanvas;
    public InputField Name;
    public Text Message;

    public CanvasGroup TransitionFader;

    public GameObject ConfirmSalePanel;

    public GameObject BtnEnhancementPrefab;

    [Header("Main Menu UI")]
    public Text progressText;
    public Button reduceDifficultyBtn;
    public Text reduceDifficultyText;
    public Text reduceDifficultyWarning;
    public GameObject TeamViewer;
    public GameObject SquadViewer;
    public GameObject ProgressViewer;

    [Header("Loadout UI")]
    public CoreSelection CoreSelection;
    public AvatarSelection AvatarSelection;
    /// <summary>
    /// Index of the action slot (0 to 3) whose core is being chosen; set by ShowCoreSelectPanel and
    /// read by PopulateCoreButtons, SelectCore's caller and AcceptCoreChanges.
    /// </summary>
    public int selectingIndex = 0;

    [Header("Store UI")]
    public Button[] StoreButtons;
    public UIButtonExtended StoreButton;
    public GridLayoutGroup StoreContent;
    public ToggleGroup TabToggleGroup;
    public CoreButton SelectedCoreButton;
    public AvatarButton SelectedAvatarButton;
    public Toggle ArtilleryToggle;
    public Toggle HullToggle;
    public Toggle TechToggle;
    public Toggle UltimateToggle;
    public Toggle AvatarsToggle;
    public GameObject CoreSeperators;
    public GameObject AvatarSeperators;
    public Text CostText;
    public UIButtonExtended BuyButton;
    public GameObject AvatarInfo;
    public CoreInstance SelectedStoreCore;
    public AvatarInstance SelectedStoreAvatar;
    public Text StoreCredits;
    public GameObject StorePanel;

    [Header("In Game UI")]
    public Text InGameMapTitle;
    public Image MainHealthBar;
    public Text MainHealthBarText;
    public Test_Fill CurDamageBar;
    public Image MainUltiBar;
    public Text MainUltiBarText;
    public AlphaPulse UltiGlow;
    public Text CreditAmtInGame;
    public GameObject PausePanel;
    public UIButtonExtended PauseMainMenuBtn;
    public GameObject NearDeathVisuals;

    [Header("Send UI")]
    public SendPanel sendPanel;
    public Button sendBtn;

    [Header("Misc UI")]
    public GameObject reduceDifficultyWindow;
    public GameObject hardcoreDeathWindow;
    public UIButtonExtended StatsCloseBtn;
    public UIButtonExtended AcceptCoreBtn;
    public CanvasGroup GameCompleteMenu;

    public Sprite SlotEmptyBG;

    public UpgradeTracker UpgradeTracker;

    public GameObject[] GUIObjects;
    public GameObject endlessMapBlocker;
    public Text difficultyText;
    public GameObject hardcoreText;

    public Color basicColor;
    public Color rareColor;
    public Color uniqueColor;
    public Color epicColor;
    public Color legendaryColor;
    public Color creditsColor;

    public Transform mapTitleHolder;
    public GameObject SellAllBtn;
    public GameObject CoreTypeTooltip;
    public RenderTexture LoadoutRT;
    public RawImage LoadoutImage;

    public GameObject ErrorPopup;
    public Text ErrorText;

    public Transform centerBonusDetail;
    public Color creditDisplayColor;
    public Color bonusDisplayColor;

    public GameObject CampaignMapSelect;
    public GameObject BrawlMapSelect;

    public Text[] KeyTexts;

    public GameObject CoreEnhLocked;
    public GameObject AvatarEnhLocked;

    public Transform LoadoutModelHolder;
    public Transform MMLoadoutModelHolder;

    public GameObject MainMenuPanel;
    public GameObject LoadoutPanel;
    public GameObject InventoryPanel;

    public GameObject SelectedSlotFrame;
    public GameObject SelectedAvatarFrame;

    public GameObject MenusChatPanel;
    public GameObject InGameChatPanel;
    public List<string> MenusChatMessages;
    public Text MenusChatTextHolder;
    public InputField MenusChatInputField;
    public GameObject InGameChatTextHolder;
    public InputField InGameChatInputField;
    public GameObject ChatItemPrefab;
    public AudioClip ChatSound;
    public CanvasGroup ChatTipPanel;
    public Canvas InGameCanvas;
    public CanvasGroup InGameCanvasGroup;
    /// <summary>
    /// When set, Update lowers the in-game canvas alpha by five per second until it reaches zero
    /// and then clears this flag, so a full fade from 1 takes about 0.2 seconds.
    /// </summary>
    public bool FadeOutInGameGUI;

    public PlayerOverlayUI()
    {
    }

    /// <summary>
    /// Sends whichever chat box matches the game state: state 0 uses the menu field and state 1 the
    /// in-game field, and any other state sends nothing. Empty text returns early, and a field is
    /// cleared only after its text was sent.
    /// </summary>
    public void SendChatText()
    {
        if (TanxContext.GameState.Value == 0)
        {
            if (string.IsNullOrEmpty(MenusChatInputField.text))
                return;
            TanxContext.SendChatMessageToServer(MyPlayerInfo, MenusChatInputField.text);
            MenusChatInputField.text = "";
        }
        if (TanxContext.GameState.Value == 1)
        {
            if (string.IsNullOrEmpty(InGameChatInputField.text))
                return;
            TanxContext.SendChatMessageToServer(MyPlayerInfo, InGameChatInputField.text);
            InGameChatInputField.text = "";
        }
    }

    /// <summary>
    /// Builds the profile summary text and sets the reduce-difficulty button. LastUnlockedMap holds
    /// difficulty, planet and map at indices 0, 1 and 2.
    /// </summary>
    public void UpdateProgressViewer()
    {
        // Each planet counts as eight maps.
        float totalMaps = MapHolder.instance.planets.Length * 8;
        // Example with seven planets: planet 2, map 3 gives (16 + 3) / 56 * 100, printed with "F1"
        // as 33.9.
        float progressPercent = (MyPlayerInfo.LastUnlockedMap[1].Value * 8 + MyPlayerInfo.LastUnlockedMap[2].Value) / totalMaps * 100f;
        string hardcoreString = "";
        // A completed game always reports 100 percent, whatever map is stored.
        if (MyPlayerInfo.GameCompleted.Value)
        {
            progressPercent = 100f;
        }
        // Finds the save whose SaveIndex equals the selected index; the same lookup is repeated
        // below for the profile name.
        if (TanxContext.playerSaves.Where((PlayerSave ps) => { return ps.SaveIndex == TanxContext.selectedSaveIndex; }).FirstOrDefault().IsHardcore)
        {
            hardcoreString = "<color=#FF0000>" + " (Hardcore)" + "</color>";
        }
        string bestRunText;

        // The singular label is used only for exactly one wave; zero and larger counts read
        // "Waves".
        if(MyPlayerInfo.EndlessLevel.Value == 1)
        {
            bestRunText = (MyPlayerInfo.EndlessLevel.Value + " Wave");

        }
        else
        {
            bestRunText = (MyPlayerInfo.EndlessLevel.Value + " Waves");
        }

        // Endless profiles show their best run and no campaign percentage.
        if (TanxContext.endlessMode.Value)
        {
            this.progressText.text = "Profile: " + TanxContext.playerSaves.Where((PlayerSave ps) => { return ps.SaveIndex == TanxContext.selectedSaveIndex; }).FirstOrDefault().PlayerName + "\n" + "Best Endless Run: " + bestRunText + "\n" + "Difficulty: Endless";
        }
        else
        {
            // Map labels are one-based, so planet 0 map 0 reads W1-1. The difficulty name comes
            // from the entry one past LastUnlockedMap[0], so a stored -1 selects the first
            // difficulty set.
            this.progressText.text = string.Concat(new object[]
            {
                "Profile: ",
                TanxContext.playerSaves.Where((PlayerSave ps) => { return ps.SaveIndex == TanxContext.selectedSaveIndex; }).FirstOrDefault().PlayerName,
                "\n",
                "Progress: ",
                progressPercent.ToString("F1"),
                "%\n",
                "Last Map Unlocked: W",
                MyPlayerInfo.LastUnlockedMap[1].Value + 1,
                "-",
                MyPlayerInfo.LastUnlockedMap[2].Value + 1,
                "\n",
                "Difficulty: ",
                GlobalSettings.Instance.difficultySets[MyPlayerInfo.LastUnlockedMap[0].Value + 1].difficultyName,
                hardcoreString
            });
        }
        // The button works only while the stored difficulty is above -1, so ReduceDifficulty
        // cannot take it below -1; in endless mode the button is hidden.
        this.reduceDifficultyBtn.interactable = (MyPlayerInfo.LastUnlockedMap[0].Value > -1);
        this.reduceDifficultyBtn.gameObject.SetActive(!TanxContext.endlessMode.Value);
    }

    /// <summary>
    /// Sends a fixed message without touching either input field; the quick chat phrases go through
    /// here.
    /// </summary>
    public void SendChatText(string message)
    {
        TanxContext.SendChatMessageToServer(MyPlayerInfo, message);
    }

    /// <summary>
    /// Blocks game input while typing, then selects the in-game field and sends it a pointer click
    /// so it takes keyboard focus straight away.
    /// </summary>
    public void ShowInGameChat()
    {
        GameController.GameInputManager.DisableInput = true;
        InGameChatPanel.SetActive(true);
        GameController.EventSys.SetSelectedGameObject(InGameChatInputField.gameObject);
        InGameChatInputField.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so child indices stay valid while this loop
    /// walks them.
    /// </summary>
    public void ClearInGameChat()
    {
        int childCount = InGameChatTextHolder.transform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            Destroy(InGameChatTextHolder.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Quick chat is two-step: the first ShowQuickChatPanel call picks a category, the second picks
    /// a phrase from it. QuickChatActiveCat holds the open category, with -1 meaning none.
    /// </summary>
    public CanvasGroup QuickChatPanel;
    public Text QuickChatTitle;
    public Text[] QuickChatOptions;
    public int QuickChatActiveCat;
    /// <summary>
    /// Handle of the pending auto-close, kept so HideQuickChatPanel can cancel it before it fires.
    /// </summary>
    public Coroutine QuickChatCloseCoroutine;

    /// <summary>
    /// Closes the quick chat panel two seconds after a category opens if no phrase has been picked.
    /// </summary>
    private IEnumerator WaitThenCloseQuickChat()
    {
        yield return new WaitForSeconds(2.0f);
        HideQuickChatPanel();
    }

    /// <summary>
    /// With a category open, index picks a phrase from that category's GlobalSettings list (0
    /// Informational, 1 Compliments, 2 Reactions, 3 Apologies), sends it and closes the panel. With
    /// none open, index opens that category instead.
    /// </summary>
    public void ShowQuickChatPanel(int index)
    {
        // Only categories 0 to 3 send anything; the panel still closes for any other stored value.
        if (QuickChatActiveCat > -1)
        {
            if (QuickChatActiveCat == 0)
            {
                SendChatText(GlobalSettings.Instance.Informational[index]);
            }
            if (QuickChatActiveCat == 1)
            {
                SendChatText(GlobalSettings.Instance.Compliments[index]);
            }
            if (QuickChatActiveCat == 2)
            {
                SendChatText(GlobalSettings.Instance.Reactions[index]);
            }
            if (QuickChatActiveCat == 3)
            {
                SendChatText(GlobalSettings.Instance.Apologies[index]);
            }
            HideQuickChatPanel();
        }
        else
        {
            // Storing the category first means the next call with any index takes the send branch
            // above.
            QuickChatActiveCat = index;
            if (index == 0)
            {
                QuickChatTitle.text = "Informational";
                // Exactly four phrases are listed as "1: phrase" to "4: phrase", so each list and
                // QuickChatOptions must hold at least four entries.
                for (int i = 0; i < 4; i++)
                {
                    QuickChatOptions[i].text = (i + 1) + ": " + GlobalSettings.Instance.Informational[i];
                }
            }
            if (index == 1)
            {
                QuickChatTitle.text = "Compliments";
                for (int i = 0; i < 4; i++)
                {
                    QuickChatOptions[i].text = (i + 1) + ": " + GlobalSettings.Instance.Compliments[i];
                }
            }
            if (index == 2)
            {
                QuickChatTitle.text = "Reactions";
                for (int i = 0; i < 4; i++)
                {
                    QuickChatOptions[i].text = (i + 1) + ": " + GlobalSettings.Instance.Reactions[i];
                }
            }
            if (index == 3)
            {
                QuickChatTitle.text = "Apologies";
                for (int i = 0; i < 4; i++)
                {
                    QuickChatOptions[i].text = (i + 1) + ": " + GlobalSettings.Instance.Apologies[i];
                }
            }
            ActivatePanel(QuickChatPanel, 1f);
            // Stored so a phrase choice or a manual hide can stop this timer.
            QuickChatCloseCoroutine = StartCoroutine(WaitThenCloseQuickChat());
        }
    }

    /// <summary>
    /// Fades the panel out, cancels any pending auto-close and resets the category to -1 so the
    /// next call opens a category again.
    /// </summary>
    public void HideQuickChatPanel()
    {
        DeactivatePanel(QuickChatPanel, 0f);
        if (QuickChatCloseCoroutine != null)
        {
            StopCoroutine(QuickChatCloseCoroutine);
            QuickChatCloseCoroutine = null;
        }
        QuickChatActiveCat = -1;
    }

    // Use this for initialization
    void Start()
    {
        // Collects every CoreButton and AvatarButton Unity has loaded, inactive ones included, as
        // the starting contents of the two lists.
        CoreButtons = new List<CoreButton>();
        AvatarButtons = new List<AvatarButton>();
        CoreButtons.AddRange(Resources.FindObjectsOfTypeAll(typeof(CoreButton)) as CoreButton[]);
        AvatarButtons.AddRange(Resources.FindObjectsOfTypeAll(typeof(AvatarButton)) as AvatarButton[]);
        // Brawl mode locks core and avatar enhancements and the store, and shows N/A in place of
        // every credit readout below.
        CoreSelection.EnhancementsLocked.SetActive(GameController.BrawlMode);
        AvatarEnhLocked.SetActive(GameController.BrawlMode);
        StoreButton.interactable = !GameController.BrawlMode;
        // Both the in-game and world canvases render through the context's GUI camera.
        InGameCanvas.worldCamera = TanxContext.GUICamera;
        WorldCanvas.worldCamera = TanxContext.GUICamera;
        endlessMapBlocker.SetActive(TanxContext.endlessMode.Value);

        foreach (Button sb in StoreButtons)
        {
            sb.interactable = !GameController.BrawlMode;
        }

        // Each listed GUI object is put through TanxContext.SetLayerRecursively onto the layer
        // named "UI" followed by the game id.
        foreach (GameObject GUIObject in GUIObjects)
        {
            TanxContext.SetLayerRecursively(GUIObject, LayerMask.NameToLayer("UI" + TanxContext.GameId));
        }

        if (GameController.BrawlMode)
        {
            CreditAmt.text = "N/A";
            CoreSelection.CreditsAmt.text = "N/A";
            AvatarSelection.CreditsAmt.text = "N/A";
            CreditAmtInGame.text = "N/A";
            StoreCredits.text = "N/A";
        }

        // The host's button starts the game and the host counts as ready from the start; on
        // clients the same button toggles their ready flag.
        if (GameController.tanxContext.IsServer)
        {
            GameController.startGameButton.onClick.AddListener(GameController.StartGame);
            GameController.MyPlayerInfo.Ready.Value = true;
        }
        else
        {
            GameController.startGameButton.onClick.AddListener(SetReady);
        }

        // Shows the starting panel, brings the canvas plane to distance 1 and does a first full
        // refresh.
        ActivatePanel(startingPanel, 1f);
        GetComponent<Canvas>().planeDistance = 1;
        RefreshAll();
    }

    /// <summary>
    /// Flips the local ready flag and relabels the start button's first child: "Unready" while
    /// ready, "Ready" otherwise.
    /// </summary>
    public void SetReady()
    {
        GameController.MyPlayerInfo.Ready.Value = !GameController.MyPlayerInfo.Ready.Value;
        if (GameController.MyPlayerInfo.Ready.Value)
        {
            GameController.startGameButton.transform.GetChild(0).GetComponent<Text>().text = "Unready";
        }
        else
        {
            GameController.startGameButton.transform.GetChild(0).GetComponent<Text>().text = "Ready";
        }
    }

    /// <summary>
    /// Shows the error popup with the given message; nothing here hides it again.
    /// </summary>
    public void ShowErrorPopup(string errorMessage)
    {
        ErrorText.text = errorMessage;
        ErrorPopup.SetActive(true);
    }

    // Update is called once per frame
    void Update()
    {
        // Does nothing until the context, its controller and that controller's Loaded flag are all
        // present.
        if (!GameController.tanxContext || !GameController.tanxContext.tanxController || !GameController.tanxContext.tanxController.Loaded)
            return;

        // State 0 is the lobby, where the squad or team list is redrawn every frame; any other
        // state updates the wave meter instead.
        if (GameController.tanxContext.GameState.Value == 0)
        {
            RefreshSquadDisplay();

            if (GameController.tanxContext.IsServer)
            {
                // The host opens the debug panel by holding Left Ctrl, Left Shift and D together;
                // this code never closes it.
                if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.D))
                {
                    if (!DebugPanel.activeSelf)
                    {
                        DebugPanel.SetActive(true);
                    }
                }
            }
        }
        else
        {
            RefreshWaveMeterDisplay(false);
        }

        if (FadeOutInGameGUI)
        {
            if (InGameCanvasGroup.alpha > 0f)
            {
                InGameCanvasGroup.alpha -= Time.deltaTime * 5f;
            }
            else
            {
                FadeOutInGameGUI = false;
            }
        }
        // One queued centre message is shown and removed per frame, so a backlog plays out over
        // successive frames, each restarting the text effect.
        if (GameController.tanxContext.CenterTextMessageQueue.Count.Value > 0)
        {
            WaveText.GetComponent<FontScaleEffect>().TextEffect(GameController.tanxContext.CenterTextMessageQueue[0].Value);
            GameController.tanxContext.CenterTextMessageQueue.RemoveAt(0);
        }
    }

    /// <summary>
    /// Joins team 0 only while fewer than two players are on it; a full team only logs.
    /// </summary>
    private void ChangeToTeam1()
    {
        if (GameController.tanxContext.PlayerInfos.Where(pi => pi.Value.Team.Value == 0).ToArray().Length < 2)
        {
            ChangeTeam(0);
        }
        else
        {
            Debug.Log("Team 1 Full");
        }
    }

    /// <summary>
    /// Same two-player cap for team 1.
    /// </summary>
    private void ChangeToTeam2()
    {
        if (GameController.tanxContext.PlayerInfos.Where(pi => pi.Value.Team.Value == 1).ToArray().Length < 2)
        {
            ChangeTeam(1);
        }
        else
        {
            Debug.Log("Team 2 Full");
        }
    }

    /// <summary>
    /// Writes the networked team only when it actually changes.
    /// </summary>
    private void ChangeTeam(int team)
    {
        if (GameController.MyPlayerInfo.Team.Value == team)
        {
            return;
        }
        else
        {
            GameController.MyPlayerInfo.Team.Value = team;
        }
    }

    /// <summary>
    /// Sets both the networked name and the name field; does nothing while the controller or its
    /// player info is missing.
    /// </summary>
    private void ChangeName(string name)
    {
        if (GameController != null && GameController.MyPlayerInfo != null)
        {
            GameController.MyPlayerInfo.Name.Value = name;
            Name.text = name;
        }
    }

    /// <summary>
    /// Shows the group and fades it up to max through a CanvasGroupFader, adding one first if
    /// missing. This overload also turns raycast blocking back on, which DeactivatePanel turns off.
    /// </summary>
    public void ActivatePanel(CanvasGroup cg, bool changeTitle, float max = 1f)
    {
        cg.blocksRaycasts = true;
        if (!cg.gameObject.activeSelf)
        {
            cg.gameObject.SetActive(true);
        }

        if (!cg.GetComponent<CanvasGroupFader>())
        {
            cg.gameObject.AddComponent<CanvasGroupFader>();
        }
        cg.GetComponent<CanvasGroupFader>().ActivateCG(max);
    }

    /// <summary>
    /// Same as above but leaves blocksRaycasts unchanged, so a group hidden by DeactivatePanel
    /// stays click-through when reopened through this overload.
    /// </summary>
    public void ActivatePanel(CanvasGroup cg, float max = 1f)
    {
        if (!cg.gameObject.activeSelf)
        {
            cg.gameObject.SetActive(true);
        }

        if (!cg.GetComponent<CanvasGroupFader>())
        {
            cg.gameObject.AddComponent<CanvasGroupFader>();
        }
        cg.GetComponent<CanvasGroupFader>().ActivateCG(max);
    }

    /// <summary>
    /// Raycasts stop at once while the fader fades the group to min; this method does not
    /// deactivate the GameObject.
    /// </summary>
    public void DeactivatePanel(CanvasGroup cg, float min = 0f)
    {
        if (!cg.GetComponent<CanvasGroupFader>())
        {
            cg.gameObject.AddComponent<CanvasGroupFader>();
        }
        cg.blocksRaycasts = false;
        cg.GetComponent<CanvasGroupFader>().DeactivateCG(min);
    }

    /// <summary>
    /// Forces full opacity before enabling, so a panel left faded out does not come back invisible.
    /// </summary>
    public void ActivateImmediate(GameObject panel)
    {
        if (panel.GetComponent<CanvasGroup>())
        {
            if (panel.GetComponent<CanvasGroup>().alpha < 1f)
            {
                panel.GetComponent<CanvasGroup>().alpha = 1f;
            }
        }
        panel.SetActive(true);
    }

    public void DeactivateImmediate(GameObject panel)
    {
        panel.SetActive(false);
    }

    /// <summary>
    /// Moves the camera rig's parent to (0, 10, 0) and resets the context.
    /// </summary>
    public void ExitGame()
    {
        TanxContext.ContextCamera.transform.parent.position = new Vector3(0f, 10f, 0f);
        GameController.tanxContext.Reset();
    }

    /// <summary>
    /// Same exit as ExitGame, preceded by unlocking the HARDCORE_DEATH Steam achievement.
    /// </summary>
    public void ExitGameHardcore()
    {
        SteamStatsAndAchievements.Instance.UnlockAchievement(SteamStatsAndAchievements.Instance.GetAchievement_T("HARDCORE_DEATH"));

        TanxContext.ContextCamera.transform.parent.position = new Vector3(0f, 10f, 0f);
        GameController.tanxContext.Reset();
    }

    public void ToggleInGameMenu()
    {
        if (!PausePanel.gameObject.activeSelf)
        {
            EnterInGameMenu();
        }
        else
        {
            ExitInGameMenu();
        }
    }

    /// <summary>
    /// Time stops only when there are no connections, so a networked session keeps running under
    /// the pause panel. Hardcore saves get a disabled main-menu button here.
    /// </summary>
    public void EnterInGameMenu()
    {
        PausePanel.gameObject.SetActive(true);
        PauseMainMenuBtn.interactable = !TanxContext.CurrentSave.IsHardcore;
        if (GameController.tanxContext.Connections.Count == 0)
            Time.timeScale = 0f;
    }

    /// <summary>
    /// Always restores a time scale of 1, which also covers sessions where it was never stopped.
    /// </summary>
    public void ExitInGameMenu()
    {
        PausePanel.gameObject.SetActive(false);
        Time.timeScale = 1f;
    }

    /// <summary>
    /// Opens the core picker for slot selectedIndex: tells UpgradeTracker a core menu is open,
    /// records the slot, refreshes credits and rebuilds the list, which also selects the core
    /// equipped in that slot.
    /// </summary>
    public void ShowCoreSelectPanel(int selectedIndex)
    {
        var hasCoreForSlot = GameController.MyPlayerInfo.AvailableCores.Where(ac => ac.Value.Core.CoreType == GameController.SelectedAvatar.Avatar.ActionSlots[selectedIndex]).Any();
        
        UpgradeTracker.OpenCoreMenu();

        selectingIndex = selectedIndex;
        PlayerInfo mpi = GameController.MyPlayerInfo;
        Avatar avatar = AvatarHolder.instance.GetAvatar(mpi.AvailableAvatars[mpi.SelectedAvatarIndex.Value].Value.Guid);
        var filtered = mpi.AvailableCores.Where(ac => ac.Value.Core.CoreType == avatar.ActionSlots[selectingIndex]).ToArray();
        GameController.RefreshCreditDisplay();
        PopulateCoreButtons();
        RefreshAll();
    }

    /// <summary>
    /// Opens the avatar picker. Pages hold eight avatars, so the count is divided by eight and
    /// rounded up: 17 avatars give 2, and since 16 &lt; 17 the result becomes 3. The view returns
    /// to page one.
    /// </summary>
    public void ShowAvatarSelectPanel()
    {
        UpgradeTracker.OpenAvatarMenu();
        GameController.RefreshCreditDisplay();
        TotalAvatarPages = GameController.MyPlayerInfo.AvailableAvatars.Count.Value / 8;
        if (TotalAvatarPages * 8 < GameController.MyPlayerInfo.AvailableAvatars.Count.Value)
        {
            TotalAvatarPages++;
        }

        CurrentAvatarPage = 1;
        PopluateAvatarButtons();
        RefreshAll();
    }

    /// <summary>
    /// Rebuilds the core list for slot selectingIndex: old children are dropped from CoreButtons
    /// and destroyed, then one button per owned core of the slot's type is created, highest rarity
    /// first, each wired to SelectCore.
    /// </summary>
    public void PopulateCoreButtons()
    {
        CoreInstance coreInstance = GameController.GetEquippedCore(selectingIndex);

        PlayerInfo mpi = GameController.MyPlayerInfo;
        List<Transform> allChildren =
            CoreSelection.CoreHolder.GetComponentsInChildren<Transform>().ToList();
        // GetComponentsInChildren includes the holder's own Transform, which has to be removed so
        // the holder itself is not destroyed.
        if (allChildren.Contains(CoreSelection.CoreHolder))
        {
            allChildren.Remove(CoreSelection.CoreHolder);
        }
        // Removed from CoreButtons before destruction so the list holds only buttons that stay in
        // use.
        foreach (Transform item in allChildren.Where(ob => ob.GetComponent<CoreButton>()).ToArray())
        {
            CoreButtons.Remove(item.GetComponent<CoreButton>());
        }

        foreach (Transform item in allChildren)
        {
            Destroy(item.gameObject);
        }

        Avatar avatar;
        avatar = AvatarHolder.instance.GetAvatar(mpi.AvailableAvatars[mpi.SelectedAvatarIndex.Value].Value.Guid);
        // The title is the slot's CoreType name followed by " Cores".
        CoreSelection.CoreTypeTitle.text = avatar.ActionSlots[selectingIndex].ToString() + " Cores";
        List<CoreInstance> coreInstances = new List<CoreInstance>();
        foreach (NF<CoreInstance> coreField in mpi.AvailableCores)
        {
            if (coreField.Value.Core.CoreType == avatar.ActionSlots[selectingIndex])
            {
                coreInstances.Add(coreField.Value);
            }
        }
        // OrderByDescending is a stable sort, so cores of equal rarity keep their order from
        // AvailableCores.
        coreInstances = coreInstances.OrderByDescending(ci => ci.Rarity).ToList();

        for (int i = 0; i < coreInstances.Count; i++)
        {
            if (coreInstances.Count <= i)
            {
                break;
            }
            // ci is declared inside the loop body, so each click listener below captures its own
            // core and not the last one.
            CoreInstance ci = coreInstances[i];
            for (int j = 0; j < mpi.AvailableCores.Count.Value; j++)
            {
                if (mpi.AvailableCores[j].Value.CoreName == ci.CoreName)
                {
                    break;
                }
            }

            Core core = ci.Core;
            GameObject newCoreBtn;
            // After parenting, each button is reset to zero local position and rotation and unit
            // scale so the prefab's own transform does not skew the layout.
            newCoreBtn = Instantiate(GameController.coreBtnPrefab);
            newCoreBtn.GetComponent<CoreButton>().playerOverlayUI = this;
            newCoreBtn.GetComponent<CoreButton>().CoreInstance = ci;
            newCoreBtn.transform.SetParent(CoreSelection.CoreHolder);
            newCoreBtn.transform.localPosition = Vector3.zero;
            newCoreBtn.transform.localRotation = Quaternion.Euler(Vector3.zero);
            newCoreBtn.transform.localScale = Vector3.one;

            Button newBtn = newCoreBtn.GetComponent<Button>();
            int siblingIndex = newCoreBtn.transform.GetSiblingIndex();
            CoreButtons.Add(newCoreBtn.GetComponent<CoreButton>());

            //Setup on click listener
            newBtn.onClick.AddListener(() => SelectCore(ci));
        }
        // RefreshAll runs first so button states are current; then the core equipped in this slot
        // is selected, and an empty slot passes null, which hides the detail view.
        RefreshAll();

        SelectCore(GameController.EquippedCoreInstances[selectingIndex]);
    }

    /// <summary>
    /// Shows one core in the detail area: the large button, its description and three enhancement
    /// rows. Null hides the button and rows and clears the description.
    /// </summary>
    public void SelectCore(CoreInstance coreInstance)
    {
        CoreSelection.SelectedCoreInstance = coreInstance;
        CoreSelection.SelectedCoreButton.playerOverlayUI = this;
        CoreSelection.SelectedCoreButton.CoreInstance = coreInstance;
        if (coreInstance == null)
        {
            CoreSelection.SelectedCoreButton.gameObject.SetActive(false);
            CoreSelection.SelectedDescription.text = "";
            CoreSelection.UpgradeHolder.gameObject.SetActive(false);
            return;
        }

        CoreSelection.SelectedCoreButton.gameObject.SetActive(true);
        CoreSelection.UpgradeHolder.gameObject.SetActive(true);

        CoreSelection.SelectedDescription.text = coreInstance.Core.CoreDescription;
        // Turns on the selection marker (first child of the first child) only on the list button
        // holding this exact instance.
        foreach (CoreButton cb in CoreSelection.CoreHolder.GetComponentsInChildren<CoreButton>())
        {
            cb.transform.GetChild(0).transform.GetChild(0).gameObject.SetActive(cb.CoreInstance == coreInstance);
        }
        // Each row shows the enhancement name, one meter pip per level, and either "Max" or the
        // price at the stored level followed by a small C.
        for (int i = 0; i < 3; i++)
        {
            CoreSelection.UpgradeHolder.GetChild(i).Find("Type").GetComponent<Text>().text = coreInstance.Core.Enhancements[i].EnhancementName;
            Text cost = CoreSelection.UpgradeHolder.GetChild(i).Find("Cost").GetComponent<Text>();
            Transform meter = CoreSelection.UpgradeHolder.GetChild(i).Find("Meter");
            // Meters have ten pips; pips past NumOfLevels are hidden, so an enhancement with four
            // levels shows four.
            for (int j = 0; j < 10; j++)
            {
                meter.GetChild(j).gameObject.SetActive(coreInstance.Core.Enhancements[i].NumOfLevels > j);
            }
            if (coreInstance.GetEnhancementLevel(i) == coreInstance.Core.Enhancements[i].NumOfLevels)
            {
                cost.text = "Max";
            }
            else
            {
                // The "#,##0" format groups thousands, so 1250 prints as 1,250.
                cost.text = GetEnhancementCost(coreInstance.Core, i, coreInstance.GetEnhancementLevel(i), coreInstance.Rarity, StaticFunctions.GetCostModifier(coreInstance)).ToString("#,##0") + "<size=20>C</size>";
            }
        }
        RefreshAll();
    }

    /// <summary>
    /// Rebuilds the avatar list like PopulateCoreButtons but with no type filter: old buttons are
    /// pruned and destroyed, then one button per owned avatar is made, highest rarity first, each
    /// wired to SelectAvatar.
    /// </summary>
    public void PopluateAvatarButtons()
    {
        PlayerInfo mpi = GameController.MyPlayerInfo;
        AvatarInstance sai = SelectedAvatar;
        List<Transform> allChildren =
            AvatarSelection.AvatarHolder.GetComponentsInChildren<Transform>().ToList();
        if (allChildren.Contains(AvatarSelection.AvatarHolder))
        {
            allChildren.Remove(AvatarSelection.AvatarHolder);
        }

        foreach (Transform item in allChildren.Where(ob => ob.GetComponent<AvatarButton>()).ToArray())
        {
            AvatarButtons.Remove(item.GetComponent<AvatarButton>());
        }

        foreach (Transform item in allChildren)
        {
            Destroy(item.gameObject);
        }

        List<AvatarInstance> avatarInstances = new List<AvatarInstance>();
        foreach (NF<AvatarInstance> avatarField in GameController.MyPlayerInfo.AvailableAvatars)
        {
            avatarInstances.Add(avatarField.Value);
        }
        // Stable sort by rarity, highest first; equal rarities keep their AvailableAvatars order.
        avatarInstances = avatarInstances.OrderByDescending(aa => aa.Rarity).ToList();


        int j = 0;


        for (int i = 0; i < avatarInstances.Count; i++)
        {

            if (avatarInstances.Count <= i)
            {
                break;
            }

            AvatarInstance ai = avatarInstances[i];
            Avatar avatar = ai.Avatar;

            GameObject newAvatarBtn;

            newAvatarBtn = Instantiate(GameController.avatarBtnPrefab);
            newAvatarBtn.GetComponent<AvatarButton>().playerOverlayUI = this;
            newAvatarBtn.GetComponent<AvatarButton>().AvatarInstance = ai;
            newAvatarBtn.transform.SetParent(AvatarSelection.AvatarHolder);
            newAvatarBtn.transform.localPosition = Vector3.zero;
            newAvatarBtn.transform.localRotation = Quaternion.Euler(Vector3.zero);
            newAvatarBtn.transform.localScale = Vector3.one;
            // The first child's scale is reset too, in addition to the button's own transform.
            newAvatarBtn.transform.GetChild(0).localScale = Vector3.one;

            Button newBtn = newAvatarBtn.GetComponent<Button>();
            AvatarButtons.Add(newAvatarBtn.GetComponent<AvatarButton>());

            //Setup on click listener
            newBtn.onClick.AddListener(() => SelectAvatar(ai));

            // The equipped avatar is selected as soon as its button exists, and again after the
            // loop so the selection is set even if no button matched.
            if (SelectedAvatar == ai)
            {
                SelectAvatar(ai);
            }

            j++;
        }
        SelectAvatar(SelectedAvatar);
        RefreshAll();
    }

    /// <summary>
    /// Selects for the local player.
    /// </summary>
    public void SelectAvatar(AvatarInstance avatarInstance)
    {
        SelectAvatar(GameController.MyPlayerInfo, avatarInstance);
    }

    /// <summary>
    /// Sets the viewed avatar on the selection screen and its large button, redraws the meters,
    /// marks the matching list button and fills the three enhancement rows the same way SelectCore
    /// does.
    /// </summary>
    public void SelectAvatar(PlayerInfo info, AvatarInstance avatarInstance)
    {
        AvatarSelection.SelectedAvatarInstance = avatarInstance;
        AvatarSelection.SelectedAvatarButton.AvatarInstance = avatarInstance;
        RefreshAvatarEnhancementMeters();
        foreach (AvatarButton ab in AvatarSelection.AvatarHolder.GetComponentsInChildren<AvatarButton>())
        {
            ab.transform.GetChild(0).transform.GetChild(0).gameObject.SetActive(ab.AvatarInstance == avatarInstance);
        }
        for (int i = 0; i < 3; i++)
        {
            AvatarSelection.UpgradeHolder.GetChild(i).Find("Type").GetComponent<Text>().text = avatarInstance.Avatar.Enhancements[i].EnhancementName;
            Text cost = AvatarSelection.UpgradeHolder.GetChild(i).Find("Cost").GetComponent<Text>();
            Transform meter = AvatarSelection.UpgradeHolder.GetChild(i).Find("Meter");
            for (int j = 0; j < 10; j++)
            {
                meter.GetChild(j).gameObject.SetActive(avatarInstance.Avatar.Enhancements[i].NumOfLevels > j);
            }
            // The "Max" check uses only the stored level; pending levels are added later by
            // RefreshAvatarEnhancementMeters, which the closing RefreshAll calls.
            if (avatarInstance.EnhancementLevels[i].Value == avatarInstance.Avatar.Enhancements[i].NumOfLevels)
            {
                cost.text = "Max";
            }
            else
            {
                cost.text = GetEnhancementCost(avatarInstance.Avatar, i, avatarInstance.EnhancementLevels[i].Value, avatarInstance.Rarity, StaticFunctions.GetCostModifier(avatarInstance)).ToString("#,##0") + "<size=20>C</size>";
            }
        }
        RefreshAll();
    }

    /// <summary>
    /// Redraws the three rows of the selected core with pending UpgradeTracker levels counted in.
    /// Each row shows the current value, or "current &gt; next" with the next level's price when a
    /// level is left. Returns early with no selected core or player.
    /// </summary>
    public void RefreshCoreEnhancementMeters()
    {
        if (CoreSelection.SelectedCoreInstance == null)
        {
            return;
        }
        if (GameController.MyPlayerInfo == null)
        {
            return;
        }
        CoreInstance coreInstance = CoreSelection.SelectedCoreInstance;
        for (int i = 0; i < 3; i++)
        {
            Transform upgradeHolder = CoreSelection.UpgradeHolder.GetChild(i);
            Transform meterGlowHolder = upgradeHolder.Find("Meter Glows");
            Transform meterHolder = upgradeHolder.Find("Meter");
            Text cost = upgradeHolder.Find("Cost").GetComponent<Text>();
            Text desc = upgradeHolder.Find("Upgrade Info").GetComponent<Text>();
            // Levels bought on this visit that UpgradeTracker still holds as pending.
            int coreUpgradeValue = UpgradeTracker.GetTrackedEnhancementValue(coreInstance, i);
            float currentValue = coreInstance.Core.BaseActionInfo.GetValue(coreInstance.Core.Enhancements[i].EnhancementType);
            float nextValue = currentValue;
            // At level zero the base value is shown; otherwise value = base + PerLevelValue *
            // (level + pending).
            if (coreInstance.GetEnhancementLevel(i) + coreUpgradeValue > 0)
            {
                nextValue = (currentValue + coreInstance.Core.Enhancements[i].PerLevelValue * (coreInstance.GetEnhancementLevel(i) + coreUpgradeValue));
            }
            if (coreInstance.GetEnhancementLevel(i) + coreUpgradeValue == coreInstance.Core.Enhancements[i].NumOfLevels)
            {
                cost.text = "Max";

                float multiplyBy = 1f;
                // Damage and charge damage are shown multiplied by -1, the rarity's
                // CoreDamageModifiers entry and (1 + CoreDamageMod / 100). Example: value -14,
                // rarity modifier 1.5 and CoreDamageMod 20 give -14 * -1.8 = 25.2.
                if (coreInstance.Core.Enhancements[i].EnhancementType == EnhancementType.Damage ||
                    coreInstance.Core.Enhancements[i].EnhancementType == EnhancementType.ChargeDamage)
                {
                    multiplyBy = -1f * GlobalSettings.Instance.CoreDamageModifiers[(int)coreInstance.Rarity] *
                        (1f + coreInstance.CoreDamageMod.Value / 100f);
                }
                // Whole numbers print without decimals and the rest with one, so 25 shows as 25
                // and 25.2 as 25.2.
                if ((nextValue * multiplyBy) % 1f == 0f)
                {
                    desc.text = "" + (nextValue * multiplyBy).ToString("F0");
                }
                else
                {
                    desc.text = "" + (nextValue * multiplyBy).ToString("F1");
                }
            }
            else
            {
                // The price is for the level after stored plus pending, so each pending purchase
                // raises the next price shown.
                cost.text = GetEnhancementCost(coreInstance.Core, i, (coreInstance.GetEnhancementLevel(i) + coreUpgradeValue),
                    coreInstance.Rarity, StaticFunctions.GetCostModifier(coreInstance)).ToString("#,##0") + "<size=20>C</size>";
                // Value after one more level, for the "current > next" text.
                float nextLevelValue = (currentValue + coreInstance.Core.Enhancements[i].PerLevelValue * (coreInstance.GetEnhancementLevel(i) + coreUpgradeValue + 1));

                float multiplyBy = 1f;
                if (coreInstance.Core.Enhancements[i].EnhancementType == EnhancementType.Damage ||
                    coreInstance.Core.Enhancements[i].EnhancementType == EnhancementType.ChargeDamage)
                {
                    multiplyBy = -1f * GlobalSettings.Instance.CoreDamageModifiers[(int)coreInstance.Rarity] *
                        (1f + coreInstance.CoreDamageMod.Value / 100f);
                }
                string nextText;
                if ((nextValue * multiplyBy) % 1f == 0f)
                {
                    nextText = "" + (nextValue * multiplyBy).ToString("F0");
                }
                else
                {
                    nextText = "" + (nextValue * multiplyBy).ToString("F1");
                }
                string afterText;
                if ((nextLevelValue * multiplyBy) % 1f == 0f)
                {
                    afterText = "" + (nextLevelValue * multiplyBy).ToString("F0");
                }
                else
                {
                    afterText = "" + (nextLevelValue * multiplyBy).ToString("F1");
                }
                desc.text = nextText + " > " + afterText;
            }
            // Pips 1 to 10: those up to stored plus pending levels glow and take the full colour,
            // the rest are dimmed; level 2 with 1 pending lights three.
            for (int j = 1; j < 11; j++)
            {
                if (j <= coreInstance.GetEnhancementLevel(i) + UpgradeTracker.GetTrackedEnhancementValue(coreInstance, i))
                {
                    meterGlowHolder.GetChild(j - 1).gameObject.SetActive(true);
                    meterHolder.GetChild(j - 1).GetComponent<Image>().color = CoreSelection.FullUpgradeColor;
                }
                else
                {
                    meterGlowHolder.GetChild(j - 1).gameObject.SetActive(false);
                    meterHolder.GetChild(j - 1).GetComponent<Image>().color = CoreSelection.EmptyUpgradeColor;
                }
            }
        }
    }

    /// <summary>
    /// Same rows for the selected avatar. Health and DamageBoost scale the per-level gain by the
    /// rarity's modifier and the avatar's permanent bonus percent; other attributes keep both
    /// factors at 1.
    /// </summary>
    public void RefreshAvatarEnhancementMeters()
    {
        if (GameController.MyPlayerInfo == null)
        {
            return;
        }
        if (AvatarSelection.SelectedAvatarInstance == null)
        {
            return;
        }
        AvatarInstance avatarInstance = AvatarSelection.SelectedAvatarInstance;
        for (int i = 0; i < 3; i++)
        {
            Transform upgradeHolder = AvatarSelection.UpgradeHolder.GetChild(i);
            Transform meterGlowHolder = upgradeHolder.Find("Meter Glows");
            Transform meterHolder = upgradeHolder.Find("Meter");
            Text cost = upgradeHolder.Find("Cost").GetComponent<Text>();
            Text desc = upgradeHolder.Find("Upgrade Info").GetComponent<Text>();
            // Pending avatar levels held by UpgradeTracker, added to the stored level throughout.
            int avUpgradeValue = UpgradeTracker.GetTrackedEnhancementValue(avatarInstance, i);
            float currentValue = avatarInstance.GetBaseAttributeValue(avatarInstance.Avatar.Enhancements[i].Attribute, false);
            float nextValue = currentValue;

            float rarityMod = 1f;
            float permBonusMod = 1f;
            if (avatarInstance.Avatar.Enhancements[i].Attribute == CharacterAttribute.DamageBoost)
            {
                rarityMod = GlobalSettings.Instance.AvatarDamageModifiers[(int)avatarInstance.Rarity];
            }
            if (avatarInstance.Avatar.Enhancements[i].Attribute == CharacterAttribute.Health)
            {
                rarityMod = GlobalSettings.Instance.AvatarHealthModifiers[(int)avatarInstance.Rarity];
            }
            if (avatarInstance.Avatar.Enhancements[i].Attribute == CharacterAttribute.DamageBoost)
            {
                permBonusMod = 1f + avatarInstance.AvatarDamageMod.Value / 100f;
            }
            if (avatarInstance.Avatar.Enhancements[i].Attribute == CharacterAttribute.Health)
            {
                permBonusMod = 1f + avatarInstance.AvatarHealthMod.Value / 100f;
            }
            if (avatarInstance.GetEnhancementLevel(i) + avUpgradeValue > 0)
            {
                // Example: base 100, PerLevelValue 10, level 2 plus 1 pending, rarity modifier 1.2
                // and health bonus 10 give 100 + 10 * 3 * 1.2 * 1.1 = 139.6.
                nextValue = (currentValue + avatarInstance.Avatar.Enhancements[i].PerLevelValue * (avatarInstance.GetEnhancementLevel(i) + avUpgradeValue) * rarityMod * permBonusMod);
            }
            // A maxed DamageBoost prints as a whole percentage; other attributes use the
            // whole-or-one-decimal rule.
            if (avatarInstance.EnhancementLevels[i].Value + avUpgradeValue == avatarInstance.Avatar.Enhancements[i].NumOfLevels)
            {
                cost.text = "Max";
                if (avatarInstance.Avatar.Enhancements[i].Attribute == CharacterAttribute.DamageBoost)
                {
                    desc.text = nextValue.ToString("F0") + "%";
                }
                else
                {
                    if (nextValue % 1f == 0f)
                    {
                        desc.text = "" + nextValue.ToString("F0");
                    }
                    else
                    {
                        desc.text = "" + nextValue.ToString("F1");
                    }
                }
            }
            else
            {
                // Priced at stored plus pending levels, like the core rows.
                cost.text = GetEnhancementCost(avatarInstance.Avatar, i, avatarInstance.EnhancementLevels[i].Value + avUpgradeValue,
                    avatarInstance.Rarity, StaticFunctions.GetCostModifier(avatarInstance)).ToString("#,##0") + "<size=20>C</size>";

                float nextLevelValue = (currentValue + avatarInstance.Avatar.Enhancements[i].PerLevelValue * permBonusMod * (avatarInstance.GetEnhancementLevel(i) + avUpgradeValue + 1) * rarityMod);
                string nextText;
                string afterText;
                if (nextValue % 1f == 0f)
                {
                    nextText = "" + nextValue.ToString("F0");
                }
                else
                {
                    nextText = "" + nextValue.ToString("F1");
                }
                if (nextLevelValue % 1f == 0f)
                {
                    afterText = "" + nextLevelValue.ToString("F0");
                }
                else
                {
                    afterText = "" + nextLevelValue.ToString("F1");
                }
                // DamageBoost passes both values through RoundDownToNearest with step 1 and prints
                // them with percent signs, replacing the texts built just above.
                if (avatarInstance.Avatar.Enhancements[i].Attribute == CharacterAttribute.DamageBoost)
                {
                    nextText = StaticFunctions.RoundDownToNearest(nextValue, 1).ToString("F0");
                    afterText = StaticFunctions.RoundDownToNearest(nextLevelValue, 1).ToString("F0");
                    desc.text = nextText + "%" + " > " + afterText + "%";
                }
                else
                {
                    desc.text = nextText + " > " + afterText;
                }
            }

            // Pips up to stored plus pending levels glow and take the full colour; the rest are
            // dimmed.
            for (int j = 1; j < 11; j++)
            {
                if (j <= avatarInstance.EnhancementLevels[i].Value + UpgradeTracker.GetTrackedEnhancementValue(avatarInstance, i))
                {
                    meterGlowHolder.GetChild(j - 1).gameObject.SetActive(true);
                    meterHolder.GetChild(j - 1).GetComponent<Image>().color = AvatarSelection.FullUpgradeColor;
                }
                else
                {
                    meterGlowHolder.GetChild(j - 1).gameObject.SetActive(false);
                    meterHolder.GetChild(j - 1).GetComponent<Image>().color = AvatarSelection.EmptyUpgradeColor;
                }
            }
        }
    }

    /// <summary>
    /// Button handler for one more level of enhancement enhancementIndex on the selected core. It
    /// refuses once stored plus pending levels reach the maximum; otherwise
    /// BuyCoreEnhancementUpgrade prices the level and its own credit check decides whether anything
    /// is recorded.
    /// </summary>
    public void UpgradeCoreEnhancement(int enhancementIndex)
    {
        CoreInstance coreInstance = CoreSelection.SelectedCoreInstance;
        if (coreInstance.GetEnhancementLevel(enhancementIndex) + UpgradeTracker.GetTrackedEnhancementValue(coreInstance, enhancementIndex) >= coreInstance.Core.Enhancements[enhancementIndex].NumOfLevels)
        {
            return;
        }

        // This local cost feeds only the outer credit gate; BuyCoreEnhancementUpgrade computes its
        // own price from stored plus pending levels.
        float cost = GetEnhancementCost(coreInstance.Core, enhancementIndex, UpgradeTracker.GetTrackedEnhancementValue(coreInstance, enhancementIndex), coreInstance.Rarity, StaticFunctions.GetCostModifier(coreInstance));

        // With UnlimitedCredits the outer gate is skipped and the meters are redrawn straight
        // away.
        if (GlobalSettings.Instance.UnlimitedCredits)
        {
            BuyCoreEnhancementUpgrade(coreInstance, enhancementIndex);
            CoreSelection.SelectedCoreInstance = coreInstance;
            RefreshCoreEnhancementMeters();
        }
        else if (GameController.MyPlayerInfo.Credits.Value >= cost)
        {
            BuyCoreEnhancementUpgrade(coreInstance, enhancementIndex);
            CoreSelection.SelectedCoreInstance = coreInstance;
        }
        RefreshAll();
    }

    /// <summary>
    /// Avatar counterpart of UpgradeCoreEnhancement. The target is the avatar on the large selected
    /// button, which is re-pointed at SelectedAvatarInstance afterwards so both agree.
    /// </summary>
    public void UpgradeAvatarEnhancement(int enhancementIndex)
    {
        AvatarInstance avatarInstance = AvatarSelection.SelectedAvatarButton.AvatarInstance;
        if (avatarInstance.EnhancementLevels[enhancementIndex].Value + UpgradeTracker.GetTrackedEnhancementValue(avatarInstance, enhancementIndex) >= avatarInstance.Avatar.Enhancements[enhancementIndex].NumOfLevels)
        {
            return;
        }

        float cost = GetEnhancementCost(avatarInstance.Avatar, enhancementIndex, UpgradeTracker.GetTrackedEnhancementValue(avatarInstance, enhancementIndex), avatarInstance.Rarity, StaticFunctions.GetCostModifier(avatarInstance));

        if (GlobalSettings.Instance.UnlimitedCredits)
        {
            BuyAvatarEnhancementUpgrade(avatarInstance, enhancementIndex);
            AvatarSelection.SelectedAvatarInstance = avatarInstance;
        }
        else if (GameController.MyPlayerInfo.Credits.Value >= cost)
        {
            BuyAvatarEnhancementUpgrade(avatarInstance, enhancementIndex);
            AvatarSelection.SelectedAvatarInstance = avatarInstance;
        }
        AvatarSelection.SelectedAvatarButton.AvatarInstance = AvatarSelection.SelectedAvatarInstance;
        RefreshAll();
    }

    /// <summary>
    /// Equips the chosen core into slot selectingIndex. If it already sits in another of the four
    /// slots and the target slot holds a core, they swap: core A in slot 2, core B in slot 0,
    /// picking A for slot 0 leaves B in slot 2 and A in slot 0.
    /// </summary>
    public void AcceptCoreChanges(bool alsoExit = true)
    {
        for (int j = 0; j < 4; j++)
        {
            if (j != selectingIndex && GameController.EquippedCoreInstances[j] == CoreSelection.SelectedCoreInstance)
            {
                if (GameController.EquippedCoreInstances[selectingIndex] != null)
                {
                    GameController.EquipCore(GameController.EquippedCoreInstances[selectingIndex], j);
                    break;
                }
            }
        }
        GameController.EquipCore(CoreSelection.SelectedCoreInstance, selectingIndex);
        RefreshAll();
        // The save is skipped while the tutorial runs.
        if (!GameController.TutorialInProgress)
        {
            GameController.SavePlayer();
        }
    }

    /// <summary>
    /// The equipped avatar, read from the controller.
    /// </summary>
    public AvatarInstance SelectedAvatar { get => GameController.SelectedAvatar; }

    /// <summary>
    /// Commits the viewed avatar: the loadout button and SelectedAvatarIndex follow it, mismatched
    /// cores are unequipped, null slots are checked, the preview model is rebuilt and UpdateLoadout
    /// is raised; saves unless the tutorial is running.
    /// </summary>
    public void AcceptAvatarChanges(bool alsoExit = true)
    {
        GameController.AvatarButton.AvatarInstance = ViewingAvatar;
        MyPlayerInfo.SelectedAvatarIndex.Value = MyPlayerInfo.AvailableAvatars.IndexOf(ViewingAvatar);
        // Runs after the index changes so slot types come from the new avatar.
        RecalculateEquippedCores();
        StaticFunctions.CheckForNullSlots(GameController.MyPlayerInfo);
        RefreshLoadoutModel();
        RefreshAll();
        GameController.UpdateLoadout = true;
        if (!GameController.TutorialInProgress)
        {
            GameController.SavePlayer();
        }
    }

    /// <summary>
    /// For each of four slots, an equipped core (index not -1) whose CoreType differs from the new
    /// avatar's slot type is unequipped; matching slots keep their core.
    /// </summary>
    public void RecalculateEquippedCores()
    {
        for (int i = 0; i < 4; i++)
        {
            if (MyPlayerInfo.EquippedCoreIndexes[i].Value != -1)
            {
                CoreType typeOfCore = SelectedAvatar.Avatar.ActionSlots[i];
                if (MyPlayerInfo.AvailableCores[MyPlayerInfo.EquippedCoreIndexes[i].Value].Value.Core.CoreType != typeOfCore)
                {
                    GameController.UnequipCore(i);
                }
            }
        }
    }

    /// <summary>
    /// Redraws the lobby list of players from the networked PlayerInfos, as fixed squad slots in
    /// mode 0 and as a two-column team view in other modes.
    /// </summary>
    public void RefreshSquadDisplay()
    {
        // Null entries, null players and disconnected players are skipped, so slots fill in order
        // among those still present.
        List<PlayerInfo> pis = new List<PlayerInfo>();
        foreach (NF<PlayerInfo> playerInfoField in GameController.tanxContext.PlayerInfos)
        {
            if (playerInfoField != null)
            {
                if (playerInfoField.Value != null)
                {
                    if (!playerInfoField.Value.Disconnected.Value)
                    {
                        pis.Add(playerInfoField.Value);
                    }
                }
            }
        }
        // Game mode 0 fills the fixed squad slots; any other mode uses the team viewer.
        if (GameController.tanxContext.CurrentGameMode.Value == 0)
        {

            for (int i = 0; i < GlobalSettings.Instance.PlayerLimit; i++)
            {
                GameObject go = GameController.squadHolder.GetChild(i).gameObject;
                // Slots past the player count are hidden; with three players, slot 3 and later are
                // hidden.
                go.SetActive(pis.Count > i);
                if (!go.activeSelf)
                {
                    continue;
                }

                PlayerInfo pi = pis[i];
                if (!pi)
                    continue;

                List<AvatarInstance> avatarInstances = new List<AvatarInstance>();

                foreach (NF<AvatarInstance> avatarField in pi.AvailableAvatars)
                {
                    avatarInstances.Add(avatarField.Value);
                }
                // A selected index outside the avatar list skips the slot, which stays active with
                // whatever it showed before.
                if (pi.SelectedAvatarIndex.Value >= avatarInstances.Count)
                {
                    continue;
                }
                AvatarInstance selectedAvatarInstance = avatarInstances[pi.SelectedAvatarIndex.Value];

                if (selectedAvatarInstance == null)
                    continue;

                // The "Joining" placeholder is hidden once the player's data is usable.
                if (go.transform.Find("Joining") != null)
                {
                    go.transform.Find("Joining").gameObject.SetActive(false);
                }

                Transform slotHolder = GameController.squadHolder.GetChild(i).Find("Slots");

                GameController.squadHolder.GetChild(i).Find("Name").GetComponent<Text>().text = pi.Name.Value;
                // Ready players' names turn green, others white.
                if (pi.Ready.Value)
                {
                    GameController.squadHolder.GetChild(i).Find("Name").GetComponent<Text>().color = Color.green;
                }
                else
                {
                    GameController.squadHolder.GetChild(i).Find("Name").GetComponent<Text>().color = Color.white;
                }
                GameController.squadHolder.GetChild(i).Find("Avatar Name").GetComponent<Text>().text = selectedAvatarInstance.AvatarName;
                GameController.squadHolder.GetChild(i).Find("Icon").GetComponent<Image>().sprite = selectedAvatarInstance.AvatarIcon;


                // Slots beyond the avatar's action slots, unequipped slots (-1), indices past the
                // core list and null cores are hidden; an empty EquippedCoreIndexes list leaves
                // all four as they were.
                for (int j = 0; j < 4; j++)
                {
                    if (pi.EquippedCoreIndexes.Count.Value == 0)
                        continue;
                    if (j >= selectedAvatarInstance.Avatar.ActionSlots.Length)
                    {
                        slotHolder.GetChild(j).gameObject.SetActive(false);
                        continue;
                    }
                    if (pi.EquippedCoreIndexes[j].Value == -1)
                    {
                        slotHolder.GetChild(j).gameObject.SetActive(false);
                        continue;
                    }

                    if (pi.AvailableCores.Count.Value <= pi.EquippedCoreIndexes[j].Value)
                    {
                        slotHolder.GetChild(j).gameObject.SetActive(false);
                        continue;
                    }
                    CoreInstance curCoreInstance = pi.AvailableCores[pi.EquippedCoreIndexes[j].Value].Value;

                    if (curCoreInstance == null)
                    {
                        slotHolder.GetChild(j).gameObject.SetActive(false);
                        continue;
                    }

                    // Also enables the matching slot display on the controller's avatar button.
                    GameController.AvatarButton.SlotDisplayHolder.GetChild(j).gameObject.SetActive(true);
                    slotHolder.GetChild(j).gameObject.SetActive(true);
                    slotHolder.GetChild(j).GetComponent<Image>().sprite = curCoreInstance.Core.CoreIcons[StaticFunctions.GetRarityIndex(curCoreInstance.Core, curCoreInstance.Rarity)];
                }
            }
        }
        else
        {
            // Players are placed in arrival order: team 0 fills rows of column 0 and every other
            // team value fills column 1. Teams [0, 1, 0] use rows 0 and 1 of column 0 and row 0 of
            // column 1.
            int team1Count = 0;
            int team2Count = 0;
            for (int i = 0; i < pis.Count; i++)
            {
                PlayerInfo pi = pis[i];
                BrawlPlayerItem bpi = null;

                AvatarInstance sai = pi.AvailableAvatars[pi.SelectedAvatarIndex.Value].Value;
                if (pi.Team.Value == 0)
                {
                    team1Count++;
                    bpi = TeamViewer.transform.GetChild(0).GetChild(team1Count - 1).GetComponent<BrawlPlayerItem>();
                }
                else
                {
                    team2Count++;
                    bpi = TeamViewer.transform.GetChild(1).GetChild(team2Count - 1).GetComponent<BrawlPlayerItem>();
                }
                // Players on the local player's team, the local player included, show avatar and
                // cores; others show only their name.
                if (pi.Team.Value == GameController.MyPlayerInfo.Team.Value)
                {
                    bpi.AllyInfo.gameObject.SetActive(true);
                    bpi.EnemyInfo.gameObject.SetActive(false);
                    bpi.Name.text = pi.Name.Value;
                    bpi.AvatarName.text = sai.AvatarName;
                    bpi.Icon.sprite = sai.AvatarIcon;
                    for (int j = 0; j < sai.Avatar.ActionSlots.Length; j++)
                    {
                        // An empty EquippedCoreIndexes list stops filling core icons for this
                        // player.
                        if (pi.EquippedCoreIndexes.Count.Value == 0)
                            break;
                        if (pi.EquippedCoreIndexes[j].Value == -1)
                        {
                            bpi.CoreIconHolder.GetChild(j).gameObject.SetActive(false);
                            continue;
                        }

                        CoreInstance curCoreInstance = pi.AvailableCores[pi.EquippedCoreIndexes[j].Value].Value;

                        GameController.AvatarButton.SlotDisplayHolder.GetChild(j).gameObject.SetActive(true);
                        bpi.CoreIconHolder.GetChild(j).gameObject.SetActive(true);
                        bpi.CoreIconHolder.GetChild(j).GetComponent<Image>().sprite = curCoreInstance.Core.CoreIcons[StaticFunctions.GetRarityIndex(curCoreInstance.Core, curCoreInstance.Rarity)];
                    }
                }
                else
                {
                    bpi.EnemyName.text = pi.Name.Value;
                    bpi.AllyInfo.gameObject.SetActive(false);
                    bpi.EnemyInfo.gameObject.SetActive(true);
                }
                // Ready players show green in both the ally and enemy name labels.
                if (pi.Ready.Value)
                {
                    bpi.Name.color = Color.green;
                    bpi.EnemyName.color = Color.green;
                }
                else
                {
                    bpi.Name.color = Color.white;
                    bpi.EnemyName.color = Color.white;
                }
            }
        }
    }

    /// <summary>
    /// Takes the difficulty from the sibling index of the first toggle that is on. When it changes,
    /// the planet becomes the highest one up to the current planet whose first map is unlocked at
    /// the new difficulty, or 0 if none.
    /// </summary>
    public void SetDifficulty()
    {
        foreach (Transform t in DifficultyHolder)
        {
            if (t.GetComponent<Toggle>().isOn)
            {
                if (GameController.Difficulty != t.GetSiblingIndex())
                {
                    GameController.Difficulty = t.GetSiblingIndex();
                    int highestMapAvailable = 0;
                    // Example: current planet 3 with planets 0 and 1 unlocked at the new
                    // difficulty gives planet 1.
                    for (int i = 0; i < GameController.tanxContext.PlanetIndex.Value + 1; i++)
                    {
                        if (TanxController.CheckMapUnlockedStatus(GameController.MyPlayerInfo, TanxController.CreateMapArray((int)GameController.Difficulty, i, 0)))
                        {
                            highestMapAvailable = i;
                        }
                    }
                    GameController.tanxContext.PlanetIndex.Value = highestMapAvailable;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Each of the five difficulty toggles is enabled only if the first map of the first planet is
    /// unlocked at that difficulty.
    /// </summary>
    public void RefreshDifficulyAvailibility()
    {
        for (int i = 0; i < 5; i++)
        {
            DifficultyHolder.GetChild(i).GetComponent<Toggle>().interactable =
                TanxController.CheckMapUnlockedStatus(GameController.MyPlayerInfo, TanxController.CreateMapArray(i, 0, 0));
        }
    }

    /// <summary>
    /// Sets every player's progress to difficulty 0, the last planet and map 7, returns the map
    /// index to 0, then refreshes difficulty toggles and unlocked maps.
    /// </summary>
    public void UnlockAllMaps()
    {
        for (int i = 0; i < GameController.tanxContext.PlayerInfos.Count.Value; i++)
        {
            PlayerInfo pi = GameController.tanxContext.PlayerInfos[i].Value;
            pi.LastUnlockedMap[0].Value = 0;
            pi.LastUnlockedMap[1].Value = MapHolder.instance.planets.Length - 1;
            pi.LastUnlockedMap[2].Value = 7;
        }
        GameController.tanxContext.MapIndex.Value = 0;
        RefreshDifficulyAvailibility();
        GameController.RefreshUnlockedMaps();
    }

    /// <summary>
    /// Locks the equipped-slot buttons and the change-avatar button, so the loadout cannot change
    /// until EndCombatTutorial enables them again.
    /// </summary>
    public void StartTutorial()
    {
        foreach (Button coreButton in GameController.selectedCoreButtons)
        {
            coreButton.interactable = false;
        }
        GameController.ChangeAvatarButton.interactable = false;
    }

    /// <summary>
    /// Re-enables the slot and avatar buttons and moves both selection panels to the end of their
    /// parent's child list so they draw on top, then runs the end-of-tutorial transition.
    /// </summary>
    public void EndCombatTutorial()
    {
        foreach (Button coreButton in GameController.selectedCoreButtons)
        {
            coreButton.interactable = true;
        }
        GameController.ChangeAvatarButton.interactable = true;
        CoreSelection.transform.SetAsLastSibling();
        AvatarSelection.transform.SetAsLastSibling();
        StartCoroutine(ExecuteEndCombatTutorial());
    }

    /// <summary>
    /// Removes health bars and highlights, fades out, waits two seconds, exits to the main menu,
    /// opens the loot screen and fades back in.
    /// </summary>
    IEnumerator ExecuteEndCombatTutorial()
    {
        GameController.DestroyHealthBarsAndHighlights();
        GameController.tanxContext.SendTransitionFade(true);
        yield return new WaitForSeconds(2f);
        GameController.ExitToMainMenu();
        ActivateLootMenu();
        GameController.tanxContext.SendTransitionFade(false);
    }

    /// <summary>
    /// Marks the tutorial complete and saves at once.
    /// </summary>
    public void EndEquipmentTutorial()
    {
        GameController.MyPlayerInfo.TutorialComplete.Value = true;
        GameController.SavePlayer();
    }

    /// <summary>
    /// Updates each cooldown display j from the local Actor's slot j. Actions with more than one
    /// shot show the shots left; ultimate-style actions fill by charge, reloading actions by reload
    /// progress, and full actions clear the overlay.
    /// </summary>
    public void ProcessReloadDisplay()
    {
        for (int j = 0; j < ActionCooldownPanel.transform.childCount; j++)
        {
            CooldownDisplay cd = ActionCooldownPanel.transform.GetChild(j).GetComponent<CooldownDisplay>();
            var actor = GameController.MyPlayerGameObject.GetComponent<Actor>();
            var actionSlot = actor.ActionSlots[j];

            // Displays beyond the actor's action count get blank charge text and are otherwise
            // left alone.
            if (actor.Actions.Count <= j)
            {
                cd.chargesText.text = "";
                continue;
            }

            if (actor.Actions[j] == null)
                continue;

            if (actor.Actions[j].ClipSize > 1)
            {
                cd.chargesText.text = actor.ShotsRemaining[j].ToString("F0");
            }

            if (actor.Actions[j].GenerateFromHitting || actor.Actions[j].GenerateFromGettingHit)
            {
                // Example: ultimate value 30 of goal 120 gives progress 0.25 and an overlay fill
                // of 0.75, so the overlay shrinks as charge builds.
                float progress = actor.GetComponent<Attributes>().GetConsumableAttributeValue(CharacterAttribute.UltimateValue) / actor.Actions[j].GoalValue;
                cd.overlay.fillAmount = (1f - progress);
            }
            else if (actor.ShotsRemaining[j] < actor.Actions[j].ClipSize)
            {
                // Fill = ReloadTimers[j] / ReloadSpeed; a timer of 0.5 with speed 2 gives 0.25.
                cd.overlay.fillAmount = actor.ReloadTimers[j] / actor.Actions[j].ReloadSpeed;
            }
            else
            {
                cd.overlay.fillAmount = 0;
            }
        }
    }

    /// <summary>
    /// Sell price = (storeCost * factor + totalInvestment * SellInvestmentModifier) * mod, where
    /// factor is StoreItemSellBack for store items and SellBaseModifier otherwise, passed through
    /// RoundDownToNearest with step 1.
    /// </summary>
    public float GetSellPrice(float storeCost, float totalInvestment, bool isStoreItem, float mod)
    {
        if (isStoreItem)
        {
            return StaticFunctions.RoundDownToNearest((storeCost * GlobalSettings.Instance.StoreItemSellBack + totalInvestment * GlobalSettings.Instance.SellInvestmentModifier) * mod, 1);
        }
        return StaticFunctions.RoundDownToNearest((storeCost * GlobalSettings.Instance.SellBaseModifier + totalInvestment * GlobalSettings.Instance.SellInvestmentModifier) * mod, 1);
    }

    /// <summary>
    /// Credits represented by a core's stored enhancement levels: with val = StartingCost * the
    /// rarity's cost modifier, level index 0 adds val and index j adds val + val * (perLevelMod -
    /// 1) * j. Example: val 200, per-level mod 1.5, three levels give 200 + 300 + 400 = 900.
    /// </summary>
    public float GetInvestedCredits(CoreInstance coreInstance)
    {
        float investedCredits = 0f;
        for (int i = 0; i < 3; i++)
        {
            Enhancement enhancement = coreInstance.Core.Enhancements[i];
            for (int j = 0; j < coreInstance.GetEnhancementLevel(i); j++)
            {
                float val = enhancement.StartingCost * GlobalSettings.Instance.CoreCostModifiers[(int)coreInstance.Rarity];
                if (j == 0)
                {
                    investedCredits += val;
                }
                else
                {
                    investedCredits += val + (val * (GlobalSettings.Instance.CorePerLevelMods[(int)coreInstance.Rarity] - 1f) * j);
                }
            }
        }
        return investedCredits;
    }

    /// <summary>
    /// Same sum for an avatar, using the avatar cost and per-level tables.
    /// </summary>
    public float GetInvestedCredits(AvatarInstance avatarInstance)
    {
        float investedCredits = 0f;
        for (int i = 0; i < 3; i++)
        {
            AvatarEnhancement enhancement = avatarInstance.Avatar.Enhancements[i];
            for (int j = 0; j < avatarInstance.GetEnhancementLevel(i); j++)
            {
                float val = enhancement.StartingCost * GlobalSettings.Instance.AvatarCostModifiers[(int)avatarInstance.Rarity];
                if (j == 0)
                {
                    investedCredits += val;
                }
                else
                {
                    investedCredits += val + ((val * (GlobalSettings.Instance.AvatarPerLevelMods[(int)avatarInstance.Rarity] - 1f) * j));
                }
            }
        }
        return investedCredits;
    }

    /// <summary>
    /// Updates the wave meter label and fill from the context's wave values.
    /// </summary>
    public void RefreshWaveMeterDisplay(bool init)
    {
        // A completed value of -1 is normalised to 0 before use.
        if (TanxContext.WaveCompletedValue.Value == -1)
        {
            TanxContext.WaveCompletedValue.Value = 0;
        }
        // init always writes label and fill; otherwise they are rewritten only when the value
        // differs from the fill's target, so calling this every frame does not restart the fill.
        if (init)
        {
            // Endless mode labels the meter with the next wave, endlessLevel + 1; otherwise the
            // context's WaveMeterText is shown.
            this.waveMeterText.text = TanxContext.endlessMode.Value ? ("Wave " + (TanxContext.endlessLevel.Value + 1)) : GameController.tanxContext.WaveMeterText.Value;
            this.waveMeterFill.GetComponent<Test_Fill>().SetFill(TanxContext.WaveCompletedValue.Value);
        }
        else if (TanxContext.WaveCompletedValue.Value != this.waveMeterFill.GetComponent<Test_Fill>().targetAmt)
        {
            this.waveMeterText.text = TanxContext.endlessMode.Value ? ("Wave " + (TanxContext.endlessLevel.Value + 1)) : GameController.tanxContext.WaveMeterText.Value;
            this.waveMeterFill.GetComponent<Test_Fill>().SetFill(TanxContext.WaveCompletedValue.Value);
        }
    }

    /// <summary>
    /// Order: avatar buttons, core buttons, equipped-slot buttons, then both meter panels.
    /// UpdateAvatarButtons and UpdateCoreButtons also redraw their own meters, so each meter panel
    /// is drawn twice.
    /// </summary>
    public void RefreshAll()
    {
        UpdateAvatarButtons();
        UpdateCoreButtons();
        UpdateSelectedCoreButtons();
        RefreshCoreEnhancementMeters();
        RefreshAvatarEnhancementMeters();
    }

    /// <summary>
    /// Records one pending level for a core. The price is for stored plus pending levels and, with
    /// limited credits, must fit in Credits minus UpgradeTracker.TotalSpent, so pending purchases
    /// cannot spend the same credits twice. Success is logged under the core's AvailableCores index
    /// and adds a pip to its list button.
    /// </summary>
    public void BuyCoreEnhancementUpgrade(CoreInstance coreInstance, int enhancementIndex)
    {
        PlayerInfo pi = GameController.MyPlayerInfo;
        Enhancement thisEnhancement = coreInstance.Core.Enhancements[enhancementIndex];
        // A stored level already at maximum buys nothing.
        if (coreInstance.GetEnhancementLevel(enhancementIndex) == coreInstance.Core.Enhancements[enhancementIndex].NumOfLevels)
        {
            return;
        }
        // The int cast drops any fractional part of the price.
        int cost = (int)GetEnhancementCost(coreInstance.Core, enhancementIndex, coreInstance.EnhancementLevels[enhancementIndex].Value + UpgradeTracker.GetTrackedEnhancementValue(coreInstance, enhancementIndex), coreInstance.Rarity, StaticFunctions.GetCostModifier(coreInstance));

        if (GlobalSettings.Instance.UnlimitedCredits)
        {
            UpgradeTracker.AddTrackedEnhancement(MyPlayerInfo.AvailableCores.IndexOf(coreInstance), enhancementIndex, cost);
            CoreButton cb = CoreSelection.CoreHolder.GetComponentsInChildren<CoreButton>().Where(c => c.CoreInstance == coreInstance).FirstOrDefault();
            if (cb)
            {
                Instantiate(BtnEnhancementPrefab, cb.BtnEnhancementLevels.GetChild(enhancementIndex));
            }
        }
        else if (pi.Credits.Value - UpgradeTracker.TotalSpent >= cost)
        {
            UpgradeTracker.AddTrackedEnhancement(MyPlayerInfo.AvailableCores.IndexOf(coreInstance), enhancementIndex, cost);
            CoreButton cb = CoreSelection.CoreHolder.GetComponentsInChildren<CoreButton>().Where(c => c.CoreInstance == coreInstance).FirstOrDefault();
            if (cb)
            {
                Instantiate(BtnEnhancementPrefab, cb.BtnEnhancementLevels.GetChild(enhancementIndex));
            }
        }
    }

    /// <summary>
    /// Avatar counterpart of BuyCoreEnhancementUpgrade; it also refreshes the loadout avatar button
    /// after recording the level.
    /// </summary>
    public void BuyAvatarEnhancementUpgrade(AvatarInstance avatarInstance, int enhancementIndex)
    {
        PlayerInfo pi = GameController.MyPlayerInfo;
        AvatarEnhancement thisEnhancement = avatarInstance.Avatar.Enhancements[enhancementIndex];

        if (avatarInstance.EnhancementLevels[enhancementIndex].Value == avatarInstance.Avatar.Enhancements[enhancementIndex].NumOfLevels)
        {
            return;
        }
        int cost = (int)GetEnhancementCost(avatarInstance.Avatar, enhancementIndex, avatarInstance.EnhancementLevels[enhancementIndex].Value + UpgradeTracker.GetTrackedEnhancementValue(avatarInstance, enhancementIndex), avatarInstance.Rarity, StaticFunctions.GetCostModifier(avatarInstance));

        if (GlobalSettings.Instance.UnlimitedCredits)
        {
            UpgradeTracker.AddTrackedEnhancement(MyPlayerInfo.AvailableAvatars.IndexOf(avatarInstance), enhancementIndex, cost);
            LoadoutAvatarButton.Refresh();
            AvatarButton avatarButton = AvatarSelection.AvatarHolder.GetComponentsInChildren<AvatarButton>().Where(ab => ab.AvatarInstance == avatarInstance).FirstOrDefault();
            if (avatarButton)
            {
                Instantiate(BtnEnhancementPrefab, avatarButton.BtnEnhancementLevels.GetChild(enhancementIndex));
            }
        }
        else if (pi.Credits.Value - UpgradeTracker.TotalSpent >= cost)
        {
            UpgradeTracker.AddTrackedEnhancement(MyPlayerInfo.AvailableAvatars.IndexOf(avatarInstance), enhancementIndex, cost);
            LoadoutAvatarButton.Refresh();
            AvatarButton avatarButton = AvatarSelection.AvatarHolder.GetComponentsInChildren<AvatarButton>().Where(ab => ab.AvatarInstance == avatarInstance).FirstOrDefault();
            if (avatarButton)
            {
                Instantiate(BtnEnhancementPrefab, avatarButton.BtnEnhancementLevels.GetChild(enhancementIndex));
            }
        }
    }

    /// <summary>
    /// Resets the transition fader to transparent, flags the loot screen active, swaps the stat
    /// panel for the loot panel with only the open-chest button shown, and moves the camera rig's
    /// parent to (0, 10, 0).
    /// </summary>
    public void ActivateLootMenu()
    {
        TransitionFader.alpha = 0f;
        GameController.LootScreenActive = true;
        DeactivatePanel(statPanel, 0f);
        ActivatePanel(LootPanel, false);
        OpenChestBtn.SetActive(true);
        AcceptLootBtn.SetActive(false);
        TanxContext.ContextCamera.transform.parent.position = new Vector3(0f, 10f, 0f);
    }

    /// <summary>
    /// Leaves the loot screen and settles the mission: store notice, first-victory menu, Steam
    /// progress, map advance on the host, then quick sales and teammate sends for each loot item,
    /// and a save.
    /// </summary>
    public void DeactivateLootMenu()
    {
        GameController.LootScreenActive = false;
        DeactivatePanel(LootPanel, 0f);
        ActivateImmediate(MenuPanels.gameObject);
        AcceptLootBtn.SetActive(false);
        GameController.LootChest.CloseChest();

        // After a first-time clear, reaching planet 1 map 0, planet 2 map 4, planet 4 map 0 or
        // planet 5 map 4 shows a notice that store items changed.
        if (GameController.tanxContext.LastCompletedWasNew.Value)
        {
            int newPlanetIndex = MyPlayerInfo.LastUnlockedMap[1].Value;
            int newMapIndex = MyPlayerInfo.LastUnlockedMap[2].Value;
            if ((newPlanetIndex == 1 && newMapIndex == 0) || (newPlanetIndex == 2 && newMapIndex == 4) || (newPlanetIndex == 4 && newMapIndex == 0) || (newPlanetIndex == 5 && newMapIndex == 4))
            {
                ShowErrorPopup("store items have been updated!");
            }
        }

        //Victory
        if (GameController.GameJustCompleted && !MyPlayerInfo.GameCompleted.Value)
        {
            // Only the first completion sets the flag and shows the completion menu; the menu is
            // skipped when GlobalSettings.UnlockAllMaps is on.
            MyPlayerInfo.GameCompleted.Value = true;
            if (!GlobalSettings.Instance.UnlockAllMaps)
            {
                ActivatePanel(GameCompleteMenu);
            }
        }

        // Steam progress is written only when currentDifficulty is 0 or more. hardest means
        // difficulty 2, and each value is mirrored into the hardcore, hard and hard-hardcore
        // fields as the two flags allow.
        if (TanxContext.currentDifficulty.Value >= 0)
        {
            bool isHardcore = TanxContext.CurrentSave.IsHardcore;
            bool hardest = TanxContext.currentDifficulty.Value == 2;

            //W1
            if (MyPlayerInfo.LastUnlockedMap[1].Value > 0)
            {
                // World n is planet n - 1: it reads 8 once a later planet is unlocked, the current
                // map index while on that planet, and 0 before it. Example: planet 2 map 5 gives
                // W1 8, W2 8, W3 5 and W4 to W6 0.
                SteamStatsAndAchievements.Instance.m_levelsCompleted_W1 = 8;
                if(isHardcore)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W1_hardcore = 8;
                }
                if (hardest)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W1_hard = 8;
                    if (isHardcore)
                    {
                        SteamStatsAndAchievements.Instance.m_levelsCompleted_W1_hard_hardcore = 8;
                    }
                }
            }
            else
            {
                // On planet 0, W1 takes the current map index; W1 needs no zero case since it is
                // always either passed or current.
                SteamStatsAndAchievements.Instance.m_levelsCompleted_W1 = MyPlayerInfo.LastUnlockedMap[2].Value;
                if (isHardcore)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W1_hardcore = MyPlayerInfo.LastUnlockedMap[2].Value;
                }
                if (hardest)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W1_hard = MyPlayerInfo.LastUnlockedMap[2].Value;
                    if (isHardcore)
                    {
                        SteamStatsAndAchievements.Instance.m_levelsCompleted_W1_hard_hardcore = MyPlayerInfo.LastUnlockedMap[2].Value;
                    }
                }
            }

            //W2
            if (MyPlayerInfo.LastUnlockedMap[1].Value > 1)
            {
                SteamStatsAndAchievements.Instance.m_levelsCompleted_W2 = 8;
                if (isHardcore)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W2_hardcore = 8;
                }
                if (hardest)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W2_hard = 8;
                    if (isHardcore)
                    {
                        SteamStatsAndAchievements.Instance.m_levelsCompleted_W2_hard_hardcore = 8;
                    }
                }
            }
            else if (MyPlayerInfo.LastUnlockedMap[1].Value == 1)
            {
                SteamStatsAndAchievements.Instance.m_levelsCompleted_W2 = MyPlayerInfo.LastUnlockedMap[2].Value;
                if (isHardcore)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W2_hardcore = MyPlayerInfo.LastUnlockedMap[2].Value;
                }
                if (hardest)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W2_hard = MyPlayerInfo.LastUnlockedMap[2].Value;
                    if (isHardcore)
                    {
                        SteamStatsAndAchievements.Instance.m_levelsCompleted_W2_hard_hardcore = MyPlayerInfo.LastUnlockedMap[2].Value;
                    }
                }
            }
            else
            {
                SteamStatsAndAchievements.Instance.m_levelsCompleted_W2 = 0;
                if (isHardcore)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W2_hardcore = 0;
                }
                if (hardest)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W2_hard = 0;
                    if (isHardcore)
                    {
                        SteamStatsAndAchievements.Instance.m_levelsCompleted_W2_hard_hardcore = 0;
                    }
                }
            }

            //W3
            if (MyPlayerInfo.LastUnlockedMap[1].Value > 2)
            {
                SteamStatsAndAchievements.Instance.m_levelsCompleted_W3 = 8;
                if (isHardcore)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W3_hardcore = 8;
                }
                if (hardest)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W3_hard = 8;
                    if (isHardcore)
                    {
                        SteamStatsAndAchievements.Instance.m_levelsCompleted_W3_hard_hardcore = 8;
                    }
                }
            }
            else if (MyPlayerInfo.LastUnlockedMap[1].Value == 2)
            {
                SteamStatsAndAchievements.Instance.m_levelsCompleted_W3 = MyPlayerInfo.LastUnlockedMap[2].Value;
                if (isHardcore)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W3_hardcore = MyPlayerInfo.LastUnlockedMap[2].Value;
                }
                if (hardest)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W3_hard = MyPlayerInfo.LastUnlockedMap[2].Value;
                    if (isHardcore)
                    {
                        SteamStatsAndAchievements.Instance.m_levelsCompleted_W3_hard_hardcore = MyPlayerInfo.LastUnlockedMap[2].Value;
                    }
                }
            }
            else
            {
                SteamStatsAndAchievements.Instance.m_levelsCompleted_W3 = 0;
                if (isHardcore)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W3_hardcore = 0;
                }
                if (hardest)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W3_hard = 0;
                    if (isHardcore)
                    {
                        SteamStatsAndAchievements.Instance.m_levelsCompleted_W3_hard_hardcore = 0;
                    }
                }
            }

            //W4
            if (MyPlayerInfo.LastUnlockedMap[1].Value > 3)
            {
                SteamStatsAndAchievements.Instance.m_levelsCompleted_W4 = 8;
                if (isHardcore)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W4_hardcore = 8;
                }
                if (hardest)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W4_hard = 8;
                    if (isHardcore)
                    {
                        SteamStatsAndAchievements.Instance.m_levelsCompleted_W4_hard_hardcore = 8;
                    }
                }
            }
            else if (MyPlayerInfo.LastUnlockedMap[1].Value == 3)
            {
                SteamStatsAndAchievements.Instance.m_levelsCompleted_W4 = MyPlayerInfo.LastUnlockedMap[2].Value;
                if (isHardcore)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W4_hardcore = MyPlayerInfo.LastUnlockedMap[2].Value;
                }
                if (hardest)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W4_hard = MyPlayerInfo.LastUnlockedMap[2].Value;
                    if (isHardcore)
                    {
                        SteamStatsAndAchievements.Instance.m_levelsCompleted_W4_hard_hardcore = MyPlayerInfo.LastUnlockedMap[2].Value;
                    }
                }
            }
            else
            {
                SteamStatsAndAchievements.Instance.m_levelsCompleted_W4 = 0;
                if (isHardcore)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W4_hardcore = 0;
                }
                if (hardest)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W4_hard = 0;
                    if (isHardcore)
                    {
                        SteamStatsAndAchievements.Instance.m_levelsCompleted_W4_hard_hardcore = 0;
                    }
                }
            }

            //W5
            if (MyPlayerInfo.LastUnlockedMap[1].Value > 4)
            {
                SteamStatsAndAchievements.Instance.m_levelsCompleted_W5 = 8;
                if (isHardcore)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W5_hardcore = 8;
                }
                if (hardest)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W5_hard = 8;
                    if (isHardcore)
                    {
                        SteamStatsAndAchievements.Instance.m_levelsCompleted_W5_hard_hardcore = 8;
                    }
                }
            }
            else if (MyPlayerInfo.LastUnlockedMap[1].Value == 4)
            {
                SteamStatsAndAchievements.Instance.m_levelsCompleted_W5 = MyPlayerInfo.LastUnlockedMap[2].Value;
                if (isHardcore)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W5_hardcore = MyPlayerInfo.LastUnlockedMap[2].Value;
                }
                if (hardest)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W5_hard = MyPlayerInfo.LastUnlockedMap[2].Value;
                    if (isHardcore)
                    {
                        SteamStatsAndAchievements.Instance.m_levelsCompleted_W5_hard_hardcore = MyPlayerInfo.LastUnlockedMap[2].Value;
                    }
                }
            }
            else
            {
                SteamStatsAndAchievements.Instance.m_levelsCompleted_W5 = 0;
                if (isHardcore)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W5_hardcore = 0;
                }
                if (hardest)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W5_hard = 0;
                    if (isHardcore)
                    {
                        SteamStatsAndAchievements.Instance.m_levelsCompleted_W5_hard_hardcore = 0;
                    }
                }
            }

            //W6
            if (MyPlayerInfo.LastUnlockedMap[1].Value > 5)
            {
                SteamStatsAndAchievements.Instance.m_levelsCompleted_W6 = 8;
                if (isHardcore)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W6_hardcore = 8;
                }
                if (hardest)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W6_hard = 8;
                    if (isHardcore)
                    {
                        SteamStatsAndAchievements.Instance.m_levelsCompleted_W6_hard_hardcore = 8;
                    }
                }
            }
            else if (MyPlayerInfo.LastUnlockedMap[1].Value == 5)
            {
                SteamStatsAndAchievements.Instance.m_levelsCompleted_W6 = MyPlayerInfo.LastUnlockedMap[2].Value;
                if (isHardcore)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W6_hardcore = MyPlayerInfo.LastUnlockedMap[2].Value;
                }
                if (hardest)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W6_hard = MyPlayerInfo.LastUnlockedMap[2].Value;
                    if (isHardcore)
                    {
                        SteamStatsAndAchievements.Instance.m_levelsCompleted_W6_hard_hardcore = MyPlayerInfo.LastUnlockedMap[2].Value;
                    }
                }
            }
            else
            {
                SteamStatsAndAchievements.Instance.m_levelsCompleted_W6 = 0;
                if (isHardcore)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W6_hardcore = 0;
                }
                if (hardest)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W6_hard = 0;
                    if (isHardcore)
                    {
                        SteamStatsAndAchievements.Instance.m_levelsCompleted_W6_hard_hardcore = 0;
                    }
                }
            }

            //W7
            if (GameController.GameJustCompleted)
            {
                // World 7 counts as complete only when GameJustCompleted is set, which also
                // unlocks the completion achievements for the plain, hardcore, hard and
                // hard-hardcore variants.
                SteamStatsAndAchievements.Instance.m_levelsCompleted_W7 = 8;
                SteamStatsAndAchievements.Instance.UnlockAchievement(SteamStatsAndAchievements.Instance.GetAchievement_T("COMPLETE_GAME"));
                if (isHardcore)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W7_hardcore = 8;
                    SteamStatsAndAchievements.Instance.UnlockAchievement(SteamStatsAndAchievements.Instance.GetAchievement_T("COMPLETE_GAME_HARDCORE"));
                }
                if (hardest)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W7_hard = 8;
                    SteamStatsAndAchievements.Instance.UnlockAchievement(SteamStatsAndAchievements.Instance.GetAchievement_T("COMPLETE_GAME_HARD"));
                    if (isHardcore)
                    {
                        SteamStatsAndAchievements.Instance.m_levelsCompleted_W7_hard_hardcore = 8;
                        SteamStatsAndAchievements.Instance.UnlockAchievement(SteamStatsAndAchievements.Instance.GetAchievement_T("COMPLETE_GAME_HARD_HARDCORE"));
                    }
                }
            }
            else if (MyPlayerInfo.LastUnlockedMap[1].Value == 6)
            {
                // On planet 6 without a fresh completion, W7 takes the current map index.
                SteamStatsAndAchievements.Instance.m_levelsCompleted_W7 = MyPlayerInfo.LastUnlockedMap[2].Value;
                if (isHardcore)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W7_hardcore = MyPlayerInfo.LastUnlockedMap[2].Value;
                }
                if (hardest)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W7_hard = MyPlayerInfo.LastUnlockedMap[2].Value;
                    if (isHardcore)
                    {
                        SteamStatsAndAchievements.Instance.m_levelsCompleted_W7_hard_hardcore = MyPlayerInfo.LastUnlockedMap[2].Value;
                    }
                }
            }
            else
            {
                SteamStatsAndAchievements.Instance.m_levelsCompleted_W7 = 0;
                if (isHardcore)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W7_hardcore = 0;
                }
                if (hardest)
                {
                    SteamStatsAndAchievements.Instance.m_levelsCompleted_W7_hard = 0;
                    if (isHardcore)
                    {
                        SteamStatsAndAchievements.Instance.m_levelsCompleted_W7_hard_hardcore = 0;
                    }
                }
            }

            // Raises m_bStoreStats on SteamStatsAndAchievements after all fields are written.
            SteamStatsAndAchievements.Instance.m_bStoreStats = true;
        }

        // Only the host advances the map: maps 0 to 7 within a planet, then map 0 of the next
        // planet; on the last planet map 7 stays. Example: planet 1 map 7 becomes planet 2 map 0.
        if (TanxContext.IsServer)
        {
            if (7 > GameController.tanxContext.MapIndex.Value)
            {
                GameController.tanxContext.MapIndex.Value++;
            }
            else if (MapHolder.instance.planets.Length - 1 > GameController.tanxContext.PlanetIndex.Value)
            {
                GameController.tanxContext.PlanetIndex.Value++;
                GameController.tanxContext.MapIndex.Value = 0;
            }
            GameController.RefreshUnlockedMaps();
        }
        // Cleared so a later loot screen does not repeat the completion handling.
        GameController.GameJustCompleted = false;

        //Process store actions
        foreach (ItemVisual itemVisual in GameController.LootChest.LootItemVisuals.ToArray())
        {
            // The loop walks a copy of LootItemVisuals. Items marked for quick sale are sold;
            // otherwise a recipientIndex above -1 sends the item to that teammate, with the local
            // player's PlayerInfos index as sender. Each visual is destroyed either way.
            if (itemVisual.QuickSell.activeSelf)
            {
                if (itemVisual.CoreInstance != null)
                {
                    GameController.StoreScript.QuickSell(itemVisual.CoreInstance);
                }
                if (itemVisual.AvatarInstance != null)
                {
                    GameController.StoreScript.QuickSell(itemVisual.AvatarInstance);
                }
            }
            else
            {
                if (itemVisual.recipientIndex > -1)
                {
                    if (itemVisual.CoreInstance != null)
                    {
                        for (int i = 0; i < TanxContext.PlayerInfos.Count.Value; i++)
                        {
                            if (TanxContext.PlayerInfos[i].Value == MyPlayerInfo)
                            {
                                GameController.playerOverlayUI.sendPanel.SendCoreToTeammate(itemVisual.CoreInstance, i, itemVisual.recipientIndex);
                                break;
                            }
                        }
                    }
                    if (itemVisual.AvatarInstance != null)
                    {
                        for (int i = 0; i < TanxContext.PlayerInfos.Count.Value; i++)
                        {
                            if (TanxContext.PlayerInfos[i].Value == MyPlayerInfo)
                            {
                                GameController.playerOverlayUI.sendPanel.SendAvatarToTeammate(itemVisual.AvatarInstance, i, itemVisual.recipientIndex);
                                break;
                            }
                        }
                    }
                }
            }
            Destroy(itemVisual.gameObject);
        }

        // Saved after every sale and send, before the loot list is cleared.
        GameController.SavePlayer();
        GameController.LootChest.LootItemVisuals.Clear();
    }

    /// <summary>
    /// Any rarity other than Basic, Rare, Unique or Epic falls through to legendaryColor.
    /// </summary>
    public Color GetRarityColor(ItemRarity rarity)
    {
        if (rarity == ItemRarity.Basic)
        {
            return basicColor;
        }
        if (rarity == ItemRarity.Rare)
        {
            return rareColor;
        }
        if (rarity == ItemRarity.Unique)
        {
            return uniqueColor;
        }
        if (rarity == ItemRarity.Epic)
        {
            return epicColor;
        }
        return legendaryColor;
    }

    /// <summary>
    /// Price of the level after enhancementLevel. base = StartingCost * the rarity's cost modifier;
    /// level 0 costs base * modifier, later levels (base + base * perLevelMod * level) * modifier,
    /// each through RoundDownToNearest with step 25. Example: StartingCost 100, cost modifier 2,
    /// per-level 0.5, level 2, modifier 1: 200 + 200 = 400. Non-core, non-avatar items return -1.
    /// </summary>
    public static float GetEnhancementCost(Item item, int enhancementIndex, int enhancementLevel, ItemRarity rarity, float modifier)
    {
        if (item is Core core)
        {
            float baseCost = core.Enhancements[enhancementIndex].StartingCost * GlobalSettings.Instance.CoreCostModifiers[(int)rarity];
            if (enhancementLevel == 0)
            {
                return StaticFunctions.RoundDownToNearest(baseCost * modifier, 25);
            }
            else
            {
                return StaticFunctions.RoundDownToNearest((baseCost + baseCost * (GlobalSettings.Instance.CorePerLevelMods[(int)rarity] * enhancementLevel)) * modifier, 25);
            }
        }
        else if (item is Avatar avatar)
        {
            float baseCost = avatar.Enhancements[enhancementIndex].StartingCost * GlobalSettings.Instance.AvatarCostModifiers[(int)rarity];
            if (enhancementLevel == 0)
            {
                return StaticFunctions.RoundDownToNearest(baseCost * modifier, 25);
            }
            else
            {
                return StaticFunctions.RoundDownToNearest((baseCost + baseCost * (GlobalSettings.Instance.AvatarPerLevelMods[(int)rarity] * enhancementLevel)) * modifier, 25);
            }
        }
        return -1f;
    }

    /// <summary>
    /// Font size times multiplier as a whole-number string; size 30 with 0.5 gives "15".
    /// </summary>
    public string GetFontSizeFraction(Text text, float multiplier)
    {
        return (text.fontSize * multiplier).ToString("F0");
    }

    /// <summary>
    /// Starts the coroutine below, which waits for the player load before showing the tutorial.
    /// </summary>
    public void WaitForLoadThenStartTutorial()
    {
        StartCoroutine(ProcessTutorialStart());
    }

    /// <summary>
    /// Waits frame by frame until the controller finishes loading the player, then one more frame,
    /// and opens the tutorial panel only if the tutorial is still in progress.
    /// </summary>
    IEnumerator ProcessTutorialStart()
    {
        while (!GameController.PlayerLoadComplete)
        {
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForEndOfFrame();
        if (GameController.TutorialInProgress)
        {
            TutorialPanel.SetActive(true);
        }
    }

    /// <summary>
    /// Syncs each equipped-slot button and its loadout twin with the equipped avatar. Slots of type
    /// None are cleared, made non-interactive and closed with their name and icons hidden; other
    /// slots show the equipped core, or none for index -1, with the slot's type icon. Each optional
    /// child is checked before use.
    /// </summary>
    public void UpdateSelectedCoreButtons()
    {
        if (SelectedAvatar != null)
        {

            int length = MyPlayerInfo.EquippedCoreIndexes.Count.Value;
            for (int i = 0; i < GameController.selectedCoreButtons.Length; i++)
            {

                CoreButton cb = GameController.selectedCoreButtons[i].GetComponent<CoreButton>();
                CoreButton lscb = GameController.loadoutSelectedCoreButtons[i].GetComponent<CoreButton>();
                if (SelectedAvatar.Avatar.ActionSlots[i] == CoreType.None)
                {
                    cb.CoreInstance = null;
                    lscb.CoreInstance = null;
                    cb.Interactable = false;
                    if (cb.Closed)
                    {
                        cb.Closed.SetActive(true);
                    }
                    if (cb.CoreName)
                        cb.CoreName.gameObject.SetActive(false);
                    if (cb.CoreTypeIcon)
                        cb.CoreTypeIcon.gameObject.SetActive(false);
                    if (cb.UpgradableIcon)
                        cb.UpgradableIcon.SetActive(false);
                    if (cb.MasteredIcon)
                        cb.MasteredIcon.SetActive(false);

                    if (lscb.Closed)
                    {
                        lscb.Closed.SetActive(true);
                    }
                    if (lscb.CoreName)
                        lscb.CoreName.gameObject.SetActive(false);
                    if (lscb.CoreTypeIcon)
                        lscb.CoreTypeIcon.gameObject.SetActive(false);
                    if (lscb.UpgradableIcon)
                        lscb.UpgradableIcon.SetActive(false);
                    if (lscb.MasteredIcon)
                        lscb.MasteredIcon.SetActive(false);

                }
                else
                {
                    if (MyPlayerInfo.EquippedCoreIndexes[i].Value == -1)
                    {
                        cb.CoreInstance = null;
                        lscb.CoreInstance = null;
                    }
                    else
                    {
                        cb.CoreInstance = MyPlayerInfo.AvailableCores[MyPlayerInfo.EquippedCoreIndexes[i].Value].Value;
                        lscb.CoreInstance = MyPlayerInfo.AvailableCores[MyPlayerInfo.EquippedCoreIndexes[i].Value].Value;
                    }
                    cb.Interactable = true;
                    if (cb.Closed)
                    {
                        cb.Closed.SetActive(false);
                    }
                    if (cb.CoreName)
                        cb.CoreName.gameObject.SetActive(true);
                    if (cb.CoreTypeIcon)
                    {
                        cb.CoreTypeIcon.gameObject.SetActive(true);
                        cb.CoreTypeIcon.sprite = GameController.GetSlotTypeIcon(SelectedAvatar.Avatar, i);
                    }

                    if (lscb.Closed)
                    {
                        lscb.Closed.SetActive(false);
                    }
                    if (lscb.CoreName)
                        lscb.CoreName.gameObject.SetActive(true);
                    if (lscb.CoreTypeIcon)
                    {
                        lscb.CoreTypeIcon.gameObject.SetActive(true);
                        lscb.CoreTypeIcon.sprite = GameController.GetSlotTypeIcon(SelectedAvatar.Avatar, i);
                    }
                }
            }
        }
    }

    /// <summary>
    /// While the core picker is open, marks each listed button equipped if any of the avatar's
    /// slots holds its instance and sets icons from the cheapest unfinished enhancement at stored
    /// levels. With none unfinished the cost stays infinite, which shows the mastered icon outside
    /// brawl mode and always fails the credit test.
    /// </summary>
    public void UpdateCoreButtons()
    {
        if (CoreSelection.gameObject.activeSelf)
        {
            foreach (CoreButton cb in CoreButtons)
            {
                bool isEquipped = false;

                for (int i = 0; i < SelectedAvatar.Avatar.ActionSlots.Length; i++)
                {
                    if (GameController.EquippedCoreInstances[i] == cb.CoreInstance)
                    {
                        isEquipped = true;
                    }
                }

                if (cb.Equipped)
                {
                    cb.Equipped.SetActive(isEquipped);
                }

                if (cb.UpgradableIcon)
                {
                    if (cb.CoreInstance == null)
                    {
                        cb.UpgradableIcon.SetActive(false);
                        continue;
                    }
                    float cheapestCost = Mathf.Infinity;
                    CoreInstance coreInstance = cb.CoreInstance;
                    if (coreInstance != null)
                    {
                        Core core = coreInstance.Core;
                        for (int i = 0; i < 3; i++)
                        {
                            if (coreInstance.GetEnhancementLevel(i) != coreInstance.Core.Enhancements[i].NumOfLevels)
                            {
                                float cost = GetEnhancementCost(coreInstance.Core, i, coreInstance.GetEnhancementLevel(i), coreInstance.Rarity, StaticFunctions.GetCostModifier(coreInstance));
                                if (cheapestCost > cost)
                                {
                                    cheapestCost = cost;
                                }
                            }
                        }
                        if (cb.MasteredIcon)
                        {
                            if (cheapestCost == Mathf.Infinity && !GameController.BrawlMode)
                            {
                                cb.MasteredIcon.SetActive(true);
                            }
                            else
                            {
                                cb.MasteredIcon.SetActive(false);
                            }
                        }
                        // The upgradable icon shows when the cheapest next level fits in the
                        // player's credits.
                        cb.UpgradableIcon.SetActive(cheapestCost <= GameController.MyPlayerInfo.Credits.Value);
                    }
                    else
                    {
                        cb.UpgradableIcon.SetActive(false);
                    }
                }
            }
        }
        // The meters are redrawn even when the picker is closed.
        RefreshCoreEnhancementMeters();
    }

    /// <summary>
    /// Avatar counterpart of UpdateCoreButtons: the equipped marker follows the controller's
    /// selected avatar, and the mastered icon is not gated by brawl mode.
    /// </summary>
    public void UpdateAvatarButtons()
    {
        if (AvatarSelection.gameObject.activeSelf)
        {
            foreach (AvatarButton ab in AvatarButtons)
            {
                if (ab.Equipped)
                {
                    ab.Equipped.SetActive(ab.AvatarInstance == GameController.SelectedAvatar);
                }

                if (ab.UpgradableIcon)
                {
                    float cheapestCost = Mathf.Infinity;
                    AvatarInstance avatarInstance = ab.AvatarInstance;
                    if (avatarInstance != null)
                    {
                        Avatar avatar = avatarInstance.Avatar;
                        for (int i = 0; i < 3; i++)
                        {
                            if (avatarInstance.EnhancementLevels[i].Value != avatarInstance.Avatar.Enhancements[i].NumOfLevels)
                            {
                                float cost = GetEnhancementCost(avatarInstance.Avatar, i, avatarInstance.EnhancementLevels[i].Value, avatarInstance.Rarity, StaticFunctions.GetCostModifier(avatarInstance));
                                if (cheapestCost > cost)
                                {
                                    cheapestCost = cost;
                                }
                            }
                        }
                        if (ab.MasteredIcon)
                        {
                            if (cheapestCost == Mathf.Infinity)
                            {
                                ab.MasteredIcon.SetActive(true);
                            }
                            else
                            {
                                ab.MasteredIcon.SetActive(false);
                            }
                        }
                        ab.UpgradableIcon.SetActive(cheapestCost <= GameController.MyPlayerInfo.Credits.Value);
                    }
                }
            }
        }
        RefreshAvatarEnhancementMeters();
        // Both avatar buttons are pointed at the equipped avatar on every call, picker open or
        // not.
        GameController.AvatarButton.AvatarInstance = SelectedAvatar;
        LoadoutAvatarButton.AvatarInstance = SelectedAvatar;
    }

    /// <summary>
    /// Shows the chat tip after one second and fades it out four seconds later; has to be run with
    /// StartCoroutine.
    /// </summary>
    public IEnumerator DisplayChatTip()
    {
        yield return new WaitForSeconds(1f);
        ActivatePanel(ChatTipPanel, 1f);
        yield return new WaitForSeconds(4f);
        DeactivatePanel(ChatTipPanel, 0f);
    }

    /// <summary>
    /// The options and achievements windows belong to MasterCanvas; these four methods only forward
    /// to it.
    /// </summary>
    public void OpenOptions()
    {
        MasterCanvas.Instance.OpenOptions();
    }

    public void CloseOptions()
    {
        MasterCanvas.Instance.CloseOptions();
    }

    public void OpenAchievements()
    {
        MasterCanvas.Instance.OpenAchievements();
    }

    public void CloseAchievements()
    {
        MasterCanvas.Instance.CloseAchievements();
    }

    /// <summary>
    /// Enables the loadout scene and panel, hides the main menu and rebuilds the preview model.
    /// </summary>
    public void ShowLoadoutMenu()
    {
        TanxContext.loadoutScene.SetActive(true);
        MainMenuPanel.SetActive(false);
        LoadoutPanel.SetActive(true);
        RefreshLoadoutModel();
    }

    /// <summary>
    /// Replaces the preview models in the loadout and main-menu holders with fresh stripped copies
    /// of the player's avatar prefab at zero local position and rotation, on the layer named by the
    /// game id. The loadout holder is found by name under the loadout scene the first time.
    /// </summary>
    public void RefreshLoadoutModel()
    {
        if (!LoadoutModelHolder)
        {
            LoadoutModelHolder = TanxContext.loadoutScene.transform.Find("Model Position");
        }
        // Old models are destroyed at the end of the frame, after the new ones are added, so both
        // exist briefly.
        for (int i = 0; i < LoadoutModelHolder.childCount; i++)
        {
            Destroy(LoadoutModelHolder.GetChild(i).gameObject);
        }
        for (int i = 0; i < MMLoadoutModelHolder.childCount; i++)
        {
            Destroy(MMLoadoutModelHolder.GetChild(i).gameObject);
        }
        GameObject go = Instantiate(AvatarPrefabHolder.instance.GetStrippedAvatarPrefab(MyPlayerInfo.AvatarInstance), LoadoutModelHolder);
        TanxContext.SetLayerRecursively(go, LayerMask.NameToLayer(TanxContext.GameId.ToString()));
        go.transform.localRotation = Quaternion.Euler(Vector3.zero);
        go.transform.localPosition = Vector3.zero;

        GameObject mmgo = Instantiate(AvatarPrefabHolder.instance.GetStrippedAvatarPrefab(MyPlayerInfo.AvatarInstance), MMLoadoutModelHolder);
        TanxContext.SetLayerRecursively(mmgo, LayerMask.NameToLayer(TanxContext.GameId.ToString()));
        mmgo.transform.localRotation = Quaternion.Euler(Vector3.zero);
        mmgo.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Closes the loadout view, tells UpgradeTracker both picker menus are closed and hides the
    /// store panel at once.
    /// </summary>
    public void CloseAllMenus()
    {
        CloseLoadoutMenu();
        UpgradeTracker.CloseAvatarMenu();
        UpgradeTracker.CloseCoreMenu();
        DeactivateImmediate(StorePanel);
    }

    /// <summary>
    /// Hides the loadout scene and panel and brings the main menu back.
    /// </summary>
    public void CloseLoadoutMenu()
    {
        TanxContext.loadoutScene.SetActive(false);
        MainMenuPanel.SetActive(true);
        LoadoutPanel.SetActive(false);
    }

    /// <summary>
    /// Accepting only closes the loadout menu.
    /// </summary>
    public void AcceptLoadout()
    {
        CloseLoadoutMenu();
    }

    /// <summary>
    /// Names the set at LastUnlockedMap[0] as the target and warns about the one at
    /// LastUnlockedMap[0] + 1, which UpdateProgressViewer shows as current. Example: stored 1 shows
    /// set 2 now and set 1 as the target.
    /// </summary>
    public void ShowReduceDifficultyWindow()
    {
        reduceDifficultyWindow.SetActive(true);
        this.reduceDifficultyText.text = "Are you sure you want to set this profile's difficulty to <size=23><color=#49FF46FF>" + GlobalSettings.Instance.difficultySets[MyPlayerInfo.LastUnlockedMap[0].Value].difficultyName + "</color>?</size>";
        this.reduceDifficultyWarning.text = "Reducing difficulty is permenate. You will no longer be able to play on " + GlobalSettings.Instance.difficultySets[MyPlayerInfo.LastUnlockedMap[0].Value + 1].difficultyName.ToUpper() + " on this profile.";
    }

    /// <summary>
    /// Steps the stored difficulty down by one, sets currentDifficulty to stored + 1 to match the
    /// display offset, saves, redraws the progress text and closes the window. Example: stored 1
    /// becomes 0 and currentDifficulty becomes 1.
    /// </summary>
    public void ReduceDifficulty()
    {
        MyPlayerInfo.LastUnlockedMap[0].Value--;
        TanxContext.currentDifficulty.Value = MyPlayerInfo.LastUnlockedMap[0].Value + 1;
        GameController.SavePlayer();
        UpdateProgressViewer();
        reduceDifficultyWindow.SetActive(false);
    }

    /// <summary>
    /// Shows the send panel and initialises it on every opening.
    /// </summary>
    public void OpenSendPanel()
    {
        sendPanel.gameObject.SetActive(true);
        sendPanel.InitializeSendPanel();
    }
}
