using UnityEngine;

public class RagdollPlane : MonoBehaviour
{
    void Start()
    {
        //set as ragdoll collision layer
        gameObject.layer = 12;
    }
}
