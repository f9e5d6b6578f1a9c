/*
 * Shows frame time and frames per second in the top-left corner, using a smoothed average of
 * Time.deltaTime.
 */
using UnityEngine;
using System.Collections;

public class FPSDisplay : MonoBehaviour
{
    public float sampleInterval = 1f;
    private float deltaTime = 0.0f;
    bool sample = true;
 
    void Update()
    {
        // Moves the average 10% toward the latest frame time; for example, an average of 0.020 and
        // a frame of 0.030 gives 0.021.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
    }

    IEnumerator WaitForNextSample() {
        sample = false;
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
        yield return new WaitForSeconds(sampleInterval);
        sample = true;
    }

    void OnGUI()
    {
        int w = Screen.width, h = Screen.height;
 
        GUIStyle style = new GUIStyle();
 
        // Label height and font size are 2% of screen height in integer math, so 1080 pixels gives
        // 21.
        Rect rect = new Rect(0, 0, w, h * 2 / 100);
        style.alignment = TextAnchor.UpperLeft;
        style.fontSize = h * 2 / 100;
        style.normal.textColor = Color.white;
        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
        GUI.Label(rect, text, style);
    }
}
