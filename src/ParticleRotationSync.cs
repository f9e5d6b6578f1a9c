using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleRotationSync : MonoBehaviour
{
    public float angleOffset = 0;

    private ParticleSystem ps;

    // Start is called before the first frame update
    void Start()
    {
        ps = GetComponent<ParticleSystem>();
    }

    // Update is called once per frame
    void Update()
    {
        ps.startRotation = (transform.parent.rotation.eulerAngles.y + angleOffset) * Mathf.Deg2Rad;
    }
}
