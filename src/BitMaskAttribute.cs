/*
 * Attribute for inspector fields that carries a type in propType.
 */
using System;
using UnityEngine;

public class BitMaskAttribute : PropertyAttribute
{
    public System.Type propType;

    public BitMaskAttribute(System.Type aType)
    {
        propType = aType;
    }
}
