/// <summary>
/// SpawnLocation defines where on the caster something is spawned.
/// </summary>
public enum SpawnLocation {
    Center,
    Thruster,
    Mesh
}
