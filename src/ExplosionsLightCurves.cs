/*
 * Each time the object is enabled, sets its Light's intensity from LightCurve. The curve is
 * stretched over GraphTimeMultiplier seconds and its value scaled by GraphIntensityMultiplier.
 */
using UnityEngine;

public class ExplosionsLightCurves : MonoBehaviour {

	public AnimationCurve LightCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
	public float GraphTimeMultiplier = 1;
	public float GraphIntensityMultiplier = 1;

	private bool canUpdate;
	private float startTime;

	private Light lightSourceRuntime;

	private void Awake()
	{
		lightSourceRuntime = GetComponent<Light>();
		lightSourceRuntime.intensity = LightCurve.Evaluate(0);
	}

	private void OnEnable()
	{
		startTime = Time.time;
		canUpdate = true;
	}

	private void Update ()
	{
		var currentTime = Time.time - startTime;
		if (canUpdate)
		{
			// For example, with a time multiplier of 2, the curve is read at 0.5 after 1 second.
			// Once the elapsed time reaches the multiplier, updates stop and the last intensity
			// stays.
			var currentIntensity = LightCurve.Evaluate(currentTime / GraphTimeMultiplier) * GraphIntensityMultiplier;
			lightSourceRuntime.intensity = currentIntensity;
		}
		if (currentTime >= GraphTimeMultiplier)
		{
			canUpdate = false;
		}
	}
}
