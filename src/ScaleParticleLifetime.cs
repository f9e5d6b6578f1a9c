using UnityEngine;

//added to each particle in the particle explosion since they can have a scale
[RequireComponent(typeof(ParticleSystem))]
public class ScaleParticleLifetime : MonoBehaviour
{
    private ParticleSystem ps;
    private float lifeTimeScale;
    private float baseLifetime;

    public float LifetimeScale
    {
        get { return lifeTimeScale; }

        set
        {
            lifeTimeScale = value;

            // Change the main module
            ParticleSystem.MainModule main = ps.main;

            // Change it's start life time
            ParticleSystem.MinMaxCurve maincurve = main.startLifetime;
            maincurve.constant = baseLifetime * value;
            main.startLifetime = maincurve;
        }
    }


    void Awake()
    {
        ps = GetComponent<ParticleSystem>();
        baseLifetime = ps.main.startLifetime.constant;
    }


    void Update()
    {
    }
}
