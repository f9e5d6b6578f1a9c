/*
 * Spawns the Analytics prefab on Awake unless an Analytics object already exists.
 */
using UnityEngine;
using Strobotnik.GUA;

public class AnalyticsLoader : MonoBehaviour
{
    public Analytics AnalyticsPrefab;

    void Awake()
    {
        if (FindObjectOfType<Analytics>() == null)
        {
            Instantiate(AnalyticsPrefab);
        }
    }
}
