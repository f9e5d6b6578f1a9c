/*
 * Each frame, moves the object along direction scaled by frame time while autoStart is set;
 * pressing S turns autoStart back on.
 */
using System;
using UnityEngine;

[System.Serializable]
public class SimpleMove : MonoBehaviour
{
    public bool autoStart = true;
    public Vector3 direction;

    void Update()
    {
        if (autoStart)
        {
            this.transform.Translate(new Vector3(direction.x, direction.y, direction.z) * Time.deltaTime);
        }

        if (Input.GetKeyDown(KeyCode.S))
        {
            autoStart = true;
        }
    }
}
