/*
 * Counts Update calls and throws an exception on every 500th one, such as calls 500 and 1000.
 */
#pragma warning disable CS0618

using UnityEngine;
using System;
using Strobotnik.GUA;

public class AnalyticsTest : MonoBehaviour
{
    private int counter = 0;

    void Start()
    {
    }

    void Update()
    {
        counter++;
        if(counter % 500 == 0)
        {
            throw new Exception("Will this work???!");
        }
    }
}
