using UnityEngine;

/// <summary>
/// Finds the scene's AudioListener on first use and caches it, searching again while none is found
/// or the cached one was destroyed.
/// </summary>
public class AudioListenerHelper
{
    static AudioListener _AudioListener;
    public static AudioListener AudioListener
    {
        get
        {
            if (_AudioListener == null)
            {
                _AudioListener = GameObject.FindObjectOfType<AudioListener>();
            }

            return _AudioListener;
        }
    }
}
