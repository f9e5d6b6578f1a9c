using UnityEngine;

/// <summary>
/// Holds when the distance to the AI's target compares to range.
/// </summary>
[CreateAssetMenu(fileName = "defaultRangeCondition")]
public class RangeCondition : AICondition
{
    public float range;
}
