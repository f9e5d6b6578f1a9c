using UnityEngine;
using PELDADOR.NetworkUtils;
using PELDADOR.Networking2;

public class ActionSlot : NetworkObject
{
    public NFBool Expending;
    public NFFloat DamageModifier;
}
