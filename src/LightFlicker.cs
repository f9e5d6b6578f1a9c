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

            // Each frame step grows by a tenth of the frame's seconds, so the light fades in over
            // ten seconds whenever it starts.
            step = step + (Time.deltaTime * 0.1f);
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
