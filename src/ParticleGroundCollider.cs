using UnityEngine;

public class ParticleGroundCollider : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        gameObject.layer = 1;
        Physics.IgnoreLayerCollision(1, 5);
        Physics.IgnoreLayerCollision(1, 6);
        Physics.IgnoreLayerCollision(1, 7);
        Physics.IgnoreLayerCollision(1, 8);
    }
}
