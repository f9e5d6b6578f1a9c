/*
 * Fills the popup's title, description and icon from a Steam achievement record, then plays its
 * animation and sound; the holder waits for that animation to end before showing the next one.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

public class AchievementPanel : MonoBehaviour
{
    public static AchievementPanel Instance;
    public Text TitleText;
    public Image Icon;
    public Text DescriptionText;
    public Animation anim;
    private AudioSource audioSource;

    void Start()
    {
        Instance = this;
        anim = GetComponentInChildren<Animation>();
        audioSource = GetComponent<AudioSource>();
    }

    /// <summary>
    /// Displays the given achievement.
    /// </summary>
    public void ShowAchievement(Achievement_t achievement)
    {
        if (achievement == null)
        {
            Debug.Log("Achievement is null!");
            return;
        }

        TitleText.text = achievement.m_strName;
        DescriptionText.text = achievement.m_strDescription;
        // The achieved icon is always used here, and it is null when the holder has no matching
        // set.
        Icon.sprite = AchievementHolder.instance.GetAchievedIcon(achievement.m_eAchievementID);

        anim.Play();
        audioSource.Play();
    }
}
