/*
 * Network component for projectiles; at Start it routes every child AudioSource into the shared
 * SFX mixer group.
 */
using UnityEngine;
using PELDADOR.Networking2;

public class ProjectileBehaviour : NetworkBehaviour
{
    void Start()
    {
        var audioSources = GetComponentsInChildren<AudioSource>();

        foreach (var source in audioSources)
        {
            source.outputAudioMixerGroup = AudioClipHolder.instance.SfxGroup;
        }
    }
}
