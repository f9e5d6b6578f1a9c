using UnityEngine;

/// <summary>
/// Plays the background music: one clip at a time on its AudioSource, looped unless it is to be
/// played once (the post-game theme).
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class BackgroundMusicPlayer : MonoBehaviour {

	public static BackgroundMusicPlayer Instance;

	[HideInInspector]
	public AudioSource AudioSource;

	void Awake () {
		Instance = this;
		AudioSource = GetComponent<AudioSource> ();
	}

	public void SetBackgroundMusic(AudioClip clip, float vol = 1f, bool playOnce = false){
		AudioSource.Stop ();
		AudioSource.clip = clip;
		AudioSource.volume = vol;
		AudioSource.loop = !playOnce;
		if (clip) {
			AudioSource.Play ();
		}
	}
}
