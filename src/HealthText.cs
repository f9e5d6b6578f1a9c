using UnityEngine.UI;
using UnityEngine;

public class HealthText : MonoBehaviour
{
    public TextMesh TextMesh;
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update ()
    {
        Attributes atr = GetComponent<Attributes>();
    }
}
