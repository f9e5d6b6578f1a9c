/*
 * Animates a title text into place: it starts offset from its layout position, waits a random
 * delay, glides back, then fades from red to white. Pressing Y replays the glide.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using TMPro;

public class TitleItem : MonoBehaviour
{
	TextMeshPro tm;

	Vector3 originalPos;
	Vector3 startingPos;
	bool start;

	float xVelocity, yVelocity, zVelocity;
	float colorStep;

	void Start()
	{
		tm = GetComponent<TextMeshPro>();

		start = false;

        originalPos = transform.localPosition;

        // The int overload of Random.Range gives whole-number offsets from -30 to 29 on x and y,
        // while z is set to -50.
        startingPos = new Vector3(originalPos.x + Random.Range(-30, 30), originalPos.y + Random.Range(-30, 30), -50);

        transform.localPosition = startingPos;

        StartCoroutine(WaitThenStart());
	}

    IEnumerator WaitThenStart()
    {
        yield return new WaitForSeconds(Random.Range(0, .75f));
        start = true;
    }

	void Update()
	{
		if(start)
		{
			// Each axis is smoothed separately with its own velocity over about 0.2 s. Once within
			// 0.01 units, the text snaps to its place and the glide stops.
			if(Vector3.Distance(originalPos, transform.localPosition) > .01f)
			{
				transform.localPosition = new Vector3(
					Mathf.SmoothDamp(transform.localPosition.x, originalPos.x, ref xVelocity, .2f),
					Mathf.SmoothDamp(transform.localPosition.y, originalPos.y, ref yVelocity, .2f),
					Mathf.SmoothDamp(transform.localPosition.z, originalPos.z, ref zVelocity, .2f)
				);
			}
			else
			{
				transform.localPosition = originalPos;
				start = false;
			}
		}
		else
		{
			// The fade runs whenever no glide is active, including during the random delay, and
			// advances 0.05 per frame, so it ends after about 20 frames. colorStep is never reset,
			// so a Y replay does not repeat the fade.
			if(colorStep < 1)
			{
				tm.color = Color.Lerp(Color.red, Color.white, colorStep);
				colorStep += .05f;
			}
		}

		if(Input.GetKeyDown(KeyCode.Y))
		{
            transform.localPosition = startingPos;
			StartCoroutine(WaitThenStart());
		}
	}
}
