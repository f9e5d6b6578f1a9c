/*
 * At Start, picks the Animation to use: the inspector override when one is set, otherwise this
 * object's own Animation.
 */
using UnityEngine;

public class AnimationTriggerer : MonoBehaviour {

    public Animation AnimationOverride;
    [HideInInspector]
    public Animation Anim;
    // Use this for initialization
    void Start ()
    {
        if (AnimationOverride)
        {
            Anim = AnimationOverride;
        }
        else
        {
            Anim = GetComponent<Animation>();
        }
	}
}
