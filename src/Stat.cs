using UnityEngine;


using PELDADOR.Networking2;

using DALVEREX.Utility;

public class Stat : NetworkObject
{        
    public NFStat       stat;
    public NFFloat      value;
}
