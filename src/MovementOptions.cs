/// <summary>
/// MovementOptions defines the type of movement (directional or targeted).
/// </summary>
public enum MovementOptions {
    Directional,
    Targeted
}
