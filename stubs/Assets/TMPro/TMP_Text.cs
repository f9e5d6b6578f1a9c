// Stand-in for TextMesh Pro's TMP_Text, the base of its text components: the string and colour
// they show, kept as state; nothing is drawn.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        [SerializeField] string m_text = "";
        [SerializeField] Color m_fontColor = Color.white;

        public string text { get { return m_text; } set { m_text = value ?? ""; } }
        public Color color { get { return m_fontColor; } set { m_fontColor = value; } }
    }
}
