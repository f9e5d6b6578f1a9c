/*
 * Gives spawned network objects a limited lifetime: a Timer calls the NetworkBehaviour's Remove
 * when it runs out, and only the server ticks it. Start supplies a 10-second default unless
 * SetTimer has already run. SetTimer picks a path: projectiles get a plain removal timer, and
 * objects with particles, lights or audio first stop emitting, dim, silence loops and lose their
 * colliders, then are removed two seconds later. On destruction, the server unregisters the
 * object, spawns the projectile's end visual (as a lingering area effect when ProxDuration is
 * positive) and ends the projectile.
 */
using PELDADOR.Networking2;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DestroyAfterDuration : MonoBehaviour
{
	public TanxContext TanxContext
	{
		get { return (TanxContext)GetComponent<NetworkBehaviour>().Context; }
	}

	public TanxController TanxController
	{
		get { return TanxContext.tanxController; }
	}

	public Timer DurationTimer { get; set; }

	public bool TimerSet;

	public bool Destroyed;
    /// <summary>
    /// Original intensities recorded in Start; WaitThenDimLighting lowers each light by a fiftieth
    /// of this value per step.
    /// </summary>
    public Dictionary<Light, float> lightIntesityDict = new Dictionary<Light, float>();

	void Start()
	{
		
		// A timer set by SetTimer before Start ran is kept.
		if (DurationTimer == null)
		{
			DurationTimer = new Timer(GetComponent<NetworkBehaviour>().Remove, 10);
		}
		if (GetComponentsInChildren<Light>().Length != 0)
		{
			foreach (Light light in GetComponentsInChildren<Light>())
            {
                lightIntesityDict[light] = light.intensity;
				light.renderMode = LightRenderMode.ForcePixel;
            }
		}

		
	}

	void Update()
	{
        // Only the server ticks the timer, so only the server triggers Remove.
        if (GetComponent<NetworkBehaviour>().IsServer)
        {
            DurationTimer.Update();
        }
	}

	/// <summary>
	/// Remove this after x amount of secs.
	/// </summary>
	/// <param name="duration"></param>
	public void SetTimer(float duration, bool overridable = false)
	{
		// Once a timer is set, a later positive duration is ignored unless overridable:
		// SetTimer(5) then SetTimer(3) keeps 5, while SetTimer(3, true) replaces it; a zero
		// duration always passes.
		if (TimerSet && duration > 0f && !overridable) { return; }
		TimerSet = true;
		// Zero duration marks the object Destroyed; an effect-over-time controller has its actor
		// visuals cleared and is destroyed before the wind-down runs with no wait, while a
		// projectile without one is removed after 0.01 seconds.
		if (duration == 0f)
		{
			Destroyed = true;
			if (GetComponent<EffectOverTimeController>())
            {
                EffectOverTimeController eoc = GetComponent<EffectOverTimeController>();
                for (int i = 0; i < eoc.actorsInRange.Count; i++)
                {
                    eoc.RemoveActorVisuals(eoc.actorsInRange[i]);
                }
				Destroy(GetComponent<EffectOverTimeController>());
			}
            else if (GetComponent<Projectile>())
            {
                DurationTimer = new Timer(GetComponent<NetworkBehaviour>().Remove, .01f);
                return;
            }
		}
        else if (GetComponent<Projectile>())
        {
            DurationTimer = new Timer(GetComponent<NetworkBehaviour>().Remove, duration);
            return;
        }

        if (GetComponent<Projectile>())
        {
            StartCoroutine(WaitThenSetAsTerminated(duration));
        }

		//IF this has any particle systems attached, turn off their emission first then destroy it after a couple seconds. Gives particles time to die.
		if (GetComponentsInChildren<ParticleSystem>().Length != 0 || GetComponentsInChildren<Light>().Length != 0 || GetComponentsInChildren<AudioSource>().Length != 0)
		{
			StopAllCoroutines();
			if (GetComponentsInChildren<ParticleSystem>().Length != 0)
			{
				StartCoroutine(WaitThenStopEmitting(duration));
			}
			if (GetComponentsInChildren<Light>().Length != 0)
			{
				StartCoroutine(WaitThenDimLighting(duration));
			}

			if (GetComponentsInChildren<AudioSource>().Length != 0)
			{
				StartCoroutine(WaitThenStopSound(duration));
			}
            StartCoroutine(WaitThenStopTicking(duration));
			DurationTimer = new Timer(GetComponent<NetworkBehaviour>().Remove, duration + 2f);
		}
		else
		{
			DurationTimer = new Timer(GetComponent<NetworkBehaviour>().Remove, duration);
		}
	}

	public void OnDestroy()
	{
		// Cleanup and end effects run only on the server.
		if (!GetComponent<NetworkBehaviour>().IsServer) { return; }
		if (TanxContext.SpawnedObjects.Contains(gameObject))
		{
			TanxContext.SpawnedObjects.Remove(gameObject);
		}

		//Handle ending of projectiles and instance visuals
		if (GetComponent<Projectile>())
		{
			ActionInfo actionInfo = GetComponent<Projectile>().ActionInfo;
			Projectile proj = GetComponent<Projectile>();
			//Instance
			if (PrefabHolder.instance.CheckVisualIntegrity(actionInfo.ProjectileInfo.audioVisualSet.endPrefabName))
			{
				var endEffect = proj.ActorAttributes.TanxController.tanxContext.CreateVisualEffect(transform.position, actionInfo.ProjectileInfo.audioVisualSet.endPrefabName, transform.rotation.eulerAngles.y);
				
				// With a positive ProxDuration the end visual becomes an area effect: its own
				// timer is set as overridable so it replaces any earlier one, and the new
				// controller copies the action settings plus the projectile's team, owner and
				// damage modifier; the end prefab must carry a DestroyAfterDuration.
				if (actionInfo.ProxDuration > 0)
				{
					endEffect.GetComponent<DestroyAfterDuration>().SetTimer(actionInfo.ProxDuration, true);
					var eoc = endEffect.AddComponent<EffectOverTimeController>();
					eoc.actionInfo = actionInfo;
					eoc.isUltimate = actionInfo.IsUltimate;
					eoc.needsSight = actionInfo.FlamerMechanics;
					eoc.interval = actionInfo.Interval;
					eoc.teamIndex = proj.GetComponent<Attributes>().Team.Value;
					eoc.hasOwner = true;
					eoc.ownerTransform = proj.ActorAttributes.transform;
					eoc.OnlyEffectClosest = actionInfo.OnlyEffectClosest;
					eoc.damageMod = proj.DamageMod;
					foreach (Effect effect in actionInfo.Effects)
					{
						eoc.effects.Add(effect);
					}
				}
                
                //This block of code determines how much bigger the blast should be at the server to produce the same size and timing as of the client imediately upon firing.
                //(Linearly maps the server/client actions blast raduii to one another)
                float sizeMod = 1;
                if (proj.GetRawAction() != null && proj.GetRawAction().BlastRadius > 0)
                {
                    // Scale follows the ratio of blast radii, so a radius of 6 against a raw
                    // radius of 4 scales the effect by 1.5; without a positive raw radius it stays
                    // 1.
                    sizeMod = (actionInfo.BlastRadius) / (proj.GetRawAction().BlastRadius);
                }

                endEffect.transform.localScale = new Vector3(endEffect.transform.localScale.x * sizeMod, endEffect.transform.localScale.y * sizeMod, endEffect.transform.localScale.z * sizeMod);
            }
		}

		if (GetComponent<Projectile>())
		{
			// Runs for every projectile, whether or not an end visual was spawned.
			GetComponent<Projectile>().ProjectileEnd();
			GetComponent<Projectile>().Terminated = true;
		}
	}

	/// <summary>
	/// After the wait, clears the controller's actor visuals, removes the controller and destroys
	/// all child colliders.
	/// </summary>
	private IEnumerator WaitThenStopTicking(float waitSec)
	{
		yield return new WaitForSeconds(waitSec);
		var eoc = GetComponent<EffectOverTimeController>();
		if (eoc)
        {
			for (int i = 0; i < eoc.actorsInRange.Count; i++)
			{
				eoc.RemoveActorVisuals(eoc.actorsInRange[i]);
			}
			Destroy(eoc);
		}
		
		foreach (var col in GetComponentsInChildren<Collider>())
		{
			Destroy(col);
		}
	}

	private IEnumerator WaitThenStopEmitting(float waitSec)
	{
		yield return new WaitForSeconds(waitSec);
		foreach (ParticleSystem particle in GetComponentsInChildren<ParticleSystem>())
		{
			particle.Stop();
		}
	}

	private IEnumerator WaitThenSetAsTerminated(float waitSec)
	{
		yield return new WaitForSeconds(waitSec);
		GetComponent<Projectile>().Terminated = true;
	}

	private IEnumerator WaitThenStopSound(float waitSec)
	{
		yield return new WaitForSeconds(waitSec);
		foreach (AudioSource source in GetComponentsInChildren<AudioSource>())
		{
			// Only looping sources are stopped; one-shot sounds play to their end.
			if (source.loop)
				source.Stop();
		}
	}

	private IEnumerator WaitThenStopAllSounds(float waitSec)
	{
		yield return new WaitForSeconds(waitSec);
		foreach (AudioSource source in GetComponentsInChildren<AudioSource>())
		{
			source.Stop();
		}
	}

	/// <summary>
	/// After the wait, lowers every lit child light by a fiftieth of its recorded intensity about
	/// every 0.01 seconds, roughly fifty steps, until none is above zero.
	/// </summary>
	private IEnumerator WaitThenDimLighting(float waitSec)
	{
		yield return new WaitForSeconds(waitSec);
		bool allLightsOff = false;
		while (!allLightsOff)
		{
			yield return new WaitForSeconds(.01f);
			bool allOff = true;
			foreach (Light light in GetComponentsInChildren<Light>())
			{
				if (light.intensity > 0)
                {
                    allOff = false;
                    light.intensity -= lightIntesityDict[light] / 50;
				}
			}
			if (allOff)
			{
				allLightsOff = true;
			}
		}
	}
}
