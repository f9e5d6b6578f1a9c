/*
 * Adds AddQueue to the render queue of this object's material. With no Renderer, it uses a
 * Projector's material after 0.1 seconds.
 */
using UnityEngine;

public	class	ExplosionsShaderQueue : MonoBehaviour {

	public int AddQueue = 1;
	private Renderer rend;

	private void	Start () {
		rend = GetComponent<Renderer>();
		if (rend != null)
			rend.sharedMaterial.renderQueue += AddQueue;
		else
			Invoke ("SetProjectorQueue",0.1f);
	}
	
	void SetProjectorQueue()
	{
		var projector = GetComponent<Projector>();
		projector.material.renderQueue += AddQueue;
	}
	
	//Reset to default material queue
	void	OnDisable()
	{
		// A queue of -1 brings back the shader's own queue on the shared material.
		if (rend != null)
			rend.sharedMaterial.renderQueue = -1;
	}
}
