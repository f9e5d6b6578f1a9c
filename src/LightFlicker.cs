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
    Light attachedLight;

    float originalIntensity;

    float step = 0;

	// Use this for initialization
	void Start ()
    {
        attachedLight = GetComponent<Light>();
        originalIntensity = attachedLight.intensity;
        attachedLight.intensity = 0;
        attachedLight.enabled = true;
	}

    // Update is called once per frame
    void Update ()
    {
        if (attachedLight.intensity < originalIntensity)
        {
            Debug.Log("Pip");
            attachedLight.intensity = Mathf.Lerp(0, originalIntensity, step);

            // Each frame step grows by a tenth of the frame's seconds, so the light fades in over
            // ten seconds whenever it starts.
            step = step + (Time.deltaTime * 0.1f);
        }
        else
        {
            Debug.Log("done");
            attachedLight.intensity = originalIntensity;
            Destroy(this);
        }
	}

    IEnumerator Flicker()
    {
        for (int i = 0; i < Random.Range(1, 4); i++)
        {
            attachedLight.enabled = false;
            yield return new WaitForSeconds(0.02f);

            attachedLight.enabled = true;
            yield return new WaitForSeconds(Random.Range(0.1f, 0.2f));
        }
    }
}
