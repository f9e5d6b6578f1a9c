/*
 * Simulates a player with two coroutines that loop while activated, each waiting 0.5 to 3 seconds
 * per pass. One raises random action click flags that GameInputManager reads and clears; the other
 * sets a random movement direction on CharacterMovement.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FakePlayer : MonoBehaviour
{
    public bool[] FakePlayerClicks;
    public bool activated = true;

    private CharacterMovement movement;

    void Awake() {
        movement = GetComponent<CharacterMovement>();
        FakePlayerClicks = new bool[4];
    }

    void Start() {
        StartCoroutine(ProcessFakeClicks());
        StartCoroutine(FakePlayerMovement());
    }

    IEnumerator ProcessFakeClicks() {
        while (activated) {
            // The int overload excludes 4, so slots 0 to 3 are picked and slot 2 is never flagged.
            int actionNum = Random.Range(0, 4);

            if (actionNum != 2) FakePlayerClicks[actionNum] = true;

            yield return new WaitForSeconds(Random.Range(0.5f, 3f));
        }
    }

    IEnumerator FakePlayerMovement() {
        while (activated) {
            // Each axis is -1, 0 or 1, since the int upper bound 2 is excluded; the vector is not
            // normalized here.
            movement.FakeDirection = new Vector3(Random.Range(-1, 2), 0, Random.Range(-1, 2));

            yield return new WaitForSeconds(Random.Range(0.5f, 3f));
        }
    }
}
