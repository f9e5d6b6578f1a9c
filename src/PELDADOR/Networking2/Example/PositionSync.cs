/*
 * On every physics step, moves the object to its synced network position.
 */
using UnityEngine;
namespace PELDADOR.Networking2.Example
{
  public class PositionSync : NetworkBehaviour
  {
    public NFVector3 position;
    public void FixedUpdate()
    {
      this.transform.position = position.Value;
    }

  }
}
