// Stand-in for TextMesh Pro's TMP_Text, the base of its text components: the colour they show,
// kept as state; nothing is drawn.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        [SerializeField] Color m_fontColor = Color.white;

        public Color color { get { return m_fontColor; } set { m_fontColor = value; } }
    }
}
