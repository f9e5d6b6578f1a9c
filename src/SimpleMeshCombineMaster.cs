/*
 * Component holding a single inspector flag, generateLightmapUV, with no behaviour.
 */
using UnityEngine;


public class SimpleMeshCombineMaster : MonoBehaviour {

	public bool generateLightmapUV;
}
