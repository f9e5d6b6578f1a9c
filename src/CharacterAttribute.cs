/// <summary>
/// Names the character attributes an IAttributeEffect selects, including per-axis scale and on/off
/// states like Rooted.
/// </summary>
public enum CharacterAttribute {
    Speed,
    Health,
    ScaleX,
    ScaleY,
    ScaleZ,
    Rooted,
    Silenced,
    Armor,
    DamageBoost,
    Stealthed,
    HealthPerSecond,
    UltimateValue,
    GoThroughWalls,
    CooldownModifier,
    Immune,
    BlackHoleIntensity
}
