using UnityEngine;

/// <summary>
/// A collision material is known by its name only (mapCollisionMaterial, playerCollisionMaterial,
/// reflectableCollisionMaterial, notTraversable...): effects and projectiles compare names.
/// </summary>
[CreateAssetMenu(fileName = "defaultCollisionMaterial")]
public class CollisionMaterial : ScriptableObject
{
}
