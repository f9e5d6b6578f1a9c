using System;

/// <summary>
/// One step of a movement chain: for duration seconds the AI heads for the target direction turned
/// by degreesFromTarget, at its speed times speedMutliplier.
/// </summary>
[Serializable]
public class AIMovement
{
    public float duration = 1f;
    public float degreesFromTarget;
    public float speedMutliplier = 1f;
}
