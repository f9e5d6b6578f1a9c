using UnityEngine;

using PELDADOR.Networking2;

public class Consumable : NetworkObject
{
    public CharacterAttribute attribute;
    public NFFloat            value;
}
