using UnityEngine;

public class MapHolder : MonoBehaviour {

    public static MapHolder instance;
    public Planet[] planets = new Planet[0];
    public Map TutorialMap;

    void Awake()
    {
        instance = this;
    }
}
