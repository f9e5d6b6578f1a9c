/*
 * Runs the start menu. On Start it adds click and hover sounds to the buttons, hooks the quit
 * button and fills the difficulty dropdown, then either opens the new-profile window (no saves) or
 * shows the current save. The profile methods share tanxContext.playerSaves and selectedSaveIndex,
 * and each change of selection also writes selectedSaveIndex to PlayerPrefs under
 * "SelectedSaveIndex". The profile list under profileHolder is rebuilt by destroying its children,
 * waiting for the end of the frame, then creating one ProfileObj per save. Update turns the
 * create, cancel and new-profile buttons on or off each frame, and the remaining methods forward
 * to MasterCanvas or show and hide panels.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;
using PELDADOR.Networking2;

public class TanxScreenStart : MonoBehaviour
{
    public CanvasRenderer CanvasRenderer;
    
    public Button PlaySingle;

    public Button PlaySingleEndless;

    public Button HostCampaign;
    
    public Button HostBrawl;
    
    public Button HostEndless;
    
    public InputField BrawlCreditsInput;

    public InputField IPAddress;
    
    public Button Connect;

    public Text ConnectingText;

    public GameObject ConnectingPanel;
   
    public Button ExitGame;

    public Button DisconnectButton;
    
    public Button MultiplayerBtn;
    
    public Button TutorialBtn;
    
    public InputField NameField;

    public GameObject profileSelector;

    /// <summary>
    /// After a refresh, child i of this holder shows playerSaves[i], and DeleteProfile uses a
    /// child's position as the list index.
    /// </summary>
    public Transform profileHolder;

    /// <summary>
    /// Its ProfileObj component's PlayerSave is the save shown as the current profile, or null when
    /// none is set.
    /// </summary>
    public GameObject currentProfileWindow; 

    public GameObject createNewProfileWindow;
    public Button createNewCancelBtn; 
    public Button createNewCreateBtn;
    public Button createNewProfileBtn;
    public InputField profileNameInput;
    public Dropdown difficultyDropdown;
    public Toggle hardcoreToggle;

    public GameObject hardcoreWarningWindow;

    public GameObject deleteProfileWindow;
    /// <summary>
    /// Shows the save that DeleteProfile will remove once the delete window is confirmed.
    /// </summary>
    public ProfileObj deleteProfileObj;

    public TanxContext tanxContext;

    public GameObject ErrorPopup;

    public Button ErrorPopupCloseBtn;

    public Text ErrorText;

    public Text VersionInfo;

    bool toggled = false;


    void Start()
    {
        VersionInfo.text = "v" + Application.version;

        // With no saves, the new-profile window opens and Update keeps its cancel button disabled
        // until a save exists.
        if (tanxContext.playerSaves.Count == 0)
        {
            OpenNewProfile();
            currentProfileWindow.GetComponent<ProfileObj>().PlayerSave = null;
        }
        else
        {
            currentProfileWindow.GetComponent<ProfileObj>().PlayerSave = tanxContext.CurrentSave;
        }

        // Passing true includes inactive children, so buttons in hidden windows also get sounds;
        // buttons that are not interactable at this point get none, even if they are enabled
        // later.
        foreach (var button in GetComponentsInChildren<Button>(true))
        {
            if (button.interactable)
            {
                button.onClick.AddListener(() => { GUISoundPlayer.Instance.PlayClickSound(); });

                EventTrigger trigger = button.gameObject.AddComponent<EventTrigger>();
                EventTrigger.Entry entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.PointerEnter;
                entry.callback.AddListener((eventData) => { GUISoundPlayer.Instance.PlayMouseOverSound(); });
                trigger.triggers.Add(entry);
            }
        }

        // In camera-space rendering this puts the canvas 3 units in front of its camera.
        GetComponent<Canvas>().planeDistance = 3;

        ExitGame.onClick.AddListener(
            () => {
                Application.Quit();
            }
        );

        // Options follow the order of difficultySets, so dropdown value i stands for
        // difficultySets[i]. For example, a set named Normal with enemyHealthMod 1.5 and
        // enemyDamageMod 0.75 is labelled "Normal (150% Health / 75% Dmg)", with the bracket drawn
        // at size 10.
        difficultyDropdown.ClearOptions();
        var options = new List<Dropdown.OptionData>();

        foreach (var set in GlobalSettings.Instance.difficultySets)
        {
            var option = new Dropdown.OptionData();
            option.text = set.difficultyName + "<size=10> (" + set.enemyHealthMod * 100f + "% Health / " + set.enemyDamageMod * 100f + "% Dmg)</size>";

            options.Add(option);
        }

        difficultyDropdown.AddOptions(options);
    }

    private void Update()
    {
        // Checked every frame while the window is open, so the buttons follow typing and the save
        // count without event hooks. A name of spaces only still counts as non-empty.
        if (createNewProfileWindow.activeSelf)
        {
            createNewCreateBtn.interactable = !string.IsNullOrEmpty(profileNameInput.text);
        
            // can only cancel if at least 1 profile exists
            createNewCancelBtn.interactable = tanxContext.playerSaves.Count > 0;
        }

        if (profileSelector.activeSelf)
        {
            // can only create new profile if less than 10 profiles exist
            createNewProfileBtn.interactable = tanxContext.playerSaves.Count < 10;
        }
    }

    public void OpenOptions()
    {
        MasterCanvas.Instance.OpenOptions();
    }

    public void CloseOptions()
    {
        MasterCanvas.Instance.CloseOptions();
    }

    public void OpenNewProfile()
    {
        if (profileSelector.activeSelf)
        {
            profileSelector.SetActive(false);
        }

        profileNameInput.text = "";
        createNewProfileWindow.SetActive(true);
    }

    /// <summary>
    /// Confirmation takes two steps. With hardcore on, the first call only opens the warning and
    /// returns, and a call made while the warning is showing goes on to create the save.
    /// </summary>
    public void CreateNewProfile()
    {
        if (hardcoreToggle.isOn && !hardcoreWarningWindow.activeSelf)
        {
            hardcoreWarningWindow.SetActive(true);
            return;
        }

        // The difficulty passed is the dropdown index minus one, so the first option gives -1.
        PlayerSave.CreateNewSave(tanxContext, profileNameInput.text, difficultyDropdown.value - 1, hardcoreToggle.isOn);
        
        CloseNewProfile();

        if (profileSelector.activeSelf)
        {
            CloseProfiles();
        }

        // The last entry of playerSaves is taken as the new save and becomes both the shown
        // profile and the stored selection.
        currentProfileWindow.GetComponent<ProfileObj>().PlayerSave = tanxContext.playerSaves[tanxContext.playerSaves.Count - 1];
        tanxContext.selectedSaveIndex = tanxContext.playerSaves[tanxContext.playerSaves.Count - 1].SaveIndex;
        PlayerPrefs.SetInt("SelectedSaveIndex", tanxContext.playerSaves[tanxContext.playerSaves.Count - 1].SaveIndex);

        // Reset so the next new profile starts as non-hardcore.
        hardcoreToggle.isOn = false;
    }

    public void OpenDeleteProfile()
    {
        deleteProfileWindow.SetActive(true);
        // The save is found by SaveIndex rather than by list position, and the result is null if
        // no save matches.
        deleteProfileObj.PlayerSave = tanxContext.playerSaves.Where(ps => ps.SaveIndex == tanxContext.selectedSaveIndex).FirstOrDefault();

    }

    public void CloseDeleteProfile()
    {
        deleteProfileWindow.SetActive(false);
    }


    /// <summary>
    /// Finds the list position of the selected save by scanning the holder's children. If no child
    /// matches, deleteIndex stays 0.
    /// </summary>
    public void DeleteProfile()
    {
        // get delete index
        int deleteIndex = 0;
        for (int i = 0; i < profileHolder.childCount; i++)
        {
            if (profileHolder.GetChild(i).GetComponent<ProfileObj>().PlayerSave.SaveIndex == tanxContext.selectedSaveIndex)
            {
                deleteIndex = i;
                break;
            }
        }

        PlayerSave.DeleteSaveFile(tanxContext, tanxContext.selectedSaveIndex);

        // Tested before the RemoveAt below, so a count of 1 means the save being deleted is the
        // only one.
        if (tanxContext.playerSaves.Count == 1)
        {
            OpenNewProfile();
        }
        else
        {
            // if first profile deleted, go to next profile
            if (deleteIndex == 0)
            {
                tanxContext.selectedSaveIndex = profileHolder.GetChild(1).GetComponent<ProfileObj>().PlayerSave.SaveIndex;
                PlayerPrefs.SetInt("SelectedSaveIndex", tanxContext.selectedSaveIndex);
                profileHolder.GetChild(1).GetComponent<Button>().Select();
            }
            else
            {
                tanxContext.selectedSaveIndex = profileHolder.GetChild(0).GetComponent<ProfileObj>().PlayerSave.SaveIndex;
                PlayerPrefs.SetInt("SelectedSaveIndex", tanxContext.selectedSaveIndex);
                profileHolder.GetChild(0).GetComponent<Button>().Select();
            }
        }

        // The same position is removed from both the list and the holder, and the coroutine then
        // rebuilds the entries after the end of the frame.
        tanxContext.playerSaves.RemoveAt(deleteIndex);
        Destroy(profileHolder.GetChild(deleteIndex).gameObject);

        CloseDeleteProfile();

        StartCoroutine(ExecuteRefreshProfileObjs());
    }

    public void CloseNewProfile()
    {
        createNewProfileWindow.SetActive(false);
        hardcoreWarningWindow.SetActive(false);
        StartCoroutine(ExecuteRefreshProfileObjs());
    }

    public void OpenProfiles()
    {
        profileSelector.SetActive(true);
        StartCoroutine(ExecuteRefreshProfileObjs());
    }

    /// <summary>
    /// Destroy is deferred until after the current Update loop, so childCount stays fixed while
    /// this loop runs. Waiting for the end of the frame lets the old entries go before
    /// RefreshProfileObjs adds new ones, so the two sets never mix.
    /// </summary>
    public IEnumerator ExecuteRefreshProfileObjs()
    {
        for (int i = 0; i < profileHolder.childCount; i++)
        {
            Destroy(profileHolder.GetChild(i).gameObject);
        }

        yield return new WaitForEndOfFrame();
        
        RefreshProfileObjs();
    }

    public void RefreshProfileObjs()
    {
        for (int i = 0; i < tanxContext.playerSaves.Count; i++)
        {
            // Copies the loop variable so that each click handler captures its own index; a
            // for-loop variable is shared by all iterations.
            int index = i;
            GameObject go = Instantiate(tanxContext.profileObjPrefab, profileHolder);
            ProfileObj po = go.GetComponent<ProfileObj>();

            // The label uses list position, not SaveIndex, so after the first of three saves is
            // deleted the rest read Profile 1 and Profile 2.
            po.profileName.text = "Profile " + (index + 1);

            po.PlayerSave = tanxContext.playerSaves[index];

            go.GetComponent<Button>().onClick.AddListener(() => {
                // Reads playerSaves[index] when the button is clicked, so the list must not shrink
                // without a refresh.
                tanxContext.selectedSaveIndex = tanxContext.playerSaves[index].SaveIndex;
                PlayerPrefs.SetInt("SelectedSaveIndex", tanxContext.selectedSaveIndex);
            });

            // hilight current save
            if (tanxContext.selectedSaveIndex == po.PlayerSave.SaveIndex)
            {
                go.GetComponent<Button>().Select();
            }
        }
    }

    public void CloseProfiles()
    {
        profileSelector.SetActive(false);
        // The shown profile is looked up by selectedSaveIndex and becomes null if no save matches.
        currentProfileWindow.GetComponent<ProfileObj>().PlayerSave = tanxContext.playerSaves.Where(ps => ps.SaveIndex == tanxContext.selectedSaveIndex).FirstOrDefault();
    }


    public void OpenAchievements()
    {
        MasterCanvas.Instance.OpenAchievements();
    }

    public void CloseAchievements()
    {
        MasterCanvas.Instance.CloseAchievements();
    }

    public void UpdatePlayerName()
    {
        // An empty name field is stored as "Player".
        string currentPlayerName = "Player";

        if (!string.IsNullOrEmpty(NameField.text))
        {
            currentPlayerName = NameField.text;
        }

        PlayerPrefs.SetString("PlayerName", currentPlayerName);
    }

    public void ShowConnectingPanel()
    {
        ConnectingPanel.SetActive(true);

        StartCoroutine(ProcessConnectingText());
    }

    /// <summary>
    /// Cycles through zero to three dots, one second each on scaled time. The panel is checked only
    /// once per four-second cycle, so the text can keep changing for up to four seconds after the
    /// panel is hidden.
    /// </summary>
    IEnumerator ProcessConnectingText()
    {
        while (ConnectingPanel.activeSelf)
        {
            ConnectingText.text = "Connecting";
            yield return new WaitForSeconds(1f);

            ConnectingText.text = "Connecting.";
            yield return new WaitForSeconds(1f);

            ConnectingText.text = "Connecting..";
            yield return new WaitForSeconds(1f);

            ConnectingText.text = "Connecting...";
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Unlike ExecuteActivatePanel, this sets alpha to full at once with no fade.
    /// </summary>
    public void ActivatePanel(CanvasGroup cg)
    {
        cg.gameObject.SetActive(true);
        cg.alpha = 1;
    }

    public void ActivatePanel(GameObject panel)
    {
        panel.SetActive(true);
    }

    /// <summary>
    /// Fades in by 0.05 every 0.02 seconds, about 20 steps or 0.4 seconds from zero. The group
    /// accepts input and raycasts only once alpha reaches 1.
    /// </summary>
    private IEnumerator ExecuteActivatePanel(CanvasGroup cg)
    {
        if (!cg.gameObject.activeSelf)
        {
            cg.gameObject.SetActive(true);
        }

        while (cg.alpha < 1)
        {
            cg.alpha += 0.05f;
            yield return new WaitForSeconds(0.02f);
        }

        cg.interactable = true;
        cg.blocksRaycasts = true;
    }


    /// <summary>
    /// Deactivates at once and leaves alpha unchanged.
    /// </summary>
    public void DeactivatePanel(CanvasGroup cg)
    {
        cg.gameObject.SetActive(false);
    }

    public void DeactivatePanel(GameObject panel)
    {
        panel.SetActive(false);
    }

    /// <summary>
    /// Input and raycasts are blocked first so the fading panel takes no clicks; the object stays
    /// active once alpha reaches 0.
    /// </summary>
    private IEnumerator ExecuteDeactivatePanel(CanvasGroup cg)
    {
        cg.interactable = false;
        cg.blocksRaycasts = false;

        while (cg.alpha > 0)
        {
            cg.alpha -= 0.05f;
            yield return new WaitForSeconds(0.02f);
        }
    }
}
