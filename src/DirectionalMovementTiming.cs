/*
 * Moves an object along a straight line worked out from synced direction, start position, start
 * time and speed against server time, so each peer computes the same position without streaming
 * positions. The server reads the Speed attribute every frame and rebases the start point when the
 * speed changes. While server time is still before the start time, lit renderers, particle
 * emission and lights are switched off and remembered, then switched back on once the start time
 * passes.
 */
using PELDADOR.Networking2;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Attributes))]
public class DirectionalMovementTiming : NetworkBehaviour
{
	public NFVector3 Direction;
	public NFVector3 StartPosition;
	public NFFloat StartTime;
	public NFFloat Speed;

	Dictionary<Component, bool> enabledComponents = new Dictionary<Component, bool>();

	public void ChangeDirection(Vector3 direction)
	{
		Direction.Value = direction;
		// Rebasing at the current position with height fixed at 0.5 keeps the object from jumping
		// when its direction changes.
		StartPosition.Value = new Vector3(transform.position.x, 0.5f, transform.position.z);
		StartTime.Value = Context.ServerTime;
	}

	public void ChangeSpeed(float speed)
	{
		// Rebasing only on a real change keeps the distance already travelled; without the check,
		// the start point would reset every frame.
		if (!Mathf.Approximately(Speed.Value, speed))
		{
			Speed.Value = speed;
			StartPosition.Value = new Vector3(transform.position.x, 0.5f, transform.position.z);
			StartTime.Value = Context.ServerTime;
		}
	}

	void Update()
	{
		if (!Context) { return; }
		if (Context.ConnectionType == ConnectionType.Server)
		{
			//Update the speed based on attribute
			ChangeSpeed(GetComponent<Attributes>().GetAttributeValue(CharacterAttribute.Speed));
		}

		// A negative elapsed time means movement is scheduled for the future, so visuals stay
		// hidden until then.
		if (Context.ServerTime - StartTime.Value < 0)
		{
			foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
			{
				if (renderer.enabled)
				{
					renderer.enabled = false;
					enabledComponents[renderer] = true;
				}
			}
			
			foreach (ParticleSystem particle in GetComponentsInChildren<ParticleSystem>())
			{
				if (particle.emission.enabled)
				{
					var emission = particle.emission;
					emission.enabled = false;
					enabledComponents[particle] = true;
				}
			}

			foreach (Light light in GetComponentsInChildren<Light>())
			{
				if (light.enabled)
				{
					light.enabled = false;
					enabledComponents[light] = true;
				}
			}
		}
		else
        {
			// Entries are never removed, so these components are enabled again on every later
			// frame; the null checks skip ones that have been destroyed.
			foreach(var pair in enabledComponents)
            {
				if (pair.Key is ParticleSystem particle && particle != null)
				{
						var emission = particle.emission;
						emission.enabled = true;
				}

				if (pair.Key is Renderer renderer && renderer != null)
				{
					renderer.enabled = true;
				}

				if (pair.Key is Light light && light != null)
				{
					light.enabled = true;
				}
			}
		}

		// Position is the start point plus the unit direction times elapsed time times the current
		// Speed attribute, so 2 seconds at speed 3 puts it 6 units along; the synced Speed field
		// is not read here.
		transform.position = StartPosition.Value + (Direction.Value.normalized * (Context.ServerTime - StartTime.Value) * GetComponent<Attributes>().GetAttributeValue(CharacterAttribute.Speed));

		// Turns the object to face along its direction of travel.
		transform.LookAt(transform.position + Direction.Value);
	}
}
