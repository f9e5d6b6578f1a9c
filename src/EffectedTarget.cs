using System;

/// <summary>
/// EffectedTarget defines the target that the effect should target.
/// </summary>
[Serializable]
public enum EffectedTarget {
    SelfOnCast,
    SelfOnGettingHit,
    TeamOnGettingHit,
    OtherTeamOnGettingHit,
    SelfOnApplying
}
