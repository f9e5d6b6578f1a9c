/*
 * Network component for the projectile, holding a vector and an integer list.
 */
using PELDADOR.Networking2;
using UnityEngine;

namespace PELDADOR.Networking2.Example {
    public class Projectile : NetworkBehaviour {
        public NFVector3 pos;

        public NList<NFInt, int> intlist;
    }
}
