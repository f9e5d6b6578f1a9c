/*
 * The collision materials an object is made of. Materials is what effects, projectiles and the AI
 * read; the StartingMaterials set in the inspector are copied into it, each material once, on Awake,
 * on Start and whenever ProcessStartingCollisionMaterials is called.
 */
using System.Collections.Generic;
using UnityEngine;

public class CollisionMaterials : MonoBehaviour
{
    public CollisionMaterial[] StartingMaterials = new CollisionMaterial[0];
    public List<CollisionMaterial> Materials = new List<CollisionMaterial>();

    void Awake()
    {
        ProcessStartingCollisionMaterials();
    }

    void Start()
    {
        ProcessStartingCollisionMaterials();
    }

    public void ProcessStartingCollisionMaterials()
    {
        if (Materials == null)
        {
            Materials = new List<CollisionMaterial>();
        }
        if (StartingMaterials == null)
        {
            return;
        }
        foreach (CollisionMaterial material in StartingMaterials)
        {
            if (material != null && !Materials.Contains(material))
            {
                Materials.Add(material);
            }
        }
    }
}
