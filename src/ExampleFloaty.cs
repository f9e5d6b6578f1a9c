/*
 * Network object holding one networked float named Created.
 */
using UnityEngine;
using PELDADOR.Networking2;

public class ExampleFloaty : NetworkObject
{
    public NFFloat Created;
}
