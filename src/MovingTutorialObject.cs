/*
 * Invisible tutorial goal: while something stays in its trigger, it tells TutorialScript the
 * destination was reached, stops its particles and disables its own collider.
 */
using UnityEngine;

public class MovingTutorialObject : MonoBehaviour
{
    /// <summary>
    /// Searches the scene on every access.
    /// </summary>
    TutorialScript TutorialScript
    {
        get { return FindObjectOfType<TutorialScript>(); }
    }

    void Start()
    {
        this.GetComponent<MeshRenderer>().enabled = false;
    }

    private void OnTriggerStay(Collider other)
    {
        this.TutorialScript.ArrivedAtTutorialDestination();
        foreach(var ps in this.GetComponentsInChildren<ParticleSystem>())
        {
            ps.Stop();
        }
        this.GetComponent<Collider>().enabled = false;
    }

    /// <summary>
    /// Restarts the child particles; the collider is not re-enabled here.
    /// </summary>
    public void Activate()
    {
        foreach(var ps in this.GetComponentsInChildren<ParticleSystem>())
        {
            ps.Play();
        }
    }
}
