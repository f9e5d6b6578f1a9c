using UnityEngine;
using UnityEngine.UI;


public class BrawlPlayerItem : MonoBehaviour
{
    public GameObject AllyInfo;
    public Text     Name;
    public Text     AvatarName;
    public Image    Icon;
    public Transform CoreIconHolder;

    public GameObject EnemyInfo;
    public Text     EnemyName;
}
