/*
 * Picks a random heading on the horizontal plane at start. Each physics step, it moves one
 * twentieth of a unit along that heading in local space.
 */
using UnityEngine;

public class Random_movement : MonoBehaviour
{
    private Vector3 dir;
    // Start is called before the first frame update
    void Start()
    {
        dir = Quaternion.Euler(0, Random.Range(0f, 360f), 0) * Vector3.forward;
    }

    void FixedUpdate()
    {
        transform.Translate(dir / 20);
    }
}
