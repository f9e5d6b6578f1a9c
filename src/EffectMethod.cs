/// <summary>
/// EffectMethod defines the type of effect method (either adding to the current, added percentage or overriting).
/// </summary>
public enum EffectMethod {
    Base,
    Percentage,
    Set
}
