// Stand-in for the TypeText asset's TypeTextComponent: types a string into the UI Text on the
// same object, one character every `speed` seconds of frame time. A rich-text tag such as
// <color=red> appears whole. Typing can be skipped, which shows the whole string at once. The
// on-complete callback is called once when the string is complete (typing ends in Update, so a
// callback set just after SetText is the one called, even for an empty string).
using UnityEngine;
using UnityEngine.UI;

public class TypeTextComponent : MonoBehaviour
{
    public delegate void OnComplete();

    string fullText = "";
    float speed;
    float elapsed;
    int shown;
    OnComplete onComplete;

    public bool isDone { get; private set; } = true;

    Text Label { get { return GetComponent<Text>(); } }

    public void SetText(string text, float speed = 0.05f)
    {
        fullText = text ?? "";
        this.speed = speed;
        elapsed = 0;
        shown = 0;
        isDone = false;
        Label.text = "";
    }

    public void SetOnComplete(OnComplete onComplete)
    {
        this.onComplete = onComplete;
    }

    public bool IsSkippable()
    {
        return !isDone;
    }

    public void SkipTypeText()
    {
        if (isDone) return;
        shown = fullText.Length;
        Label.text = fullText;
        Finish();
    }

    void Update()
    {
        if (isDone) return;
        elapsed += Time.deltaTime;
        while (shown < fullText.Length && (speed <= 0 || elapsed >= speed))
        {
            elapsed -= speed;
            int tagEnd = fullText[shown] == '<' ? fullText.IndexOf('>', shown) : -1;
            shown = tagEnd >= 0 ? tagEnd + 1 : shown + 1;
        }
        Label.text = fullText.Substring(0, shown);
        if (shown >= fullText.Length) Finish();
    }

    void Finish()
    {
        isDone = true;
        OnComplete callback = onComplete;
        if (callback != null) callback();
    }
}
