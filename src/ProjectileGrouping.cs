/*
 * Plain holder of projectile GameObjects grouped as one set.
 */
using UnityEngine;

public class ProjectileGrouping
{
    public GameObject[] Projectiles;
}
