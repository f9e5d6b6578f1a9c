using UnityEngine;

/// <summary>
/// A screen fader: a CanvasGroup over the view that fades in (covers the view) or out (clears
/// it) when FadedIn changes, through the CanvasGroupFader on the same object.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class Fader : MonoBehaviour
{
    private bool fadedIn;

    public bool FadedIn
    {
        get { return fadedIn; }
        set
        {
            if (fadedIn == value)
            {
                return;
            }
            fadedIn = value;

            CanvasGroupFader canvasGroupFader = GetComponent<CanvasGroupFader>();
            if (!canvasGroupFader)
            {
                canvasGroupFader = gameObject.AddComponent<CanvasGroupFader>();
            }

            if (value)
            {
                canvasGroupFader.ActivateCG(1f);
            }
            else
            {
                canvasGroupFader.DeactivateCG(0f);
            }
        }
    }
}
