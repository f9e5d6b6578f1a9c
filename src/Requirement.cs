/// <summary>
/// ProximityEffectType defines the type of proximity effect we will have.
/// </summary>
public enum ProximityEffectType {
    None,
    CloserThan,
    FartherThan
}

public enum ComparisonOperator {
    LessThan,
    LessThanOrEqual,
    Equal,
    GreaterThanOrEqual,
    GreaterThan
}
