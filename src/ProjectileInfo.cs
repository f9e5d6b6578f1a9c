/*
 * Projectile asset: movement option and effects, collision material lists that Projectile compares
 * by name to decide bouncing or destruction, and its audio-visual set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "defaultProjectile")]
[Serializable]
public class ProjectileInfo : ScriptableObject
{
    [Header("General")]
    public MovementOptions movementOption;
    public AttributeEffect[] projectileEffects;
    public List<CollisionMaterial> collisionMaterials;
    public List<CollisionMaterial> affectedCollisionMaterials;
    public List<CollisionMaterial> destructingCollisionMaterials;

    [Header("Audio/Visual")]
    public AudioVisualSet audioVisualSet;
}
