using System;

[Serializable]
public class AvatarEnhancement {

	public string EnhancementName;
	public CharacterAttribute Attribute;
	public float PerLevelValue;
	public float StartingCost;
	public int NumOfLevels;

}
