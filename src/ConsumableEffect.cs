using System;

[Serializable]
public class ConsumableEffect
{
    public CharacterAttribute consumableAttribute;
    public float amount;

    public ConsumableEffectMethod effectMethod;
}
