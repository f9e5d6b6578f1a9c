using System.Collections;
using UnityEngine;

/// <summary>
/// Fades the CanvasGroup of its object in or out over FadeTime seconds of real time, so menus
/// also fade while the game is paused. ActivateCG shows the object, fades it up to max and then
/// lets it take clicks; DeactivateCG stops it taking clicks at once, fades it down to min and
/// hides the object when it has faded out completely.
/// </summary>
public class CanvasGroupFader : MonoBehaviour
{
    public float FadeTime = 0.25f;

    private CanvasGroup canvasGroup;
    private Coroutine fading;

    private CanvasGroup Group
    {
        get
        {
            if (!canvasGroup)
            {
                canvasGroup = GetComponent<CanvasGroup>();
                if (!canvasGroup)
                {
                    canvasGroup = gameObject.AddComponent<CanvasGroup>();
                }
            }
            return canvasGroup;
        }
    }

    public void ActivateCG(float max = 1f)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
        StartFade(max, true);
    }

    public void DeactivateCG(float min)
    {
        Group.interactable = false;
        Group.blocksRaycasts = false;
        StartFade(min, false);
    }

    private void StartFade(float target, bool activating)
    {
        if (fading != null)
        {
            StopCoroutine(fading);
            fading = null;
        }

        if (gameObject.activeInHierarchy)
        {
            fading = StartCoroutine(Fade(target, activating));
        }
        else
        {
            // A hidden parent runs no coroutines: take the end state at once.
            Group.alpha = target;
            EndFade(target, activating);
        }
    }

    private IEnumerator Fade(float target, bool activating)
    {
        float from = Group.alpha;
        float start = Time.unscaledTime;
        float step = 0f;
        while (step < 1f)
        {
            Group.alpha = Mathf.Lerp(from, target, step);
            yield return null;
            step = FadeTime > 0f ? (Time.unscaledTime - start) / FadeTime : 1f;
        }
        Group.alpha = target;
        fading = null;
        EndFade(target, activating);
    }

    private void EndFade(float target, bool activating)
    {
        if (activating)
        {
            Group.interactable = true;
            Group.blocksRaycasts = true;
        }
        else if (target <= 0f)
        {
            gameObject.SetActive(false);
        }
    }
}
