using UnityEngine;

public class LightFader : MonoBehaviour {

    public float speedMod = 3;
    private Light attachedLight;
    private float interval;
    // Use this for initialization
    void Start () {
        attachedLight = GetComponent<Light>();

        interval = attachedLight.intensity / 50 * speedMod;
    }
	
	// Update is called once per frame
	void Update () {
		if(attachedLight.intensity > 0)
        {
            attachedLight.intensity -= interval;
        }
        else
        {
            Destroy(this);
        }
	}
}
