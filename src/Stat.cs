/*
 * A network object holding an NFStat field and its NFFloat value.
 */
using UnityEngine;


using PELDADOR.Networking2;


public class Stat : NetworkObject
{        
    public NFStat       stat;
    public NFFloat      value;
}
