/*
 * Holds the scene references for the core selection panel: the selected core and button,
 * description text, containers, upgrade colors and credits text.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoreSelection : MonoBehaviour
{
	public CoreInstance SelectedCoreInstance;
	public CoreButton SelectedCoreButton;
	public Text SelectedDescription;
	public GameObject EnhancementsLocked;

	public Text CoreTypeTitle;
	public Transform CoreHolder;
	public Transform UpgradeHolder;

	public Color FullUpgradeColor;
	public Color EmptyUpgradeColor;
	public Text CreditsAmt;
}
