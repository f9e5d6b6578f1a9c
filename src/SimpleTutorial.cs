/*
 * Runs a two-step tutorial. Three seconds after StartSimpleTutorial, it fades in a movement tip
 * and hides it once the player's character starts moving. It then shows an action-keys tip, which
 * closes on the first left or right click, Left Shift or Space. Three flags, reset on each start,
 * track the progress, and Update checks them in order, each check gated by its panel's alpha.
 * Closing the second tip marks the tutorial complete and saves the player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SimpleTutorial : MonoBehaviour
{
    public TanxController TanxController;
    public CanvasGroup MovementTooltip;
    bool MovementTipDismissed = false;
    public CanvasGroup ActionKeysTooltip;
    bool ActionKeysTipActivated = false;
    bool ActionKeysTipDismissed = false;
    
    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void StartSimpleTutorial()
    {
        StartCoroutine(WaitThenStartSimpleTutorial());
    }

    IEnumerator WaitThenStartSimpleTutorial()
    {
        yield return new WaitForSeconds(3f);
        MovementTipDismissed = false;
        ActionKeysTipActivated = false;
        ActionKeysTipDismissed = false;
        TanxController.playerOverlayUI.ActivatePanel(MovementTooltip, 1f);
    }

    // Update is called once per frame
    void Update()
    {
        // This fires only while the tip is visible and a spawned player has a nonzero movement
        // direction; the flag stops repeat dismissals.
        if(MovementTooltip.alpha > 0f && MovementTipDismissed==false && this.TanxController.MyPlayerGameObject != null && this.TanxController.MyPlayerGameObject.GetComponent<CharacterMovement>().Direction != Vector3.zero)
        {
            MovementTipDismissed = true;
            StartCoroutine(WaitThenDeactivatePanel(MovementTooltip));
        }

        // This waits until the movement tip's alpha reaches zero, so the second tip appears only
        // after the first has gone.
        if (MovementTipDismissed == true && MovementTooltip.alpha <= 0f && ActionKeysTipActivated == false)
        {
            ActionKeysTipActivated = true;
            TanxController.playerOverlayUI.ActivatePanel(ActionKeysTooltip, 1f);
        }


        if (ActionKeysTooltip.alpha > 0f && ActionKeysTipDismissed == false)
        {
            if (Input.GetMouseButtonDown(0)
                || Input.GetMouseButtonDown(1)
                || Input.GetKeyDown(KeyCode.LeftShift)
                || Input.GetKeyDown(KeyCode.Space))
            {
                ActionKeysTipDismissed = true;
                StartCoroutine(WaitThenDeactivatePanel(ActionKeysTooltip));

                // Completion is saved here, on the same input that dismisses the second tip.
                TanxController.MyPlayerInfo.TutorialComplete.Value = true;
                TanxController.SavePlayer();
            }
        }
    }

    /// <summary>
    /// This gives a 0.6-second pause before the panel is hidden.
    /// </summary>
    IEnumerator WaitThenDeactivatePanel(CanvasGroup cg)
    {
        yield return new WaitForSeconds(0.6f);
        TanxController.playerOverlayUI.DeactivatePanel(cg, 0f);
    }
}
