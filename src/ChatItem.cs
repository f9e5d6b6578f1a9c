/*
 * Fades out a chat line: ten seconds after it starts, its CanvasGroup alpha falls by the frame
 * time each frame, and the object is destroyed once alpha is no longer above zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChatItem : MonoBehaviour
{
    private CanvasGroup canvasGroup;
    private bool startFade;

    // Called at the start of the game
    void Start()
    {
        canvasGroup = GetComponent<CanvasGroup>();

        StartCoroutine(WaitThenStartFade());
    }

    // Waits a additional 10 seconds before starting fading the chat options
    IEnumerator WaitThenStartFade()
    {
        yield return new WaitForSeconds(10);

        startFade = true;
    }

	// Called once per frame
	void Update()
    {
        if (startFade)
        {
            if (canvasGroup.alpha > 0)
            {
                // From full alpha this takes about one second.
                canvasGroup.alpha -= Time.deltaTime;
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
