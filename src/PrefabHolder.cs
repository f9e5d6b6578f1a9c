using UnityEngine;

public class PrefabHolder : MonoBehaviour {

    public static PrefabHolder instance;
    public GameObject[] Prefabs = new GameObject[0];

    void Awake()
    {
        instance = this;
    }

    public GameObject GetPrefab(string prefabName)
    {
        foreach(GameObject prefab in Prefabs)
        {
            if(prefab.name == prefabName)
            {
                return prefab;
            }
        }
        return null;
    }

    // True when a visual of that name can be created: the name is set and a prefab has it
    public bool CheckVisualIntegrity(string prefabName)
    {
        if(string.IsNullOrEmpty(prefabName))
        {
            return false;
        }
        return GetPrefab(prefabName) != null;
    }
}
