/*
 * Builds the arena as a Map root with two child spheres, then registers the root with
 * Context.MatchNetworkBehaviours.
 */
using UnityEngine;
using UnityEngine.UI;
namespace PELDADOR.Networking2.Example
{
  public class MapCreator : Creator<Map>
  {
    protected override Map CreateBody()
    {
      Map map = new GameObject("Map").AddComponent<Map>();

      GameObject rightSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
      // The position is set in world space before parenting. The new root sits at the origin, so
      // the local offset ends up the same.
      rightSphere.transform.position = new Vector3(2, 0, 0);
      rightSphere.transform.parent = map.transform;

      GameObject leftSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
      leftSphere.transform.position = new Vector3(-2, 0, 0);
      leftSphere.transform.parent = map.transform;

      Context.MatchNetworkBehaviours(map.gameObject);

      return map;
    }
  }
}
