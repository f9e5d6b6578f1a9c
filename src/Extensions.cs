/*
 * Owner gives the owner id of the Actor on the same object, or 0 when there is none; Owned
 * compares that id with the context's connection id.
 */
using UnityEngine;
using PELDADOR.Networking2;

public static class Extensions
{
    public static int Owner(this NetworkBehaviour networkBehaviour)
    {
        Actor actor = networkBehaviour.GetComponent<Actor>();

        if (actor == null)
            return 0;

        return actor.Owner.Value;
    }

    public static bool Owned(this NetworkBehaviour networkBehaviour)
    {
        return networkBehaviour.Context.ConnectionId == networkBehaviour.Owner();
    }
}
