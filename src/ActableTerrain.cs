using PELDADOR.Networking2;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class ActableTerrain : NetworkBehaviour
{
    public Transform WarningParticlesHolder;
    public Transform EffectParticlesHolder;
    public bool IsConstant;
    public float WarningTime;
    public float Duration;
    public float TickInterval;
    public float Delay;
    public ActionInfo Action;

    public AudioClip WarningSound;
    public bool LoopWarningSound;
    public AudioClip ActiveSound;

    public bool EffectAI;

    public NFBool WarningEffectActive;
    public NFBool MainEffectActive;

    List<Actor> actorsInRange = new List<Actor>();
    bool isActive;

    float nextTick;

    AudioSource warningAudio;
    AudioSource activeAudio;

    void Start()
    {
        warningAudio = gameObject.AddComponent<AudioSource>();
        activeAudio = gameObject.AddComponent<AudioSource>();

        warningAudio.clip = WarningSound;
        activeAudio.clip = ActiveSound;

        warningAudio.loop = LoopWarningSound;
        activeAudio.loop = true;

        warningAudio.outputAudioMixerGroup = AudioClipHolder.instance.SfxGroup;
        activeAudio.outputAudioMixerGroup = AudioClipHolder.instance.SfxGroup;

        WarningEffectActive.OnChange += OnWarningChange;
        MainEffectActive.OnChange += OnActiveChange;

        Rigidbody rigidbody = GetComponent<Rigidbody>();

        if (rigidbody)
        {
            rigidbody.isKinematic = true;
            rigidbody.useGravity = false;
        }

        if (IsServer)
        {
            Collider[] colliders = GetComponentsInChildren<Collider>();

            for (int i = 0; i < colliders.Length; ++i)
            {
                if (!colliders[i].gameObject.GetComponent<ActableTerrainCollider>())
                {
                    colliders[i].gameObject.AddComponent<ActableTerrainCollider>();
                }
            }

            if (!IsConstant)
            {
                StartCoroutine(CycleEffect());
            }
            else
            {
                if (WarningParticlesHolder)
                {
                    WarningEffectActive.Value = true;
                }

                if (EffectParticlesHolder)
                {
                    MainEffectActive.Value = true;
                }
            }
        }
        else
        {
            Collider[] colliders = GetComponentsInChildren<Collider>();

            for (int i = 0; i < colliders.Length; ++i)
            {
                colliders[i].enabled = false;
            }
        }
    }

    IEnumerator CycleEffect()
    {
        while (this)
        {
            if (WarningParticlesHolder)
            {
                WarningEffectActive.Value = true;
            }

            yield return new WaitForSeconds(WarningTime);

            if (EffectParticlesHolder)
            {
                MainEffectActive.Value = true;
            }

            yield return new WaitForSeconds(0.5f);

            isActive = true;

            yield return new WaitForSeconds(Duration);

            if (WarningParticlesHolder)
            {
                WarningEffectActive.Value = false;
            }

            if (EffectParticlesHolder)
            {
                MainEffectActive.Value = false;
            }

            isActive = false;

            yield return new WaitForSeconds(Delay);
        }
    }

    private void Update()
    {
        if (WarningParticlesHolder)
        {
            ParticleSystem[] particles = WarningParticlesHolder.GetComponentsInChildren<ParticleSystem>();

            for (int i = 0; i < particles.Length; ++i)
            {
                if (WarningEffectActive.Value)
                {
                    if (!particles[i].isPlaying)
                    {
                        particles[i].Play();
                    }
                }
                else
                {
                    if (!particles[i].isStopped)
                    {
                        particles[i].Stop();
                    }
                }
            }
        }

        if (EffectParticlesHolder)
        {
            ParticleSystem[] particles = EffectParticlesHolder.GetComponentsInChildren<ParticleSystem>();

            for (int i = 0; i < particles.Length; ++i)
            {
                if (MainEffectActive.Value)
                {
                    if (!particles[i].isPlaying)
                    {
                        particles[i].Play();
                    }
                }
                else
                {
                    if (!particles[i].isStopped)
                    {
                        particles[i].Stop();
                    }
                }
            }
        }

        if (!IsServer) return;
        if (!isActive) return;

        if (Time.time > nextTick)
        {
            nextTick = Time.time + TickInterval;

            for (int i = 0; i < actorsInRange.Count; ++i)
            {
                if (actorsInRange[i])
                {
                    Attributes affectedAttributes = actorsInRange[i].GetComponent<Attributes>();

                    StaticFunctions.ExecutePerformAction(Action, null, this, affectedAttributes, 1f, 0f, transform.position, false);
                }
            }
        }
    }
    
    public void AddEffectedPlayer(Collider collider)
    {
        Actor affectedActor = collider.gameObject.GetComponentInParent<Actor>();

        if (affectedActor == null)
        {
            return;
        }

        if (affectedActor.AI.Value && !EffectAI)
        {
            return;
        }

        for (int i = 0; i < actorsInRange.Count; ++i)
        {
            if (actorsInRange[i] == affectedActor)
            {
                return;
            }
        }

        actorsInRange.Add(affectedActor);
    }

    public void RemoveEffectedPlayer(Collider collider)
    {
        Actor affectedActor = collider.gameObject.GetComponentInParent<Actor>();

        if(affectedActor == null)
        {
            return;
        }

        for(int i = 0; i < actorsInRange.Count; ++i)
        {
            if (actorsInRange[i] == affectedActor)
            {
                actorsInRange.RemoveAt(i);
            }
        }
    }

    public void OnWarningChange(bool oldValue, bool newValue)
    {
        if (newValue)
        {
            warningAudio.volume = 1;
            warningAudio.Play();
        }
        else
        {
            StartCoroutine(FadeOutThenStopAudioSource(warningAudio));
        }
    }

    public void OnActiveChange(bool oldValue, bool newValue)
    {
        if (newValue)
        {
            activeAudio.volume = 1;
            activeAudio.Play();
        }
        else
        {
            StartCoroutine(FadeOutThenStopAudioSource(activeAudio));
        }
    }

    IEnumerator FadeOutThenStopAudioSource(AudioSource source)
    {
        while (source.volume > 0)
        {
            source.volume -= .1f;
            yield return new WaitForSeconds(.1f);
        }
        source.Stop();
    }
}
