/*
 * Jitters the camera's local position around its starting position while a shake counter runs
 * down, then restores it.
 */
using UnityEngine;

public class ScreenShaker : MonoBehaviour
{
    Camera cam;
    Vector3 originalPos;

    public float shakeAmount = 0.2f;
    public float decreaseFactor = 1f;
    public float intensity;
    float shake;

    // Start is called before the first frame update
    void Start()
    {
        cam = GetComponent<Camera>();
        originalPos = transform.localPosition;
    }

    // Update is called once per frame
    void Update()
    {
        if (shake > 0)
        {
            cam.transform.localPosition = originalPos + Random.insideUnitSphere * shakeAmount;
            shake -= Time.deltaTime * decreaseFactor;
        }
        else
        {
            shake = 0;
            cam.transform.localPosition = originalPos;
        }
    }

    /// <summary>
    /// Intensity sets both the jitter radius and the duration: with decreaseFactor 1, Shake(0.5)
    /// jitters within 0.5 units for about half a second.
    /// </summary>
    public void Shake(float intensity)
    {
        shakeAmount = intensity;
        shake = intensity;
    }
}
