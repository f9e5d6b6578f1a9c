/*
 * Runs the ByteBuffer tests once at startup and logs a message when they return. Update does
 * nothing.
 */
using PELDADOR.Networking2;
using UnityEngine;

public class MemoryTest : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        ByteBuffer t = new ByteBuffer();
        t.RunTests();
        Debug.Log("Tests Finished");
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
