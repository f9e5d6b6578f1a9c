/*
 * Serializable data for one tutorial step: audio, focus panel, highlight, text and input flags.
 * CoreToUnlockIndex defaults to -1, not 0.
 */
using UnityEngine;

[System.Serializable]
public class TutorialSequence
{
    public AudioClip AudioClip;
    
    public Transform FocusPanel;
    public GameObject Highlight;
    
    public string Text;

    public bool DisableInput;
    
    public bool SpawnNextEnemy;
    public bool AutoContinue;

    public bool DisableAllActions;

    public int[] DisabledActions;

    public bool DisableFader;

    public int CoreToUnlockIndex = -1;
}
