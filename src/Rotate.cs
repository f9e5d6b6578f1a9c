/*
 * While enable is true, spins the object each second by rot times speed, in degrees.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
    public bool enable = true;
    public Vector3 rot;
    public float speed;
    // Update is called once per frame
    void Update()
    {
        if (enable)
            transform.Rotate(rot * Time.deltaTime * speed);
    }
}
