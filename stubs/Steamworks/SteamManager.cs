// Stands in for the companion script shipped beside the Steam client API (Steamworks): the one
// SteamManager object, made on first use if the scene has none, kept across scenes. It starts the
// client in Awake (Initialized tells whether that worked), raises the Steam callbacks every frame
// and shuts the client down when it is destroyed.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    private static SteamManager instance;
    private bool initialized;

    public static bool Initialized
    {
        get
        {
            if (instance == null)
                new GameObject("SteamManager").AddComponent<SteamManager>();
            return instance != null && instance.initialized;
        }
    }

    private void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        initialized = SteamAPI.Init();
        if (!initialized)
            Debug.LogError("[Steamworks] SteamAPI.Init() failed: the user may already be running the game.");
    }

    private void Update()
    {
        if (initialized)
            SteamAPI.RunCallbacks();
    }

    private void OnDestroy()
    {
        if (instance != this)
            return;
        instance = null;
        if (initialized)
            SteamAPI.Shutdown();
    }
}
