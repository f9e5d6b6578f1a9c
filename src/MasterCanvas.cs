/*
 * Drives the options, achievements, item and error-popup UI on one canvas. Volume settings live in
 * PlayerPrefs, are shown on four sliders and pushed to the shared audio mixer; Start seeds default
 * volumes, then loads the sliders and the key bindings. Rebinding works as a small state machine:
 * StartWaitingForKeybindInput records a slot and raises WaitingForBindInput, Update or OnGUI
 * catches the next key or mouse button, and ChangeKeyBinding writes it into
 * GameInput.DefaultInputSets[0] and the slot's KeybindHolder, then saves all eight bindings. Slots
 * are indexed 0–3 for Up, Down, Left and Right, and 4–7 for the four fire keys.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MasterCanvas : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so it stays null until this component's Start has run; each later Start
    /// overwrites it.
    /// </summary>
    public static MasterCanvas Instance = null;

    public GameObject OptionsPanel;
    public Slider MasterSlider;
    public Slider SfxSlider;
    public Slider MusicSlider;
    public Slider VoiceSlider;

    /// <summary>
    /// Expected to hold eight buttons in slot order (0–3 directions, 4–7 fire keys); each is found
    /// under a parent whose first child holds the action's label Text.
    /// </summary>
    public UIButtonExtended[] BindingButtons;
    /// <summary>
    /// Slot that the next captured key is written to; set by StartWaitingForKeybindInput and read
    /// by the single-argument ChangeKeyBinding.
    /// </summary>
    public int SelectedKeybindIndex = 0;
    /// <summary>
    /// True while the select-key panel waits for input; ChangeKeyBinding clears it, and so does
    /// Escape in OnGUI.
    /// </summary>
    public bool WaitingForBindInput = false;
    public GameObject SelectKeyPanel;
    public Text SelectKeyText;

    public GameObject ControlsPanel;
    public GameObject VolumePanel;
    public Image ControlsHighlight;
    public Image VolumeHighlight;

    [Space]
    public GameObject achievementPanel;
    public Transform achievementHolder;
    public GameObject achievementObjPrefab;

    public Text achievementProgressText;

    [Space]
    public ItemReceivedPanel itemReceivedPanel;

    [Header("Error Popups")]
    public GameObject errorPopup;
    public Text errorText;
    public Button errorCloseBtn;
    
    private void Start()
    {
        Instance = this;

        // Each volume key is seeded with 20 on first run; SendSettingsToMixer maps a slider value
        // of 20 to 0 on the mixer.
        if (!PlayerPrefs.HasKey("masterVol"))
        {
            PlayerPrefs.SetFloat("masterVol", 20);
        }
        if (!PlayerPrefs.HasKey("musicVol"))
        {
            PlayerPrefs.SetFloat("musicVol", 20);
        }
        if (!PlayerPrefs.HasKey("sfxVol"))
        {
            PlayerPrefs.SetFloat("sfxVol", 20);
        }
        if (!PlayerPrefs.HasKey("voiceVol"))
        {
            PlayerPrefs.SetFloat("voiceVol", 20);
        }

        // Sliders are filled and sent to the mixer first; saved bindings then replace whatever
        // GameInput.DefaultInputSets[0] held.
        UpdateVolumeSliders();
        UpdateKeyBindings();
    }

    private void Update()
    {
        // While the options panel is open, slider values reach the mixer every frame, so changes
        // are heard at once; they are written to PlayerPrefs only by CloseOptions.
        if(OptionsPanel.activeSelf)
        {
            SendSettingsToMixer();
        }
        if (WaitingForBindInput)
        {
            // Left Shift and Mouse0–Mouse6 are polled through Input here; other keys come from GUI
            // key events in OnGUI.
            if (Input.GetKeyDown(KeyCode.LeftShift))
            {
                ChangeKeyBinding(KeyCode.LeftShift);
                StartCoroutine(WaitThenExitBinding());
            }
            // Only the first mouse button found pressed this frame is bound, checked from Mouse0
            // upward.
            if (Input.GetKeyDown(KeyCode.Mouse0))
            {
                ChangeKeyBinding(KeyCode.Mouse0);
                StartCoroutine(WaitThenExitBinding());
            }
            else if (Input.GetKeyDown(KeyCode.Mouse1))
            {
                ChangeKeyBinding(KeyCode.Mouse1);
                StartCoroutine(WaitThenExitBinding());
            }
            else if (Input.GetKeyDown(KeyCode.Mouse2))
            {
                ChangeKeyBinding(KeyCode.Mouse2);
                StartCoroutine(WaitThenExitBinding());
            }
            else if (Input.GetKeyDown(KeyCode.Mouse3))
            {
                ChangeKeyBinding(KeyCode.Mouse3);
                StartCoroutine(WaitThenExitBinding());
            }
            else if (Input.GetKeyDown(KeyCode.Mouse4))
            {
                ChangeKeyBinding(KeyCode.Mouse4);
                StartCoroutine(WaitThenExitBinding());
            }
            else if (Input.GetKeyDown(KeyCode.Mouse5))
            {
                ChangeKeyBinding(KeyCode.Mouse5);
                StartCoroutine(WaitThenExitBinding());
            }
            else if (Input.GetKeyDown(KeyCode.Mouse6))
            {
                ChangeKeyBinding(KeyCode.Mouse6);
                StartCoroutine(WaitThenExitBinding());
            }
        }
    }

    private void OnGUI()
    {
        if (WaitingForBindInput)
        {
            // Keyboard keys arrive as GUI KeyDown events; Escape cancels capture and hides the
            // panel without changing the current binding.
            Event e = Event.current;
            if (e.type == EventType.KeyDown)
            {
                if (e.keyCode == KeyCode.Escape)
                {
                    this.WaitingForBindInput = false;
                    this.SelectKeyPanel.SetActive(false);
                }
                else
                {
                    ChangeKeyBinding(e.keyCode);
                    StartCoroutine(WaitThenExitBinding());
                }
            }
        }
    }

    /// <summary>
    /// Hides the select-key panel at the end of the current frame rather than at once; the binding
    /// is already stored when this starts.
    /// </summary>
    IEnumerator WaitThenExitBinding ()
    {
        yield return new WaitForEndOfFrame();
        SelectKeyPanel.SetActive(false);
    }

    /// <summary>
    /// Panel and highlight are switched together, so only one tab shows as selected;
    /// ShowVolumePanel mirrors this.
    /// </summary>
    public void ShowControlsPanel ()
    {
        VolumePanel.SetActive(false);
        ControlsPanel.SetActive(true);
        VolumeHighlight.enabled = false;
        ControlsHighlight.enabled = true;
    }
    
    public void ShowVolumePanel()
    {
        ControlsPanel.SetActive(false);
        VolumePanel.SetActive(true);
        ControlsHighlight.enabled = false;
        VolumeHighlight.enabled = true;
    }

    public void OpenOptions ()
    {
        OptionsPanel.SetActive(true);
    }

    /// <summary>
    /// Persists the slider values; the mixer already received them from Update, so nothing is
    /// resent here.
    /// </summary>
    public void CloseOptions()
    {
        PlayerPrefs.SetFloat("masterVol", this.MasterSlider.value);
        PlayerPrefs.SetFloat("musicVol", this.MusicSlider.value);
        PlayerPrefs.SetFloat("sfxVol", this.SfxSlider.value);
        PlayerPrefs.SetFloat("voiceVol", this.VoiceSlider.value);
        OptionsPanel.SetActive(false);
    }

    /// <summary>
    /// Listeners are cleared before adding, so repeated popups do not stack close handlers; the
    /// button then only hides the popup.
    /// </summary>
    public void ShowPopupWithClose(string message)
    {
        ShowErrorPopup(message);
        errorCloseBtn.onClick.RemoveAllListeners();
        errorCloseBtn.onClick.AddListener(() => { CloseErrorPopup(); });
    }

    /// <summary>
    /// Sets the text and shows the popup without touching the close button, so any listeners it
    /// already has stay in place.
    /// </summary>
    public void ShowErrorPopup(string errorMessage)
    {
        errorText.text = errorMessage;
        errorPopup.SetActive(true);
    }


    /// <summary>
    /// Also strips the close button's listeners, so the next ShowPopupWithClose starts from an
    /// empty handler list.
    /// </summary>
    public void CloseErrorPopup()
    {
        errorPopup.SetActive(false);
        errorCloseBtn.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// On first open the holder is empty and one prefab is created per achievement; later opens
    /// reuse the existing children by index, which relies on the child count matching the
    /// achievement count.
    /// </summary>
    public void OpenAchievements()
    {
        achievementPanel.SetActive(true);
        // Both counts are floats so the percentage below uses float division.
        float amt = AchievementHolder.instance.achievements.Length;
        float amtUnlocked = 0;
        bool instantiate = achievementHolder.childCount == 0;
        int childI = 0;
        foreach (var set in AchievementHolder.instance.achievements)
        {
            AchievementObj obj;
            if (instantiate)
            {
                GameObject o = Instantiate(achievementObjPrefab, achievementHolder);
                obj = o.GetComponent<AchievementObj>();
            }
            else
            {
                GameObject o = achievementHolder.GetChild(childI).gameObject;
                obj = o.GetComponent<AchievementObj>();
            }
            obj.Achievement = set.achievement;
            // Unlock state is looked up in SteamStatsAndAchievements by the achievement's string
            // name.
            if(SteamStatsAndAchievements.Instance.GetAchievement_T(set.achievement.ToString()).m_bAchieved)
            {
                amtUnlocked++;
            }
            childI++;
        }

        // Example: 3 of 12 unlocked gives "3/12 Completed (25%)"; F0 rounds the percentage to a
        // whole number.
        achievementProgressText.text = amtUnlocked + "/" + amt + " Completed (" + ((amtUnlocked / amt) * 100).ToString("F0") + "%)";
    }

    public void CloseAchievements()
    {
        achievementPanel.SetActive(false);
    }

    /// <summary>
    /// Pushes the loaded values to the mixer immediately, so sound matches the saved settings
    /// before the options panel is ever opened.
    /// </summary>
    public void UpdateVolumeSliders ()
    {
        this.MasterSlider.value = PlayerPrefs.GetFloat("masterVol");
        this.MusicSlider.value = PlayerPrefs.GetFloat("musicVol");
        this.SfxSlider.value = PlayerPrefs.GetFloat("sfxVol");
        this.VoiceSlider.value = PlayerPrefs.GetFloat("voiceVol");
        SendSettingsToMixer();
    }

    /// <summary>
    /// Each slider value minus 20 is sent as the mixer parameter of the same name as its
    /// PlayerPrefs key. Example: 20 → 0, 5 → -15, 0 → -100.
    /// </summary>
    public void SendSettingsToMixer()
    {
        float masterVol = this.MasterSlider.value - 20f;
        float musicVol = this.MusicSlider.value - 20f;
        float sfxVol = this.SfxSlider.value - 20f;
        float voiceVol = this.VoiceSlider.value - 20f;

        // A slider at 0 would otherwise send -20; -100 is sent instead.
        if (this.MasterSlider.value == 0)
            masterVol = -100f;
        if (this.MusicSlider.value == 0)
            musicVol = -100f;
        if (this.SfxSlider.value == 0)
            sfxVol = -100f;
        if (this.VoiceSlider.value == 0)
            voiceVol = -100f;
        
        AudioClipHolder.instance.Mixer.SetFloat("masterVol", masterVol);
        AudioClipHolder.instance.Mixer.SetFloat("musicVol", musicVol);
        AudioClipHolder.instance.Mixer.SetFloat("sfxVol", sfxVol);
        AudioClipHolder.instance.Mixer.SetFloat("voiceVol", voiceVol);
    }

    /// <summary>
    /// Writes keyCode into slot keyIndex: 0 Up, 1 Down, 2 Left, 3 Right, and 4–7 into
    /// FireKeys[keyIndex - 4], e.g. 6 → FireKeys[2]. Every call ends capture, updates the slot's
    /// button and saves all bindings, including when CheckForDuplicateBinding clears a slot to
    /// None.
    /// </summary>
    public void ChangeKeyBinding(int keyIndex, KeyCode keyCode)
    {
        WaitingForBindInput = false;
        if (keyIndex == 0)
        {
            GameInput.DefaultInputSets[0].Up = keyCode;
        }
        else if (keyIndex == 1)
        {
            GameInput.DefaultInputSets[0].Down = keyCode;
        }
        else if (keyIndex == 2)
        {
            GameInput.DefaultInputSets[0].Left = keyCode;
        }
        else if (keyIndex == 3)
        {
            GameInput.DefaultInputSets[0].Right = keyCode;
        }
        else
        {
            GameInput.DefaultInputSets[0].FireKeys[keyIndex-4] = keyCode;
        }
        // This lookup needs the KeybindHolder on the button object itself.
        BindingButtons[keyIndex].GetComponent<KeybindHolder>().KeyCode = keyCode;

        SaveKeyBindings ();
    }

    /// <summary>
    /// Stores each binding as its KeyCode enum name, which UpdateKeyBindings parses back with
    /// Enum.Parse.
    /// </summary>
    public void SaveKeyBindings ()
    {
        PlayerPrefs.SetString("Up", GameInput.DefaultInputSets[0].Up.ToString());
        PlayerPrefs.SetString("Down", GameInput.DefaultInputSets[0].Down.ToString());
        PlayerPrefs.SetString("Left", GameInput.DefaultInputSets[0].Left.ToString());
        PlayerPrefs.SetString("Right", GameInput.DefaultInputSets[0].Right.ToString());
        PlayerPrefs.SetString("Fire1", GameInput.DefaultInputSets[0].FireKeys[0].ToString());
        PlayerPrefs.SetString("Fire2", GameInput.DefaultInputSets[0].FireKeys[1].ToString());
        PlayerPrefs.SetString("Fire3", GameInput.DefaultInputSets[0].FireKeys[2].ToString());
        PlayerPrefs.SetString("Fire4", GameInput.DefaultInputSets[0].FireKeys[3].ToString());
    }

    /// <summary>
    /// The prompt names the action by reading the Text on the first child of the button's parent.
    /// </summary>
    public void StartWaitingForKeybindInput (int keyIndex)
    {
        SelectedKeybindIndex = keyIndex;
        WaitingForBindInput = true;
        SelectKeyText.text = "Press any key to bind <color=#FFEA90FF>'" + BindingButtons[SelectedKeybindIndex].transform.parent.GetChild(0).GetComponent<Text>().text + "'</color>";
        SelectKeyPanel.SetActive(true);
    }

    /// <summary>
    /// Scans all eight slots except the selected one and clears to None any slot already bound to
    /// keyCode, so afterwards no other slot shares it. Slots already None are never cleared again.
    /// Each clear goes through ChangeKeyBinding, so it also ends capture and saves.
    /// </summary>
    public void CheckForDuplicateBinding (KeyCode keyCode)
    {
        for (int i = 0; i < 8; i++)
        {
            if (i != SelectedKeybindIndex)
            {
                if (i == 0 && GameInput.DefaultInputSets[0].Up == keyCode && GameInput.DefaultInputSets[0].Up != KeyCode.None)
                {
                    ChangeKeyBinding(i, KeyCode.None);
                }
                if (i == 1 && GameInput.DefaultInputSets[0].Down == keyCode && GameInput.DefaultInputSets[0].Down != KeyCode.None)
                {
                    ChangeKeyBinding(i, KeyCode.None);
                }
                if (i == 2 && GameInput.DefaultInputSets[0].Left == keyCode && GameInput.DefaultInputSets[0].Left != KeyCode.None)
                {
                    ChangeKeyBinding(i, KeyCode.None);
                }
                if (i == 3 && GameInput.DefaultInputSets[0].Right == keyCode && GameInput.DefaultInputSets[0].Right != KeyCode.None)
                {
                    ChangeKeyBinding(i, KeyCode.None);
                }
                if (i == 4 && GameInput.DefaultInputSets[0].FireKeys[i-4] == keyCode && GameInput.DefaultInputSets[0].FireKeys[i-4] != KeyCode.None)
                {
                    ChangeKeyBinding(i, KeyCode.None);
                }
                if (i == 5 && GameInput.DefaultInputSets[0].FireKeys[i-4] == keyCode && GameInput.DefaultInputSets[0].FireKeys[i-4] != KeyCode.None)
                {
                    ChangeKeyBinding(i, KeyCode.None);
                }
                if (i == 6 && GameInput.DefaultInputSets[0].FireKeys[i-4] == keyCode && GameInput.DefaultInputSets[0].FireKeys[i-4] != KeyCode.None)
                {
                    ChangeKeyBinding(i, KeyCode.None);
                }
                if (i == 7 && GameInput.DefaultInputSets[0].FireKeys[i-4] == keyCode && GameInput.DefaultInputSets[0].FireKeys[i-4] != KeyCode.None)
                {
                    ChangeKeyBinding(i, KeyCode.None);
                }
            }
        }
    }

    /// <summary>
    /// A slot is restored only when its PlayerPrefs key exists; otherwise GameInput's current value
    /// stays. Enum.Parse throws if a stored name is not a KeyCode member.
    /// </summary>
    public void UpdateKeyBindings ()
    {
        if (PlayerPrefs.HasKey("Up"))
        {
            GameInput.DefaultInputSets[0].Up = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("Up"));
            BindingButtons[0].GetComponentInChildren<KeybindHolder>().KeyCode = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("Up"));
        }

        if (PlayerPrefs.HasKey("Down"))
        {
            GameInput.DefaultInputSets[0].Down = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("Down"));
            BindingButtons[1].GetComponentInChildren<KeybindHolder>().KeyCode = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("Down"));
        }

        if (PlayerPrefs.HasKey("Left"))
        {
            GameInput.DefaultInputSets[0].Left = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("Left"));
            BindingButtons[2].GetComponentInChildren<KeybindHolder>().KeyCode = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("Left"));
        }

        if (PlayerPrefs.HasKey("Right"))
        {
            GameInput.DefaultInputSets[0].Right = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("Right"));
            BindingButtons[3].GetComponentInChildren<KeybindHolder>().KeyCode = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("Right"));
        }

        if (PlayerPrefs.HasKey("Fire1"))
        {
            GameInput.DefaultInputSets[0].FireKeys[0] = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("Fire1"));
            BindingButtons[4].GetComponentInChildren<KeybindHolder>().KeyCode = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("Fire1"));
        }

        if (PlayerPrefs.HasKey("Fire2"))
        {
            GameInput.DefaultInputSets[0].FireKeys[1] = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("Fire2"));
            BindingButtons[5].GetComponentInChildren<KeybindHolder>().KeyCode = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("Fire2"));
        }

        if (PlayerPrefs.HasKey("Fire3"))
        {
            GameInput.DefaultInputSets[0].FireKeys[2] = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("Fire3"));
            BindingButtons[6].GetComponentInChildren<KeybindHolder>().KeyCode = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("Fire3"));
        }

        if (PlayerPrefs.HasKey("Fire4"))
        {
            GameInput.DefaultInputSets[0].FireKeys[3] = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("Fire4"));
            BindingButtons[7].GetComponentInChildren<KeybindHolder>().KeyCode = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("Fire4"));
        }
    }

    /// <summary>
    /// Used by input capture: writes into the slot chosen by StartWaitingForKeybindInput.
    /// </summary>
    public void ChangeKeyBinding (KeyCode keyCode)
    {
        ChangeKeyBinding(SelectedKeybindIndex, keyCode);
    }
}
