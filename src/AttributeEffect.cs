/*
 * Describes one modifier on a CharacterAttribute (amount, how it combines, duration, stacking) and
 * exposes it through IAttributeEffect. AttributeEffectInstance pairs such an effect with a timer,
 * which Attributes compares with Time.time to expire the effect.
 */
using UnityEngine;
using System;
using PELDADOR.Networking2;

[Serializable]
public class AttributeEffect : IAttributeEffect
{
    public CharacterAttribute characterAttribute;
    public float amount;
    [HideInInspector]
    public float duration;
    public float durationOverride;

    public EffectMethod effectMethod;

    public bool canStack = false;

    public bool stopUltiGeneration = false;

    #region IAttributeEffect

    public CharacterAttribute CharacterAttribute
    {
        get { return characterAttribute; }
    }
    public float Amount
    {
        get { return amount; }
    }
    /// <summary>
    /// Any positive durationOverride wins over the duration assigned at runtime, and zero or
    /// negative leaves duration in force; for example, override 5 with duration 2 reads 5.
    /// </summary>
    public float Duration
    {
        get
        {
            if(durationOverride > 0)
            {
                return durationOverride;
            }
            else
            {
                return duration;
            }
        }
        set
        {
            duration = value;
        }
    }
    public EffectMethod EffectMethod
    {
        get { return effectMethod; }
    }

    public bool CanStack
    {
        get { return canStack; }
    }

    public bool StopUltiGeneration
    {
        get { return stopUltiGeneration; }
    }

    #endregion
}

public class AttributeEffectInstance : NetworkObject
{
    public AttributeEffect effect;
    public float timer;
}
