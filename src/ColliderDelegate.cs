/*
 * Gives a callback signature that takes one Unity Collider and returns nothing.
 */
using UnityEngine;

public delegate void ColliderDelegate(Collider collider);
