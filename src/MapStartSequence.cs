/*
 * Holds references to two UI Text elements, WorldText and MapText.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapStartSequence : MonoBehaviour
{
    public Text WorldText;
    public Text MapText;
}
