/*
 * Writes a readable key name and color into a child Text whenever KeyCode is set. Mouse buttons
 * get words, None shows as a red UNBOUND, and "ALPHA" is removed, so Alpha1 shows "1".
 */
using UnityEngine.UI;
using UnityEngine;

public class KeybindHolder : MonoBehaviour {

    /// <summary>
    /// Looked up on every access, using the first child Text found.
    /// </summary>
    private Text keybindText
    {
        get
        {
            return GetComponentInChildren<Text>();
        }
    }

    public KeyCode KeyCode
    {
        set
        {
            string keyString = value.ToString().ToUpper();
            Color keyColor = Color.white;
            if(keyString == "MOUSE0")
            {
                keyString = "Left Mouse";
            }
            if(keyString == "MOUSE1")
            {
                keyString = "Right Mouse";
            }
            if(keyString == "MOUSE2")
            {
                keyString = "Mid Mouse";
            }
            if(keyString == "NONE")
            {
                keyString = "UNBOUND";
                keyColor = Color.red;
            }
            // Runs after the special cases, on the upper-cased name, so it removes only the
            // uppercase "ALPHA" prefix.
            keyString = keyString.Replace("ALPHA", string.Empty);
            keybindText.text = keyString;
            keybindText.color = keyColor;
        }
    }
}
