/*
 * Runs a tutorial as numbered steps from one of two sequence arrays, the combat set first and the
 * menu set otherwise. Each step types its text, plays its clip, can move a focus panel to the
 * front, and toggles fader and highlight. Update polls input and game state every frame, and
 * advances the step index once the player does what the current step asks. Several steps are
 * recognised only by their exact index, so reordering either array changes which checks fire.
 * Pending waits are kept in a list so that advancing a step can stop them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TutorialScript : MonoBehaviour
{
    public TutorialSequence[] SequenceGroup;
    public TutorialSequence[] MenusTutorial;
    public UIButtonExtended NextButton;
    private AudioSource audioSource;
    public TypeTextComponent Text;
    public Transform HighlightPanel;
    public PlayerOverlayUI playerOverlayUI;
    public bool CombatTrainingComplete = false;

    public Attributes PlayerAttributes
    {
        get
        {
          // Looked up on every access, so it follows whichever player object the game controller
          // currently holds.
          return playerOverlayUI.GameController.MyPlayerGameObject.GetComponent<Attributes>();
        }
    }

    public TutorialSequence[] CurrentSequenceSet;
    /// <summary>
    /// Position in CurrentSequenceSet. Update and ExecuteSequenceHelper compare it with fixed
    /// values to decide which checks and tooltips apply.
    /// </summary>
    private int currentSequenceIndex = 0;

    public GameObject Fader; //The gameObject containing the Fader's Animator component

    /// <summary>
    /// The saved panel, sibling index and parent let a focus panel be put back exactly where it was
    /// once a step no longer uses it.
    /// </summary>
    private Transform oldPanel;
    private int oldPanelSiblingIndex;
    private Transform oldParent;

    /// <summary>
    /// Set by ArrivedAtTutorialDestination. Update reads it only while on combat step 4.
    /// </summary>
    public bool arrivedAtTutorialDest = false;
    
    [HideInInspector]
    public List<Coroutine> coroutines;

    private void Start() 
    {
        BackgroundMusicPlayer.Instance.AudioSource.volume = 0.2f;
        // The combat set always runs first, and the menu checks in Update stay idle until
        // CurrentSequenceSet points elsewhere.
        CurrentSequenceSet = SequenceGroup;
        // Must exist before ExecuteCurrentSequence, which adds the first helper coroutine to it.
        coroutines = new List<Coroutine>();
        
        // Execute the first sequence
        ExecuteCurrentSequence();
        // The helper runs synchronously up to its first yield, so step 0 is already shown. Setting
        // 22 here makes the next advance land on step 23.
        if(GlobalSettings.Instance.SkipCombatTutorial) currentSequenceIndex = 22;

        playerOverlayUI.StartTutorial();
        // Keeps Update from acting before the first step and the overlay are set up.
        start = true;
    }
    
    public CanvasGroup MovementTooltip;
    private bool MovementTipDismissed = false;
    public CanvasGroup LMBTooltip;
    private bool LMBTipDismissed = false;
    public CanvasGroup RMBTooltip;
    private bool RMBTipDismissed = false;
    public CanvasGroup ShiftTooltip;
    private bool ShiftTipDismissed = false;
    public CanvasGroup MeterTooltip;
    public CanvasGroup SpaceTooltip;
    private bool SpaceTipDismissed = false;
    public int enemyIndex = 0;

    public Transform TutorialWindow;
    public Transform CenterDock;
    public Transform UpperLeftDock;
    public Transform[] ActionBarItems;

    public Button ChangeAvatarBtn;
    public Button[] CoreButtons;

    public Attributes currentDummy;
    /// <summary>
    /// One-shot guard so holding Shift on step 14 schedules only one advance.
    /// </summary>
    bool closingTurbo = false;

    bool ultimateFilled = false;

    bool start = false;

    private void Update()
    {
        if(!start) return;

        if(CurrentSequenceSet == SequenceGroup) 
        {
          // The flag is cleared after advancing so that a stale arrival can't trigger a later
          // step.
          if(arrivedAtTutorialDest && currentSequenceIndex == 4) {
            ExecuteNextSequence();
            arrivedAtTutorialDest = false;
          }

          // A dead dummy is cleared first so this fires once, then the wave index is bumped and
          // aiIndex reset. This wait is not added to coroutines, so ExecuteNextSequence won't
          // cancel it.
          if(currentDummy && currentDummy.Died.Value) {
            currentDummy = null;
            playerOverlayUI.GameController.tanxContext.CurrentWaveIndex.Value++;
            playerOverlayUI.GameController.tanxContext.aiIndex = 0;
            StartCoroutine(WaitThenContinue(1f));
          }
          if(currentSequenceIndex == 14 && !closingTurbo && Input.GetKey(KeyCode.LeftShift)) { 
            closingTurbo = true;
            StartCoroutine(WaitThenContinue(1f));
          }

          // Step 18 advances as soon as the player's actor reports that it can use its Ultimate
          // action.
          if(currentSequenceIndex == 18 && !ultimateFilled && playerOverlayUI.GameController.MyPlayerGameObject.GetComponent<Actor>().CanAct((int)NoFire.ActorActions.Ultimate)) {
            ultimateFilled = true;
            ExecuteNextSequence();
          }

          // Each tooltip is dismissed on the first matching input, but only once it is visible
          // (alpha above 0). Its Dismissed flag stops it from being deactivated again.
          if(MovementTooltip.alpha > 0
             && !MovementTipDismissed
             && playerOverlayUI.GameController.MyPlayerGameObject.GetComponent<CharacterMovement>().Direction != Vector3.zero) 
          {
            MovementTipDismissed = true;
            playerOverlayUI.DeactivatePanel(MovementTooltip, 0);
          }

          if(LMBTooltip.alpha > 0 && !LMBTipDismissed && Input.GetMouseButton(0)) {
            LMBTipDismissed = true;
            playerOverlayUI.DeactivatePanel(LMBTooltip, 0);
          }

          if(RMBTooltip.alpha > 0 && !RMBTipDismissed && Input.GetMouseButton(1)) {
            RMBTipDismissed = true;
            playerOverlayUI.DeactivatePanel(RMBTooltip, 0);
          }

          if(ShiftTooltip.alpha > 0 && !ShiftTipDismissed && Input.GetKey(KeyCode.LeftShift)) {
            ShiftTipDismissed = true;
            playerOverlayUI.DeactivatePanel(ShiftTooltip, 0);
          }

          if(SpaceTooltip.alpha > 0 && !SpaceTipDismissed && Input.GetKey(KeyCode.Space)) {
            SpaceTipDismissed = true;
            // Space is the last gated input, so it also lifts the action locks set by earlier
            // steps.
            DisableActions(new int[] {0,0,0,0}); // re-enables all actions
            playerOverlayUI.DeactivatePanel(SpaceTooltip, 0);
          }
        } else {

          // Menu step 0 waits for the avatar menu to open. It then locks enhancements, Accept and
          // Cancel, and docks the window at the upper left.
          if(currentSequenceIndex == 0 && !avatarMenuOpened && playerOverlayUI.AvatarSelection.gameObject.activeSelf) {
              avatarMenuOpened = true;

              foreach(Button button in AvatarEnhancementHolder.GetComponentsInChildren<Button>()) {
                button.interactable = false;
              }

              AvatarAcceptBtn.interactable = false;
              AvatarCancelBtn.interactable = false;

              ChangeDock(UpperLeftDock);

              ExecuteNextSequence();
          }

          // Step 1 waits until the viewed avatar is named "Hunter". It locks the avatar list and
          // leaves only the enhancement button at hierarchy position 2 enabled.
          if(currentSequenceIndex == 1 && !hunterSelected && playerOverlayUI.ViewingAvatar.AvatarName == "Hunter") {
              hunterSelected = true;

              HunterInstance = playerOverlayUI.ViewingAvatar;

              foreach(Button button in playerOverlayUI.AvatarSelection.AvatarHolder.GetComponentsInChildren<Button>()) {
                button.interactable = false;
              }

              for(int i  = 0; i < AvatarEnhancementHolder.GetComponentsInChildren<Button>().Length; i++) {
                Button button = AvatarEnhancementHolder.GetComponentsInChildren<Button>()[i];
                if(i == 2) {
                  button.interactable = true;
                } else {
                  button.interactable = false;
                }
              }

              ExecuteNextSequence();
          }

          // Step 2 completes once any of that avatar's enhancement levels is above 0. After that
          // only Accept stays usable.
          if(currentSequenceIndex == 2 && !avatarEnhancementSpent) {
              if(HunterInstance.EnhancementLevels.Where(el => el.Value > 0).Any()) {
                  avatarEnhancementSpent = true;

                  AvatarAcceptBtn.interactable = true;

                  foreach(Button button in AvatarEnhancementHolder.GetComponentsInChildren<Button>()) {
                    button.interactable = false;
                  }


                  ExecuteNextSequence();

              }
          }

          // Step 3 fires when the avatar menu has closed. It restores Cancel and the enhancements,
          // and disables every selected core button except the first, so only that one can be
          // opened next.
          if(currentSequenceIndex == 3 && !avatarMenuClosed && !playerOverlayUI.AvatarSelection.gameObject.activeSelf) {
              avatarMenuClosed = true;

              AvatarCancelBtn.interactable = true;

              foreach(Button button in AvatarEnhancementHolder.GetComponentsInChildren<Button>()) {
                  button.interactable = true;
              }

              int idx = 0;
              foreach(Button button in playerOverlayUI.GameController.selectedCoreButtons) {
                  if(idx == 0) {
                      idx++;
                      continue;
                  }

                  button.interactable = false;
              }

              ExecuteNextSequence();
          }
          
          // Step 4 waits for the core menu. It re-enables the core buttons but locks the core
          // enhancements, Accept and Cancel.
          if(currentSequenceIndex == 4 && !coreMenuOpened && playerOverlayUI.CoreSelection.gameObject.activeSelf) {
              coreMenuOpened = true;

              foreach(Button button in playerOverlayUI.GameController.selectedCoreButtons) {
                  button.interactable = true;
              }

              foreach(Button button in CoreEnhancementHolder.GetComponentsInChildren<Button>()) {
                button.interactable = false;
              }

              CoreAcceptBtn.interactable = false;
              CoreCancelBtn.interactable = false;

              ExecuteNextSequence();
          }

          // Step 5 mirrors step 1 for a core named "RailGun", leaving only enhancement button 2
          // enabled.
          if(currentSequenceIndex == 5 && !railgunSelected && playerOverlayUI.CoreSelection.SelectedCoreInstance.CoreName == "RailGun") {
              railgunSelected = true;

              RailgunInstance = playerOverlayUI.CoreSelection.SelectedCoreInstance;

              foreach(Button button in playerOverlayUI.CoreSelection.CoreHolder.GetComponentsInChildren<Button>()) {
                button.interactable = false;
              }

              for(int i  = 0; i < CoreEnhancementHolder.GetComponentsInChildren<Button>().Length; i++) {
                Button button = CoreEnhancementHolder.GetComponentsInChildren<Button>()[i];
                if(i == 2) {
                  button.interactable = true;
                } else {
                  button.interactable = false;
                }
              }

              ExecuteNextSequence();
          }

          // Step 6 mirrors step 2: the first enhancement level above 0 on the saved core unlocks
          // Accept.
          if(currentSequenceIndex == 6 && !coreEnhancementSpent) {
              if(RailgunInstance.EnhancementLevels.Where(el => el.Value > 0).Any()) {
                  coreEnhancementSpent = true;

                  CoreAcceptBtn.interactable = true;

                  foreach(Button button in CoreEnhancementHolder.GetComponentsInChildren<Button>()) {
                    button.interactable = false;
                  }

                  ExecuteNextSequence();

              }
          }

          // Step 7 runs when the core menu closes. It restores the locked buttons and moves the
          // window back to the centre dock.
          if(currentSequenceIndex == 7 && !coreMenuClosed && !playerOverlayUI.CoreSelection.gameObject.activeSelf) {
              coreMenuClosed = true;

              CoreCancelBtn.interactable = true;

              foreach(Button button in CoreEnhancementHolder.GetComponentsInChildren<Button>()) {
                  button.interactable = true;
              }
              
              ChangeDock(CenterDock);
              ExecuteNextSequence();
          }

        }
    }
    
    public Button AvatarAcceptBtn;
    public Button AvatarCancelBtn;
    public Button CoreAcceptBtn;
    public Button CoreCancelBtn;

    public AvatarInstance HunterInstance;
    public CoreInstance RailgunInstance;

    public Transform AvatarEnhancementHolder;
    public Transform CoreEnhancementHolder;

    /// <summary>
    /// One-shot guards, one per menu step, so that each step's unlocks and advance run only once.
    /// </summary>
    private bool avatarMenuOpened;
    private bool hunterSelected;
    private bool avatarEnhancementSpent;
    private bool avatarMenuClosed;

    private bool coreMenuOpened;
    private bool railgunSelected;
    private bool coreEnhancementSpent;
    private bool coreMenuClosed;

    #region Tutorial

    /// <summary>
    /// Executes the first sequence of the current set.
    /// </summary>
    public void ExecuteCurrentSequence()
    {
        // Always restarts at step 0 of whichever set is current. The highlight is switched on here
        // and again inside the helper.
        currentSequenceIndex = 0;
        
        if (CurrentSequenceSet[currentSequenceIndex].Highlight)
            CurrentSequenceSet[currentSequenceIndex].Highlight.SetActive(true);

        coroutines.Add(StartCoroutine(ExecuteSequenceHelper()));
    }
    
    /// <summary>
    /// Executes the next TutorialSequence.
    /// </summary>
    public void ExecuteNextSequence()
    {
        // The old text and the current step's highlight are cleared before the index moves,
        // because afterwards the old step can no longer be reached by index.
        Text.GetComponent<Text>().text = "";
        NextButton.interactable = false;

        if (CurrentSequenceSet[currentSequenceIndex].Highlight)
            CurrentSequenceSet[currentSequenceIndex].Highlight.SetActive(false);

        currentSequenceIndex++;
        

        
        // Stops the previous helper and any auto-continue waits, so that an older timer can't
        // advance a second time. Waits started directly in Update aren't in this list.
        foreach(Coroutine coroutine in coroutines) {
          StopCoroutine(coroutine);
        }

        coroutines.Clear();

        coroutines.Add(StartCoroutine(ExecuteSequenceHelper()));
    }
    /// <summary>
    /// Executes the current sequence.
    /// </summary>
    /// <returns></returns>
    IEnumerator ExecuteSequenceHelper()
    {
        // Make sure we have an AudioSource on this gameObject
        if (!audioSource)
            audioSource = GetComponent<AudioSource>();

        // If finished, close the tutorial window
        if (currentSequenceIndex == CurrentSequenceSet.Length) {
            CloseTutorial();
            yield break;
        }

        // Grab index
        TutorialSequence sequence = CurrentSequenceSet[currentSequenceIndex]; 

        // If changed panels, set the previous panel back to it's original parent
        if (oldPanel && sequence.FocusPanel != oldPanel) {
            // Returns the previous focus panel to its original parent and sibling slot before the
            // new step may take a different one.
            oldPanel.SetParent(oldParent);
            oldPanel.SetSiblingIndex(oldPanelSiblingIndex);
            oldPanel = null;
            oldParent = null;
        }
        
        // If there's an audio clip, then...
        if (sequence.AudioClip)
        {
            // Assign it, play it.
            audioSource.clip = sequence.AudioClip;
            audioSource.Play();
        }

        // If this sequence brings to focus a UI panel
        if (sequence.FocusPanel && sequence.FocusPanel != oldPanel)
        {
            // Remember panel
            oldPanel = sequence.FocusPanel;
            // The parent and sibling index are saved before reparenting to this transform. The
            // window's parent and then HighlightPanel are moved last, which leaves the highlight
            // drawn on top.
            oldParent = sequence.FocusPanel.parent;

            oldPanelSiblingIndex = oldPanel.GetSiblingIndex();
            // Move focus panel to tutorial window and bring them both to the front
            oldPanel.SetParent(transform);
            TutorialWindow.parent.SetAsLastSibling();
            HighlightPanel.SetAsLastSibling();
        }

        // The fader shows unless the step opts out.
        Fader.SetActive(!sequence.DisableFader);

        // Type
        Text.SetText(sequence.Text);

        // Reset button state. 
        NextButton.interactable = false;

        // If this sequence demands a highlight
        if (sequence.Highlight)
            // Enable it
            sequence.Highlight.SetActive(true);

        // if combat tutorial set of sequences, handle these.
        if(CurrentSequenceSet == SequenceGroup) {
          // Handle DisableInput
          if (sequence.DisableInput)
              DisableInput();
          else
              EnableInput();

          // If the next sequence wants a new fight
          if (sequence.SpawnNextEnemy)
          {
              // After spawning, the helper waits 3.5s before setting action locks and tooltips,
              // while the text keeps typing.
              playerOverlayUI.GameController.SpawnNextWave(false);

              // wait for it to spawn 
              yield return new WaitForSeconds(3.5f);
          }

          // Handle Action buttons
          {
            // One slot per action key, and 1 means disabled. For example, DisabledActions {2,3}
            // gives {0,0,1,1}.
            int[] actions = new int[4] {0,0,0,0};

            if(sequence.DisableAllActions) {
              actions = new int[4] {1,1,1,1};
            } else {
              foreach(int act in sequence.DisabledActions) {
                actions[act] = 1;
              }
            }

            // On HQ, or when there is no player object, DisableActions changes nothing.
            DisableActions(actions);

             // Index-specific extras: step 3 docks the window upper left; step 4 shows the
             // movement tip and starts the moving object unless already arrived; steps 8, 11 and
             // 14 show the mouse and Shift tips; step 19 swaps the meter tip for the Space tip.
             if(currentSequenceIndex == 3) {
              ChangeDock(UpperLeftDock);
            }

            if(currentSequenceIndex == 4 && !arrivedAtTutorialDest) {
                playerOverlayUI.ActivatePanel(MovementTooltip, false, 1);
                GameObject.FindObjectOfType<MovingTutorialObject>().Activate();
            }

            if(currentSequenceIndex == 8) {
              playerOverlayUI.ActivatePanel(LMBTooltip, false, 1);
            }

            if(currentSequenceIndex == 11) {
              playerOverlayUI.ActivatePanel(RMBTooltip, false, 1);
            }

            if(currentSequenceIndex == 14) {
              playerOverlayUI.ActivatePanel(ShiftTooltip, false, 1);
            }

            if(currentSequenceIndex == 18) {
              playerOverlayUI.ActivatePanel(MeterTooltip, false, 1);
            }

            if(currentSequenceIndex == 19) {  
              playerOverlayUI.DeactivatePanel(MeterTooltip, 0);
              playerOverlayUI.ActivatePanel(SpaceTooltip, false, 1);
            }
          }
        }

        // If we want to auto continue
        NextButton.gameObject.SetActive(sequence.AutoContinue);

        // Wait until it's done typing
        while (!Text.isDone)
            yield return new WaitForEndOfFrame();

        // if autocontinue
        if (sequence.AutoContinue)
        {
            // If this is the last sequence in the set
            if (currentSequenceIndex == CurrentSequenceSet.Length-1)
                // Change next to "Close"
                NextButton.transform.Find("Text").GetComponent<Text>().text = "Close";
            else {
              // Wait until audioSource is done and add a little extra time
              coroutines.Add(StartCoroutine(WaitThenContinue((sequence.AudioClip ? sequence.AudioClip.length - audioSource.time : 0) + 0.5f)));
            }

            // This runs only for auto-continue steps, once typing is done. On the last step the
            // button reads "Close"; otherwise a timed advance is queued for the clip's remaining
            // time, if the step has a clip, plus 0.5s. For example, a 6s clip at 4.2s queues
            // 2.3s.
            NextButton.interactable = true;
        }
    }
    #endregion

    // Coordinates with TutorialPath object in this case.
    public void ArrivedAtTutorialDestination() {
      // Only sets the flag. Update advances, and only while on combat step 4.
      arrivedAtTutorialDest = true;

    }

    #region Buttons
    // called by Next button
    public void GoToNextSequence()
    {
        // Stops the voice line so that it doesn't overlap the next step's clip.
        audioSource.Stop();
        ExecuteNextSequence();
    }
    #endregion


    #region Combat Handling
    /// <summary>
    /// Enable user input for the game.
    /// </summary>
    public void EnableInput()
    {
        // Clearing DisableInput lets the game's input manager accept player input again.
        playerOverlayUI.GameController.GameInputManager.DisableInput = false;
    }
    /// <summary>
    /// Disable user input for the game.
    /// </summary>
    public void DisableInput()
    {
        playerOverlayUI.GameController.GameInputManager.DisableInput = true;
    }
    /// <summary>
    /// Disable Action Buttons for Player.
    /// </summary>
    public void DisableActions(int[] actionIndexes)
    {
        // Action locks are left unchanged while the game state is HQ.
        if(playerOverlayUI.GameController.tanxContext.GameState.Value == 0) {
             return;
         }  

        if (playerOverlayUI.GameController.MyPlayerGameObject) 
        {
            // Indices 0 to 3 match the four action keys, and 1 blocks the key.
            playerOverlayUI.GameController.GameInputManager.DisabledActionKeys = actionIndexes;
        }
    }
    #endregion

    #region Combat Handling

    /// <summary>
    /// Deactivating this object also halts its running coroutines. CombatTrainingComplete chooses
    /// whether the combat or the equipment tutorial is ended.
    /// </summary>
    public void CloseTutorial()
    {
        // Close tutorial window.
        this.gameObject.SetActive(false);
        
        // Exit Tutorial
        if(!CombatTrainingComplete) {
          playerOverlayUI.EndCombatTutorial();

          // Re-enable Action Buttons
          
          for (int i = 0; i < 4; i++)
              playerOverlayUI.GameController.GameInputManager.DisabledActionKeys[i] = 0;

        } else {
          playerOverlayUI.EndEquipmentTutorial();

          // Unlocks the core enhancement buttons, which the menu steps had locked.
          foreach(Button button in CoreEnhancementHolder.GetComponentsInChildren<Button>()) {
            button.interactable = true;
          }

          // Restores the music that Start lowered to 0.2 for voice lines.
          BackgroundMusicPlayer.Instance.AudioSource.volume = 1f;
          
        }


    }
    #endregion

    /// <summary>
    /// Waits an amount of time, then continues to the next tutorial sequence
    /// </summary>
    /// <param name="seconds"></param>
    /// <returns></returns>
    IEnumerator WaitThenContinue(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        // Advances when the delay ends, even if the player has already advanced since, unless
        // ExecuteNextSequence has stopped this wait through the list.
        ExecuteNextSequence();
    }

    /// <summary>
    /// Activates the target dock, reparents the window to it and zeroes its anchored position. Any
    /// dock not passed in is hidden, so an unrelated transform would hide both.
    /// </summary>
    public void ChangeDock(Transform dock) {

      dock.gameObject.SetActive(true);
      TutorialWindow.SetParent(dock);
      TutorialWindow.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;

      if(dock != CenterDock) {
        CenterDock.gameObject.SetActive(false);
      }

      if(dock != UpperLeftDock) {
        UpperLeftDock.gameObject.SetActive(false);
      }

    }
}
