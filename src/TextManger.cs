/*
 * Each T press advances textIndex, shows only the object at that position and hides the rest.
 * Because textIndex starts at 0, the first press shows the second object, and once it passes the
 * end all objects are hidden.
 */
using UnityEngine;

public class TextManger : MonoBehaviour {

	public GameObject[] TextObjs;

	float textIndex;

	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {

		if(Input.GetKeyDown(KeyCode.T)) {
			textIndex++;

			for(int i = 0; i < TextObjs.Length; i++) {
				if(i == textIndex)
					TextObjs[i].SetActive(true);
				else
					TextObjs[i].SetActive(false);
			}
		}
	}
}
