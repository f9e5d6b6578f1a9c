/// <summary>
/// CoreType defines the type of the core.
/// </summary>
public enum CoreType {
  Artillery,
  Hull,
  Tech,
  Ultimate,
  None
}
