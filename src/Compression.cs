/*
 * Compressor is not a MonoBehaviour, so Unity never calls its empty methods; Node forms a
 * byte-keyed tree with counts.
 */
using System.Collections.Generic;
using UnityEngine;

public class Compressor
{
    private void Start()
    {
        
    }

    private void Update()
    {
        
    }
}

public class Node
{
    public byte Value { get; set; }
    public Dictionary<byte, Node> Children { get; set; }
    public int TimesFound { get; set; }
}
