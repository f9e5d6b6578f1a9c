/*
 * Component holding the Animation references for a firing position.
 */
using UnityEngine;

public class FiringPosition : MonoBehaviour
{
    public Animation[] Animations;
}
