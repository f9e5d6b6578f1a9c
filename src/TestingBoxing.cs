/*
 * Increments a private int 100 times each frame; nothing ever reads the value.
 */
using UnityEngine;

public class TestingBoxing : MonoBehaviour
{
    private int count;

    private void Start()
    {

    }

    private void Update()
    {
        for (int i = 0; i < 100; i++)
        {
            count++;
        }
    }
}
