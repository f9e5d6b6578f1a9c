/*
 * Collects its child MapSpawnEffectGroups on Start and reports whether all of them have finished
 * moving.
 */
using System.Linq;
using UnityEngine;

public class MapSpawnEffect : MonoBehaviour
{
    MapSpawnEffectGroup[] mapEffects;

    bool completed = false;
    bool allComplete
    {
        get
        {
            // True also when there are no groups.
            return !mapEffects.Where(mse => mse.complete == false).Any();
        }
    }

    //// Use this for initialization
    void Start ()
    {
        mapEffects = this.GetComponentsInChildren<MapSpawnEffectGroup>();
    }
}
