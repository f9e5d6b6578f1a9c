/*
 * Fades a light in once: it starts dark, brightens each frame toward its configured intensity,
 * then snaps to that value and removes this component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LightFlicker : MonoBehaviour
{
    AudioSource audioSource;
    Light Light;

    float originalIntensity;

    float step = 0;

	// Use this for initialization
	void Start ()
    {
        Light = GetComponent<Light>();
        originalIntensity = Light.intensity;
        Light.intensity = 0;
        Light.enabled = true;
	}

    // Update is called once per frame
    void Update ()
    {
        if (Light.intensity < originalIntensity)
        {
            Debug.Log(("Pip"));
            var newIntensity = Mathf.Lerp(0, originalIntensity, step);
            Light.intensity = newIntensity;

            // Each frame step grows by a tenth of the seconds since startup, so a light that
            // starts ten seconds in gains a full step per frame and finishes almost at once; Lerp
            // clamps any step above one.
            step = step + (Time.time * 0.1f);
        }
        else
        {
            Debug.Log(("done"));
            Light.intensity = originalIntensity;
            Destroy(this);
        }
	}

    IEnumerator Flicker()
    {
        for (int i = 0; i < Random.Range(1, 4); i++)
        {
            Light.enabled = false;
            yield return new WaitForSeconds(0.02f);

            Light.enabled = true;
            yield return new WaitForSeconds(Random.Range(0.1f, 0.2f));
        }
    }
}
