/*
 * An empty networked component that marks the root object of the arena.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELDADOR.Networking2.Example
{
    public class Map : NetworkBehaviour
    {

    }
}
