/*
 * Gathers the effect's child particle systems on start. On any instance that is not the server it
 * destroys every child collider, so only the server's copy collides.
 */
using System.Collections.Generic;
using UnityEngine;

public class VisualEffect : PELDADOR.Networking2.NetworkBehaviour {

	List<ParticleSystem> psList;

	void Start () {
		psList = new List<ParticleSystem>();

		foreach(ParticleSystem item in GetComponentsInChildren<ParticleSystem>()) {
			psList.Add(item);
		}

		if(!IsServer) {
			foreach(Collider item in GetComponentsInChildren<Collider>()) {
				Destroy(item);
			}
		}
	}
}
