using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows one profile (a PlayerSave) on the start screen: in the profile list, as the selected
/// profile and in the delete window. Setting PlayerSave writes its details; null shows that
/// there is no profile.
/// </summary>
public class ProfileObj : MonoBehaviour
{
    public Text profileName;
    public Text details;

    private PlayerSave _PlayerSave;

    public PlayerSave PlayerSave
    {
        get { return _PlayerSave; }
        set
        {
            _PlayerSave = value;
            if (!details)
            {
                return;
            }
            if (value == null)
            {
                details.text = "No Profile";
                return;
            }

            details.text = value.PlayerName;
            if (value.IsHardcore)
            {
                details.text += "<color=#FF0000> (Hardcore)</color>";
            }
            if (value.LastUnlockedMap != null && value.LastUnlockedMap.Length >= 3)
            {
                int planetCount = MapHolder.instance ? MapHolder.instance.planets.Length : 0;
                float progress = value.GameCompleted ? 100f : planetCount == 0 ? 0f : (value.LastUnlockedMap[1] * 8 + value.LastUnlockedMap[2]) / (planetCount * 8f) * 100f;
                details.text += "\nProgress: " + progress.ToString("F1") + "%";
                details.text += "\nLast Map Unlocked: W" + (value.LastUnlockedMap[1] + 1) + "-" + (value.LastUnlockedMap[2] + 1);

                int difficultyIndex = value.LastUnlockedMap[0] + 1;
                if (difficultyIndex >= 0 && difficultyIndex < GlobalSettings.Instance.difficultySets.Length)
                {
                    details.text += "\nDifficulty: " + GlobalSettings.Instance.difficultySets[difficultyIndex].difficultyName;
                }
            }
            if (value.EndlessLevel > 0)
            {
                details.text += "\nBest Endless Run: " + value.EndlessLevel + (value.EndlessLevel == 1 ? " Wave" : " Waves");
            }
        }
    }
}
