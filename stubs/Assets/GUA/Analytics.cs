// Stand-in for the analytics asset's Analytics component (Strobotnik.GUA): the scene object that
// holds the shared tracker `gua`. The tracker exists from the start, so the game's calls work
// whether or not the component is in the scene.
using UnityEngine;

namespace Strobotnik.GUA
{
    public class Analytics : MonoBehaviour
    {
        public static GoogleUniversalAnalytics gua = new GoogleUniversalAnalytics();
    }
}
