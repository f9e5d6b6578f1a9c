/*
 * Runs in edit mode too. It only stores the starting particlesScale, and Update is empty.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ExplosionsParticleSystemScaler : MonoBehaviour {

	public float particlesScale = 1;

    private float oldScale;

    private void Start()
    {
        oldScale = particlesScale;
    }

    private void Update () {
	}
}
