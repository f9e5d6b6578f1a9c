using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

[ExecuteInEditMode]
public class BreakPrefabConnection : MonoBehaviour
{
    // Start is called before the first frame update
    private void Start()
    {
        DestroyImmediate(this);
    }
}
