/// <summary>
/// Exposes an effect read-only: its target CharacterAttribute, amount, duration, EffectMethod and
/// two flags.
/// </summary>
public interface IAttributeEffect
{
    CharacterAttribute CharacterAttribute { get; }
    float Amount { get; }
    float Duration { get; }
    EffectMethod EffectMethod { get; }
    bool CanStack { get; }
    bool StopUltiGeneration { get; }
}
