using UnityEngine;
using UnityEngine.UI;

public class AchievementObj : MonoBehaviour
{
    public Image icon;
    public Text achievementName;
    public Text description;
    public GameObject activeBG;

    public Achievement Achievement
    {
        set
        {
            Achievement_t a = SteamStatsAndAchievements.Instance.GetAchievement_T(value.ToString());

            achievementName.text = a.m_strName;
            description.text = a.m_strDescription;
            icon.sprite = SteamStatsAndAchievements.Instance.FindAchievementImage(value);
            activeBG.SetActive(a.m_bAchieved);
        }
    }
}
