/*
 * Network object with one networked vector that the allocation test keeps modifying.
 */
using UnityEngine;
using PELDADOR.Networking2;

public class TestAllocater : NetworkObject{

	public NFVector3 something;
}
