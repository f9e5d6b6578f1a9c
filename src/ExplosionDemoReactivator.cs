/*
 * Starting at once, toggles this object and all its children off and on every
 * TimeDelayToReactivate seconds, which replays their effects.
 */
using UnityEngine;

public class ExplosionDemoReactivator : MonoBehaviour {

	public float TimeDelayToReactivate = 3f;

	void Start() {
		InvokeRepeating("Reactivate", 0, TimeDelayToReactivate);
	}

	private void Reactivate() {
		foreach (var child in GetComponentsInChildren<Transform>()) {
			child.gameObject.SetActive(false);
			child.gameObject.SetActive(true);
		}
	} 
}
