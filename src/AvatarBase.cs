/*
 * Shared avatar settings on top of Item: description, base health, speed, and reload, cooldown,
 * impairment and damage modifiers.
 */
using UnityEngine;

public class AvatarBase : Item {

    [Header("Avatar Settings")]
    public string AvatarDescription;
    public float MaxHealth = 100;
    public float Speed = 3;
    public float ReloadModifier = 1;
    public float CooldownModifier = 1;
    public float ImpairmentModifier = 1;
    public float DamageModifier;

    public AvatarEnhancement[] OtherEnhancements; //passive stuff like cooldown & reload modifier
}
