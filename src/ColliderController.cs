/*
 * Relays trigger contacts of this object as events: Collided once when another object starts to
 * touch it, Exited when that object leaves. A touching object is kept in alreadyCollided; taking it
 * out of there lets a contact that still goes on raise Collided again. Nothing is raised while the
 * component is disabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ColliderController : MonoBehaviour
{
    public event Action<Collider> Collided;
    public event Action<Collider> Exited;

    public List<GameObject> alreadyCollided = new List<GameObject>();

    void OnTriggerEnter(Collider other)
    {
        Collide(other);
    }

    void OnTriggerStay(Collider other)
    {
        Collide(other);
    }

    void OnTriggerExit(Collider other)
    {
        if (!enabled)
        {
            return;
        }
        alreadyCollided.Remove(other.gameObject);
        if (Exited != null)
        {
            Exited(other);
        }
    }

    void Collide(Collider other)
    {
        if (!enabled || alreadyCollided.Contains(other.gameObject))
        {
            return;
        }
        // Objects destroyed while touching never leave, so they are dropped here
        alreadyCollided.RemoveAll(go => go == null);
        alreadyCollided.Add(other.gameObject);
        if (Collided != null)
        {
            Collided(other);
        }
    }
}
