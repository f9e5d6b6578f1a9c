// Stand-in for TextMesh Pro's TextMeshPro: a text shown in the 3D world (TitleItem fades its
// colour).
namespace TMPro
{
    public class TextMeshPro : TMP_Text
    {
    }
}
