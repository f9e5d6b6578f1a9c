/*
 * Fills a Vector3Interpolater with samples (n, n) at times 0 to 5 and checks that Iterpolate gives
 * linear values between samples, such as (1.5, 1.5) at 1.5, and the end values for times outside
 * the range. Unity's Vector3 comparison allows small float error, and only failures are logged.
 */
using PELDADOR.Networking2;
using UnityEngine;

public class Tester : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        Vector3Interpolater v3i = new Vector3Interpolater();


        v3i.AddValue(new Vector3(0, 0), 0);
        v3i.AddValue(new Vector3(1, 1), 1);
        v3i.AddValue(new Vector3(2, 2), 2);
        v3i.AddValue(new Vector3(3, 3), 3);
        v3i.AddValue(new Vector3(4, 4), 4);
        v3i.AddValue(new Vector3(5, 5), 5);

        var output = v3i.Iterpolate(1.5f);

        if (output != new Vector3(1.5f, 1.5f))
        {
            Debug.Log("Test Failed " + output);
        }
         
        output = v3i.Iterpolate(2.5f);
        if (output != new Vector3(2.5f, 2.5f))
        {
            Debug.Log("Test Failed");
        }

        output = v3i.Iterpolate(-1);
        if (output != new Vector3(0, 0))
        {
            Debug.Log("Test Failed");
        }

        output = v3i.Iterpolate(20);
        if (output != new Vector3(5, 5))
        {
            Debug.Log("Test Failed");
        }

    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
