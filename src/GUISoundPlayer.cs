/*
 * Plays interface click and hover sounds as one-shots on the attached AudioSource. Instance stays
 * null until Start has run.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class GUISoundPlayer : MonoBehaviour {

	public static GUISoundPlayer Instance;

	public AudioClip ClickSound;
	public AudioClip MouseOverSound;

	private AudioSource AudioSource;

	void Start () {
		Instance = this;
		AudioSource = GetComponent<AudioSource> ();
	}

	public void PlayClickSound() {
		PlayGUISound (ClickSound);
	}

	public void PlayMouseOverSound(){
		PlayGUISound (MouseOverSound);
	}

	public void PlayGUISound(AudioClip clip, float vol = 1f){
		AudioSource.PlayOneShot (clip, vol);
	}
}
