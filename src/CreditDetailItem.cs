/*
 * Floating credit text: on start it tilts to 60 degrees and moves up 2 units, drifts upward each
 * frame, and after 1.5 seconds fades both texts to a transparent copy of the primary color before
 * destroying itself. A bonus item skips all of this and is destroyed once its Animation stops
 * playing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CreditDetailItem : MonoBehaviour
{
	Color startColor, transColor;
	float step;
	bool fade;
	public bool bonus;

	public UnityEngine.UI.Text primaryText;
	public UnityEngine.UI.Text subText;

	void Start()
	{
		transform.rotation = Quaternion.Euler(new Vector3(60, 0, 0));
		transform.position = new Vector3(transform.position.x, transform.position.y + 2f, transform.position.z);

		startColor = primaryText.color;

		transColor = new Color(startColor.r, startColor.g, startColor.b, 0);

		StartCoroutine(WaitThenFade());


	}

	private IEnumerator WaitThenFade()
	{
		yield return new WaitForSeconds(1.5f);
		fade = true;

	}

	void Update()
	{
		if (bonus)
		{
			if (!GetComponent<Animation>().isPlaying)
			{
				Destroy(gameObject);
			}
			return;
		}

		transform.position = new Vector3(transform.position.x, transform.position.y + .005f, transform.position.z);
		if (fade)
		{
			if (step < 1)
			{
				primaryText.color = Color.Lerp(startColor, transColor, step);
				subText.color = Color.Lerp(startColor, transColor, step);
				// Step grows by 0.01 each frame, so the fade takes about 100 frames and runs
				// faster at higher frame rates; subText fades from the primary text's color, not
				// its own.
				step += .01f;
			}
			else
			{
				Destroy(gameObject);
			}


		}
	}


}
