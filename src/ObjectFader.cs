/*
 * Fades a GameObject's child renderers out by lowering material alpha, and fades objects with an
 * AI component back in. WaitThenFadeOut waits, then sets FadeOutMaterials, which Update acts on
 * once per frame; when the fade finishes it raises OnFadedOut and sets Attributes.TryToDestroy.
 * The fade-in path resets FadeValue to 0 and raises OnFadedIn once every listed renderer is
 * opaque. Both phases share FadeValue.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ObjectFader : MonoBehaviour
{
    public delegate void OnFadedInAction();
    public event OnFadedInAction OnFadedIn;

    public delegate void OnFadedOutAction();
    public event OnFadedOutAction OnFadedOut;

    public bool FadeInMaterials = true;
    public List<Renderer> RenderersToFade;
    public bool FadeOutMaterials;

    /// <summary>
    /// Lerp factor for both fades; it grows by half of deltaTime per frame, so going from 0 to 1
    /// takes about two seconds, roughly 120 frames at 60 fps.
    /// </summary>
    private float FadeValue;

    void Start()
    {
        RenderersToFade = new List<Renderer>();
        // Skips renderers on particle system objects and materials with no _Color property,
        // because the fades write material.color.
        RenderersToFade = GetComponentsInChildren<Renderer>().Where(rend => rend.gameObject.GetComponent<ParticleSystem>()==false && rend.material.HasProperty("_Color")).ToList<Renderer>();
    }

    public void SetAlphaToZero()
    {
        // Builds the list here when this runs before Start has filled it.
        if(RenderersToFade == null)
        {
            RenderersToFade = new List<Renderer>();
            RenderersToFade = GetComponentsInChildren<Renderer>().Where(rend => rend.gameObject.GetComponent<ParticleSystem>() == false && rend.material.HasProperty("_Color")).ToList<Renderer>();
        }
        foreach (var rend in RenderersToFade)
        {
            // Keeps RGB and zeroes alpha, so a later fade-in starts from fully transparent.
            rend.material.color = new Color(rend.material.color.r, rend.material.color.g, rend.material.color.b, 0);
        }
    }

    public void WaitThenFadeOut(float seconds)
    { 
        StartCoroutine(ExecuteWaitThenFadeOut(seconds));
    }

    public void DestroyRagdollObject()
    {
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        // Reading Renderer.material makes a per-renderer material copy, and Unity does not free
        // these with the object, so they are destroyed here.
        foreach (var rend in GetComponentsInChildren<Renderer>())
        {
            Destroy(rend.material);
        }
    }

    IEnumerator ExecuteWaitThenFadeOut(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        FadeOutMaterials = true;
        if (GetComponent<Actor>())
        {
            // Null entries are skipped; each remaining projectile gets SetTimer(0, false).
            foreach (var projectile in GetComponent<Actor>().ownedProjectileObjects)
            {
                if (projectile != null)
                {
                    projectile.GetComponent<DestroyAfterDuration>().SetTimer(0, false);
                }
            }
        }
    }

    void Update()
    {
        // A fade-out cancels any fade-in still running.
        if (FadeOutMaterials && FadeInMaterials)
        {
            FadeInMaterials = false;
        }

        if (FadeOutMaterials)
        {
            if (FadeValue < 1.0f)
            {
                foreach (var rend in GetComponentsInChildren<Renderer>())
                {
                    if (rend.material.HasProperty("_Color"))
                    {
                        // Both endpoints use the current RGB, so only alpha changes: alpha becomes
                        // 1 - FadeValue, so FadeValue 0.25 gives 0.75.
                        Color FadedOutColor = new Color(rend.material.color.r, rend.material.color.g, rend.material.color.b, 1);
                        Color NoAlphaColor = new Color(rend.material.color.r, rend.material.color.g, rend.material.color.b, 0);
                        rend.material.color = Color.Lerp(FadedOutColor, NoAlphaColor, FadeValue);
                    }
                }
                FadeValue += Time.deltaTime * 0.5f;
            }
            else
            {
                // Clearing the flag makes this completion branch run only once.
                FadeOutMaterials = false;
                if( OnFadedOut != null)
                {
                    OnFadedOut();
                }
                if( GetComponent<Attributes>() )
                {
                    GetComponent<Attributes>().TryToDestroy = true;
                }
            }
        }
        //Bots can respawn, so fade in... 
        if (GetComponent<AI>() && FadeInMaterials)
        {
            // The check uses RenderersToFade, but the loop walks every child renderer, skipping
            // particle and trail renderers; alpha is set to FadeValue.
            if(RenderersToFade.Where(rend => rend.material.color.a < 1.0f).Any())
            {
                foreach (var rend in GetComponentsInChildren<Renderer>())
                {
                    if(rend.GetComponent<ParticleSystem>() == false && rend.GetComponent<TrailRenderer>() == false && rend.material.color.a < 1.0f)
                    {
                        Color FadedOutColor = new Color(rend.material.color.r, rend.material.color.g, rend.material.color.b, 0);
                        Color FullOpacity = new Color(rend.material.color.r, rend.material.color.g, rend.material.color.b, 1);
                        rend.material.color = Color.Lerp(FadedOutColor, FullOpacity, FadeValue);
                    }
                }
                if (FadeValue < 1.0f)
                {
                    FadeValue += Time.deltaTime * 0.5f;
                }
            }
            else
            {
                FadeInMaterials = false;
                // A later fade-out then starts from full opacity.
                FadeValue = 0;
                if(OnFadedIn != null)
                {
                    OnFadedIn();
                }
            }
        }
    }
}
