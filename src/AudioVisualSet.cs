/*
 * Serializable set of prefab and sound names for a shot's bullet, firing, charge, bounce and end,
 * with a volume for each sound.
 */
using System;
using UnityEngine;

[Serializable]
public class AudioVisualSet {
    [Header("Visuals")]
    public string bulletPrefabName;
    public string firingPrefabName;
    public string endPrefabName;
    public string chargePrefabName;
    public string bouncePrefabName;

    [Header("Audio")]
    public string firingSoundName;
    public string endSoundName;
    public string chargeSoundName;
    public string bounceSoundName;

    /// <summary>
    /// Volumes default to full, and the inspector limits them to the range 0 to 1.
    /// </summary>
    [Range(0f,1f)] public float firingSoundVol = 1f;
    [Range(0f, 1f)] public float endSoundVol = 1f;
    [Range(0f, 1f)] public float chargeSoundVol = 1f;
    [Range(0f, 1f)] public float bounceSoundVol = 1f;
}
