/*
 * Runs a combat-effects test scene. Each frame, VFXTesting turns the turret toward the mouse and
 * sends presses of the left or right mouse button, left Shift or Space to the matching VFXSet.
 * ExecuteAction spawns that set's self and muzzle effects with their sounds. For a projectile
 * effect it attaches a TestProjectile that carries the same VFXSet and plays a looping sound. On
 * contact, the projectile either pierces and plays its explosion, reflects off the surface while
 * bounces remain, or explodes and destroys itself. One-shot sounds go through the static Instance,
 * so VFXTesting.Start must run before any projectile plays audio.
 */
using System;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class AudioSetting
{
    public AudioClip Clip;

    /// <summary>
    /// Used as the PlayOneShot volume scale and as the projectile's looping source volume.
    /// </summary>
    [Range(0, 1)]
    public float Volume = 0.5f;
}

[Serializable]
public class VFXSet
{
    [Header("VFX")]
    public GameObject SelfEffect;
    public GameObject MuzzleEffect;
    public GameObject ProjectileEffect;
    public GameObject BounceEffect;
    public GameObject ExplosionEffect;
    
    [Header("SFX")]
    public AudioSetting SelfSound;
    public AudioSetting MuzzleSound;
    public AudioSetting ProjectileSound;
    public AudioSetting BounceSound;
    public AudioSetting ExplosionSound;

    [Header("Settings")]
    [Range(1, 10)] public int ProjectileSpeed = 5;
    /// <summary>
    /// Seconds until the Invoke in TestProjectile.Start destroys the projectile.
    /// </summary>
    [Range(0.1f, 10f)] public float ProjectileDuration = 5f;
    public int NumberOfBounces = 0;
    /// <summary>
    /// Takes precedence over bounces: a piercing projectile plays its explosion on every contact
    /// and ends only when its duration runs out.
    /// </summary>
    public bool CanPierce = false;
}

public class TestProjectile : MonoBehaviour
{
    public VFXSet vfxSet;
    
    public Vector3 Dir;
    /// <summary>
    /// Copied from NumberOfBounces in Start and decremented per bounce.
    /// </summary>
    int bouncesRemining;

    private void Start()
    {
        bouncesRemining = vfxSet.NumberOfBounces;
        Invoke("DestroyProjectile", vfxSet.ProjectileDuration);

        // A kinematic, gravity-free rigidbody lets trigger callbacks fire while Update's Translate
        // still drives all movement.
        Rigidbody rb = gameObject.AddComponent<Rigidbody>();
        rb.useGravity = false;
        rb.isKinematic = true;
    }

    void Update()
    {
        transform.Translate(Dir * (0.04f * vfxSet.ProjectileSpeed));
    }

    private void OnTriggerEnter(Collider other)
    {
        // Contacts with other projectiles are ignored entirely.
        if (!other.gameObject.GetComponent<TestProjectile>())
        {
            if (vfxSet.CanPierce)
            {
                if (vfxSet.ExplosionSound.Clip)
                {
                    VFXTesting.Instance.PlayOneShotAudio(vfxSet.ExplosionSound);
                }

                if (vfxSet.ExplosionEffect)
                {
                    VFXTesting.InstantiateEffect(vfxSet.ExplosionEffect, transform.position);
                }
            }
            else if (bouncesRemining > 0)
            {
                Bounce(other.gameObject);
            }
            else
            {
                DestroyProjectile();
            }
        }
    }

    public void Bounce(GameObject bounceSurface)
    {
        bouncesRemining -= 1;
        
        Dir = GetBounceDirection(bounceSurface, out var hit);

        if (vfxSet.BounceSound.Clip)
        {
            VFXTesting.Instance.PlayOneShotAudio(vfxSet.BounceSound);
        }

        if (vfxSet.BounceEffect)
        {
            VFXTesting.InstantiateEffect(vfxSet.BounceEffect, hit.point);
        }
    }

    public Vector3 GetBounceDirection(GameObject bounceSurface, out RaycastHit hit)
    {
        // Starts the ray 10 units behind along Dir and casts 11 units, reaching 1 unit past the
        // current position, so it finds the surface already being touched.
        var origin = transform.position - 10 * Dir;
        var forwardRay = new Ray(origin, Dir);

        RaycastHit[] hits = Physics.SphereCastAll(forwardRay, GetComponent<Collider>().bounds.size.x, 11);

        // If no hit belongs to the surface, the default hit has a zero normal and Reflect returns
        // Dir unchanged.
        hit = hits
            .Where(rh => rh.collider.gameObject == bounceSurface)
            .OrderBy(rh => rh.distance)
            .FirstOrDefault();
        
        return Vector3.Reflect(Dir, hit.normal);
    }

    /// <summary>
    /// Also called by name through Invoke, so renaming it means updating that string.
    /// </summary>
    void DestroyProjectile()
    {
        if (vfxSet.ExplosionSound.Clip)
        {
            VFXTesting.Instance.PlayOneShotAudio(vfxSet.ExplosionSound);
        }

        if (vfxSet.ExplosionEffect)
        {
            VFXTesting.InstantiateEffect(vfxSet.ExplosionEffect, transform.position);
        }

        Destroy(gameObject);
    }
}

public class VFXTesting : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start; projectiles use it to reach the shared audio pool.
    /// </summary>
    public static VFXTesting Instance;

    [SerializeField] public VFXSet LMB;
    [SerializeField] public VFXSet RMB;
    [SerializeField] public VFXSet Shift;
    [SerializeField] public VFXSet Space;

    public Camera Cam;
    public Transform Player;
    public Transform Turret;
    public Transform FiringPos;
    public Transform AudioSourceHolder;
    private AudioSource[] AudioSources;
    /// <summary>
    /// Round-robin position in AudioSources, so overlapping one-shots are spread across sources.
    /// </summary>
    private int currentAudioIndex;


    void Start()
    {
        Instance = this;
        AudioSources = AudioSourceHolder.GetComponentsInChildren<AudioSource>();
    }

    void Update()
    {
        TrackMouse();
        GetInput();
    }

    void GetInput()
    {
        if (Input.GetMouseButtonDown(0))
        {
            ExecuteAction(LMB);
        }

        if (Input.GetMouseButtonDown(1))
        {
            ExecuteAction(RMB);
        }

        if (Input.GetKeyDown(KeyCode.LeftShift))
        {
            ExecuteAction(Shift);
        }

        if (Input.GetKeyDown(KeyCode.Space))
        {
            ExecuteAction(Space);
        }
    }

    void TrackMouse()
    {
        Vector3 mousePoint = GameInputManager.GetGroundedMousePoint(Cam, Turret.position.y);
        Turret.LookAt(mousePoint);
    }

    public AudioSource GetNextAudioSource()
    {
        // Advances before returning, so with three sources the calls return indices 1, 2, 0, 1 and
        // so on. With no AudioSource children, the array access throws.
        if (currentAudioIndex < AudioSources.Length - 1)
        {
            currentAudioIndex++;
        }
        else
        {
            currentAudioIndex = 0;
        }

        return AudioSources[currentAudioIndex];
    }

    public void PlayOneShotAudio(AudioSetting audioSetting)
    {
        GetNextAudioSource().PlayOneShot(audioSetting.Clip, audioSetting.Volume);
    }

    /// <summary>
    /// Keeps the prefab's own rotation. Nothing here destroys the spawned effect.
    /// </summary>
    public static GameObject InstantiateEffect(GameObject prefab, Vector3 spawnLoc, float duration = 5f)
    {
        GameObject go = Instantiate(prefab);
        go.transform.position = spawnLoc;
        return go;
    }

    private void ExecuteAction(VFXSet vfxSet)
    {
        // Each sound plays only when its matching effect is set.
        if (vfxSet.SelfEffect)
        {
            InstantiateEffect(vfxSet.SelfEffect, Player.position);
            if (vfxSet.SelfSound.Clip)
            {
                PlayOneShotAudio(vfxSet.SelfSound);
            }
        }

        if (vfxSet.MuzzleEffect)
        {
            InstantiateEffect(vfxSet.MuzzleEffect, FiringPos.position);
            if (vfxSet.MuzzleSound.Clip)
            {
                PlayOneShotAudio(vfxSet.MuzzleSound);
            }
        }

        if (vfxSet.ProjectileEffect)
        {
            GameObject go = InstantiateEffect(vfxSet.ProjectileEffect, FiringPos.position,
                vfxSet.ProjectileDuration);
            // Aims from the player toward the mouse point at height 0, even though the projectile
            // spawns at FiringPos.
            Vector3 dir = (GameInputManager.GetGroundedMousePoint(Cam, 0) - Player.position).normalized;
            var projectile = go.AddComponent<TestProjectile>();
            projectile.vfxSet = vfxSet;
            projectile.Dir = dir;

            if (vfxSet.ProjectileSound.Clip)
            {
                // The looping source lives on the projectile, so it stops when the projectile is
                // destroyed.
                AudioSource audioSource = go.AddComponent<AudioSource>();
                audioSource.clip = vfxSet.ProjectileSound.Clip;
                audioSource.volume = vfxSet.ProjectileSound.Volume;
                audioSource.loop = true;
                audioSource.Play();
            }
        }
    }
}
