using PELDADOR.Networking2;

/// <summary>
/// Networked object holding one actor field and a list of network behaviours.
/// </summary>
public class ObjectList : NetworkObject
{
    public NF<Actor> Actor;
    public NList<NF<NetworkBehaviour>, NetworkBehaviour> List;
}
