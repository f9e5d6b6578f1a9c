/*
 * Stretches a laser beam's visual along its forward axis to Length, the laser's reach, given the
 * length its model has at scale 1.
 */
using UnityEngine;

public class BeamScript : MonoBehaviour
{
    public float Length = 1f;
    public float ModelLength = 1f;

    void LateUpdate()
    {
        Vector3 scale = transform.localScale;
        transform.localScale = new Vector3(scale.x, scale.y, Length / ModelLength);
    }
}
