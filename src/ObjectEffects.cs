/*
 * Serializable pair of attribute and consumable effect arrays.
 */
using System;
using UnityEngine;

[Serializable]
public class ObjectEffects
{
    public AttributeEffect[] attributeEffects;
    public ConsumableEffect[] consumableEffects;
}
