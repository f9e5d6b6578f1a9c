/// <summary>
/// ConsumableEffectMethod defines how a consumable applies its amount.
/// </summary>
public enum ConsumableEffectMethod {
    Base,
    PercentageOfCurrent,
    PercentageOfMax,
    Set
}
