/*
 * Component holding an initial font size; Start and Update do nothing.
 */
using UnityEngine;

public class FontSetter : MonoBehaviour
{
    public float initialFontSize;

    void Start()
    {
    }

    void Update()
    {
    }
}
