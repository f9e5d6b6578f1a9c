using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

[ExecuteInEditMode]
public class NameAppendIndex : MonoBehaviour
{
    // Start is called before the first frame update
    private void Start()
    {
        int foundCount = 0;
        foreach (Transform other in transform.parent)
        {
            if (other.name.Contains(gameObject.name))
            {
                foundCount++;
            }
        }
        gameObject.name = gameObject.name + " " + foundCount;
        DestroyImmediate(this);
    }
}
