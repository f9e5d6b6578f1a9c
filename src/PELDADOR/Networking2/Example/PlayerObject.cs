/*
 * A networked player component with a synced owner id; Unity adds PositionSync alongside it.
 */
using UnityEngine;
namespace PELDADOR.Networking2.Example
{
  [RequireComponent(typeof(PositionSync))]
  public class PlayerObject : NetworkBehaviour
  {
    public NFInt ConnectionOwner;
  }
}
