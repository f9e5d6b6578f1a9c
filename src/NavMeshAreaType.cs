/// <summary>
/// NavMeshAreaType defines the kind of navigation area a character moves on.
/// </summary>
public enum NavMeshAreaType {
    Ground,
    Flyer
}
