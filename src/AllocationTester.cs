/*
 * Runs 10000 serialize-and-deserialize round trips of one NFInt every frame, resetting the shared
 * buffer after each write and each read, to exercise per-frame allocation.
 */
using UnityEngine;
using PELDADOR;
using PELDADOR.Networking2;

public class AllocationTester : MonoBehaviour
{
    public PELDADOR.Networking2.NFInt field;
    public NetworkObject obj;
    public ByteBuffer byteBuffer;
   
    void Start()
    {
        obj = new NetworkObject();
        field = new NFInt();
    }

    // Update is called once per frame
    void Update()
    {
        for (int i = 0; i < 10000; i++)
        {
            field.Value = i;
            field.Serialize(ref byteBuffer);
            byteBuffer.Reset();
            field.DeserializeVal(ref byteBuffer);
            byteBuffer.Reset();
        }
    }
}
