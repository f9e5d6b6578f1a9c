using UnityEngine;

public class AvatarPrefabHolder : MonoBehaviour {

    public static AvatarPrefabHolder instance;
    public GameObject[] AvatarPrefabs = new GameObject[0];
    // Display copies of the avatar prefabs (no networking or gameplay parts), named the same
    public GameObject[] StrippedAvatarPrefabs = new GameObject[0];

    void Awake()
    {
        instance = this;
    }

    public GameObject GetAvatarPrefab(string prefabName)
    {
        return FindByName(AvatarPrefabs, prefabName);
    }

    public GameObject GetStrippedAvatarPrefab(AvatarInstance avatarInstance)
    {
        return FindByName(StrippedAvatarPrefabs, avatarInstance.AvatarName);
    }

    GameObject FindByName(GameObject[] prefabs, string prefabName)
    {
        foreach(GameObject prefab in prefabs)
        {
            if(prefab.name == prefabName)
            {
                return prefab;
            }
        }
        return null;
    }
}
