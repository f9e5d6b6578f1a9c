/*
 * Holds a reference to an Actor and has no behaviour of its own.
 */
using UnityEngine;


public class Turret : MonoBehaviour
{
    public Actor actor;
}
