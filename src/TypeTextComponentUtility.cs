/*
 * Extension methods on a UI Text that route typing, skip checks and skipping through a
 * TypeTextComponent. Each method adds that component on first use, so any label can be typed.
 */
using UnityEngine;
using UnityEngine.UI;

public static class TypeTextComponentUtility
{
    public static void TypeText(
        this UnityEngine.UI.Text label, string text,
        float speed = 0.05f, TypeTextComponent.OnComplete onComplete = null)
    {
        TypeTextComponent comp = label.GetComponent<TypeTextComponent>();
        if (comp == null)
        {
            comp = label.gameObject.AddComponent<TypeTextComponent>();
        }

        // The new text and speed are set before the callback, so each call replaces the last
        // callback; a null callback is also stored.
        comp.SetText (text, speed);
        comp.SetOnComplete (onComplete);
    }

    public static bool IsSkippable(this UnityEngine.UI.Text label) {
        TypeTextComponent comp = label.GetComponent<TypeTextComponent>();
        if (comp == null)
        {
            comp = label.gameObject.AddComponent<TypeTextComponent>();
        }

        return comp.IsSkippable ();
    }

    public static void SkipTypeText(this UnityEngine.UI.Text label) {
        TypeTextComponent comp = label.GetComponent<TypeTextComponent>();
        if (comp == null)
        {
            comp = label.gameObject.AddComponent<TypeTextComponent>();
        }

        comp.SkipTypeText();
    }
}
