/*
 * Shared sound player set in Awake. 2D sounds play on this object; a 3D sound gets an audio source
 * of its own at its position for the clip's length. Clips given by name are looked up in Clips.
 * Bonus announcements wait in bonusAudioQueue and play one after another. All play through SfxGroup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioClipHolder : MonoBehaviour {

    public static AudioClipHolder instance;
    public AudioMixer Mixer;
    public AudioMixerGroup SfxGroup;
    public AudioClip[] Clips = new AudioClip[0];

    public Queue<AudioClip> bonusAudioQueue = new Queue<AudioClip>();

    private AudioSource audioSource;
    private AudioSource bonusAudioSource;
    private float bonusAudioEnd;

    void Awake()
    {
        instance = this;
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.outputAudioMixerGroup = SfxGroup;
        bonusAudioSource = gameObject.AddComponent<AudioSource>();
        bonusAudioSource.outputAudioMixerGroup = SfxGroup;
    }

    void Update()
    {
        if (bonusAudioQueue.Count > 0 && Time.time >= bonusAudioEnd)
        {
            bonusAudioSource.clip = bonusAudioQueue.Dequeue();
            bonusAudioSource.Play();
            bonusAudioEnd = Time.time + bonusAudioSource.clip.length;
        }
    }

    public AudioClip GetClip(string clipName)
    {
        foreach (AudioClip clip in Clips)
        {
            if (clip && clip.name == clipName)
            {
                return clip;
            }
        }
        return null;
    }

    public void Play2DSound(AudioClip clip, float vol = 1f)
    {
        if (clip)
        {
            audioSource.PlayOneShot(clip, vol);
        }
    }

    public void Play2DSound(string clipName, float vol)
    {
        Play2DSound(GetClip(clipName), vol);
    }

    public void Play3DSound(string clipName, Vector3 pos, float vol)
    {
        AudioClip clip = GetClip(clipName);
        if (!clip)
        {
            return;
        }
        GameObject soundObject = new GameObject(clipName);
        soundObject.transform.position = pos;
        AudioSource source = soundObject.AddComponent<AudioSource>();
        source.clip = clip;
        source.volume = vol;
        source.spatialBlend = 1f;
        source.outputAudioMixerGroup = SfxGroup;
        source.Play();
        Destroy(soundObject, clip.length);
    }
}
