/*
 * Relays trigger contacts from this object's box collider to the ActableTerrain found on it or a
 * parent: entering and staying add the collider, and leaving removes it.
 */
using UnityEngine;

public class ActableTerrainCollider : MonoBehaviour
{
    private ActableTerrain actableTerrain;
    private BoxCollider boxCollider;

    // Start is called before the first frame update
    private void Start()
    {
        boxCollider = GetComponent<BoxCollider>();
        // Forced to a trigger so the callbacks below fire instead of solid collisions.
        boxCollider.isTrigger = true;
        actableTerrain = GetComponentInParent<ActableTerrain>();
    }

    void OnTriggerEnter(Collider other)
    {
        if (actableTerrain)
        {
            actableTerrain.AddEffectedPlayer(other);
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (actableTerrain)
        {
            actableTerrain.AddEffectedPlayer(other);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (actableTerrain)
        {
            actableTerrain.RemoveEffectedPlayer(other);
        }
    }
}
