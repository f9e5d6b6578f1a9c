using UnityEngine;

public class BonusMessage
{
    public string bonusName;
    public Vector3 pos;
    public int streak;
}
