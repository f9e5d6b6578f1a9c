using UnityEngine;
using UnityEngine.UI;

public class AvatarSelection : MonoBehaviour
{
	public AvatarInstance SelectedAvatarInstance;
	public AvatarButton SelectedAvatarButton;

	public Transform AvatarHolder;
	public Transform UpgradeHolder;

	public Color FullUpgradeColor;
	public Color EmptyUpgradeColor;
	public Text CreditsAmt;
}
