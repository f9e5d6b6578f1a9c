/*
 * Networked base class whose UpdateState hook does nothing unless a subclass overrides it.
 */
using PELDADOR.Networking2;

public class GameState : NetworkBehaviour
{
    public virtual void UpdateState(TanxController tanxController)
    {
        
    }
}
