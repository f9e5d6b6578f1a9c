using UnityEngine;

public class CoreHolder : MonoBehaviour {

    public static CoreHolder instance;
    public Core[] cores = new Core[0];

    void Awake()
    {
        instance = this;
    }

    public Core GetCore(string guid)
    {
        foreach(Core core in cores)
        {
            if(core.Guid == guid)
            {
                return core;
            }
        }
        return null;
    }
}
