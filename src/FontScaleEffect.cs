/*
 * Animates a UI Text. TextEffect sets the string and starts a coroutine that resets the animation
 * and begins fading in, then starts the fade-out three seconds later. Update raises alphaStep and
 * scaleStep over time while fading in and lowers alphaStep while fading out. It then lerps scale
 * from flat to full size, and colour from invisibleColor to visibleColor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FontScaleEffect : MonoBehaviour
{
    public Color visibleColor, invisibleColor;

    private Vector3 flatScale, goalScale;
    private bool fadeIn, fadeOut;
    private float alphaStep;
    private float scaleStep;

    Coroutine currentCoroutine = null;

    void Start()
    {
        // Zero height, so the text starts squashed flat and grows vertically.
        flatScale = new Vector3(1, 0, 1);
        goalScale = Vector3.one;
    }

    void Update()
    {
        if (fadeIn)
        {
            if (GetComponent<Text>().color.a < 1.0f)
            {
                alphaStep += Time.deltaTime;
            }
            else
            {
                fadeIn = false;
                GetComponent<Text>().color = visibleColor;

            }

            if (scaleStep < 1)
            {
                // One unit per second, so the text reaches full height one second after the effect
                // starts.
                scaleStep += Time.deltaTime*1;
            }
            else
            {
                scaleStep = 1;
            }
        }

        if (fadeOut)
        {
            if (GetComponent<Text>().color.a > 0)
            {
                alphaStep-=Time.deltaTime;
            }
            else
            {
                fadeOut = false;
                GetComponent<Text>().color = invisibleColor;
            }
        }
        // Keeps alphaStep in the 0 to 1 range that the colour lerp expects.
        if (alphaStep < 0) alphaStep = 0;
        if (alphaStep > 1) alphaStep = 1;
        transform.localScale = Vector3.Lerp(flatScale, goalScale, scaleStep);
        GetComponent<Text>().color = Color.Lerp(invisibleColor, visibleColor, alphaStep);
    }

    public void TextEffect(string text)
    {
        // Stopping the earlier coroutine keeps its pending fade-out from cutting the new text
        // short.
        if (currentCoroutine != null)
            StopCoroutine(currentCoroutine);

        currentCoroutine = StartCoroutine(ExecuteTextEffect(text));
    }

    IEnumerator ExecuteTextEffect(string text) {
        GetComponent<Text>().text = text;
        transform.localScale = flatScale;
        scaleStep = 0;
        alphaStep = 0;
        fadeIn = true;

        yield return new WaitForSeconds(3f);
        fadeOut = true;
        currentCoroutine = null;
    }
}
