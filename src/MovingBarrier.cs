/*
 * Barrier body that makes its MovingBarrierManager pick the next node when it runs into something
 * in its path.
 */
using UnityEngine;

[RequireComponent(typeof(PositionSync))]
[RequireComponent(typeof(CollisionMaterials))]
[RequireComponent(typeof(Rigidbody))]
public class MovingBarrier : MonoBehaviour
{
    MovingBarrierManager Manager;
    
    void Start()
    {
        // Found up the hierarchy, so the barrier must sit under its manager.
        Manager = GetComponentInParent<MovingBarrierManager>();
        this.gameObject.isStatic = false;
    }

    /// <summary>
    /// Counts only when a ray from the barrier at height 0.1 toward the current node passes through
    /// the same CollisionMaterials object that was hit; side and rear contacts are ignored.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.GetComponent<CollisionMaterials>())
        {
            Ray r = new Ray(new Vector3(transform.position.x, .1f, transform.position.z), Manager.Direction);
            foreach (RaycastHit h in Physics.RaycastAll(r))
            {
                if (h.collider.gameObject.GetComponentInParent<CollisionMaterials>() == collision.collider.gameObject.GetComponentInParent<CollisionMaterials>())
                {
                    Manager.SetNextNode();
                    return;
                }
            }
            return;
        }
        return;
    }

}
