using UnityEngine;

/// <summary>
/// Holds when the AI's remaining shots over its total clip size compare to chargeRatio.
/// </summary>
[CreateAssetMenu(fileName = "defaultChargeCondition")]
public class ChargeCondition : AICondition
{
    public float chargeRatio;
}
