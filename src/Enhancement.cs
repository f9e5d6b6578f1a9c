/*
 * Serializable data for leveled enhancements with cost growth, plus a type and value modifier pair
 * used by Effect.
 */
using System;

[Serializable]
public class Enhancement {

	public string EnhancementName;
	public EnhancementType EnhancementType;
	public float PerLevelValue;
	public float StartingCost;
	public float CostMultiplier;
	public int NumOfLevels;

}

[Serializable]
public class EnhancementMod
{
	public EnhancementType EnhancementType;
	public float EnhancementValue;
}
