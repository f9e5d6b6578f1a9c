/*
 * Creates a TestingContext on a fresh GameObject at start. While TestAllocation is set, it adds
 * Vector3.one to one networked vector 10,000 times every frame.
 */
using UnityEngine;

public class TestingAllocation : MonoBehaviour {

	public bool TestAllocation;

	TestingContext Context;

	void Start () {
		Context = new GameObject().AddComponent<TestingContext>();
	}
	
	// Update is called once per frame
	void Update () {

		if (TestAllocation) {
			for(int i = 0; i < 10000; i++) {
				Context.TestAllocater.something.Value += Vector3.one;
			}
		}
    }
}
