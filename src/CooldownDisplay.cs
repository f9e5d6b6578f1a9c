using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One action slot of the in-game cooldown panel: the charges left in the clip, the overlay
/// whose fill is the part of the cooldown still to run, and the marker that pulses when the
/// ultimate is ready. PlayerOverlayUI.ProcessReloadDisplay fills it every frame.
/// </summary>
public class CooldownDisplay : MonoBehaviour
{
    public Text chargesText;
    public Image overlay;
    public GameObject ultiReady;
}
