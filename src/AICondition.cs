using UnityEngine;

/// <summary>
/// Base of the conditions a behaviour chain checks. They are assets so that a chain's list can hold
/// several kinds of condition.
/// </summary>
public class AICondition : ScriptableObject
{
    public ComparisonOperator comparisonOperator;
}
