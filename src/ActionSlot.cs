/*
 * Derives from NetworkObject and holds an NFBool Expending and an NFFloat DamageModifier.
 */
using UnityEngine;
using PELDADOR.Networking2;

public class ActionSlot : NetworkObject
{
    public NFBool Expending;
    public NFFloat DamageModifier;
}
