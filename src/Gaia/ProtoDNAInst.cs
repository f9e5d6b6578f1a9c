/*
 * Bundles a resource DNA reference with two Vector3 locations and an integer age.
 */
using UnityEngine;

namespace Gaia
{
    public struct ProtoDNAInst
    {
        public ResourceProtoDNA dna;
        public Vector3 locationWU;
        public Vector3 locationTU;
        public int age;
    }
}
