/*
 * Plays a particle burst and a sound for each tank contact point, such as a foot or arm landing,
 * through its public Contact methods. Each method skips a particle system or clip that is not
 * assigned. The right arm contact also restarts the tank's loop animation. StartTurning and
 * EndTurning do nothing.
 */
using UnityEngine;

public class MainMenuAnimation : MonoBehaviour
{
    public ParticleSystem LeftLeg;
    public ParticleSystem RightLeg;
    public ParticleSystem LeftArm;
    public ParticleSystem RightArm;
    public AudioClip ArmSound;
    public AudioClip LegSound;
    public AudioClip TorsoSound;
    public AudioClip BottomTorsoSound;
    /// <summary>
    /// Each sound uses a fixed slot: 0 left leg, 1 right leg, 2 left arm, 3 right arm, 4 bottom
    /// torso and 5 upper torso. The array therefore needs at least six entries.
    /// </summary>
    public AudioSource[] audioSources;
    public AudioSource turningAudioSource;
    
    private Animation animation;
    
    // Start is called before the first frame update
    void Start()
    {
        animation = GetComponent<Animation>();
    }

    // Update is called once per frame
    void Update()
    {
        
    }


    public void ContactLeftLeg()
    {
        if (LeftLeg) {
            LeftLeg.Play();
        }
        if (LegSound) {
            audioSources[0].PlayOneShot(LegSound);
        }
    }

    public void ContactRightLeg()
    {
        if (RightLeg) {
            RightLeg.Play();
        }
        if (LegSound) {
            audioSources[1].PlayOneShot(LegSound);
        }
    }

    public void ContactLeftArm()
    {
        if (LeftArm) {
            LeftArm.Play();
        }
        if (ArmSound) {
            audioSources[2].PlayOneShot(ArmSound);
        }
    }

    public void ContactRightArm()
    {
        if (RightArm) {
            RightArm.Play();
        }
        if (ArmSound) {
            audioSources[3].PlayOneShot(ArmSound);
        }
        // This line relies on Start having cached an Animation component on this object that holds
        // a clip with this name.
        animation.clip = animation.GetClip("MainMenuTankLoop");
        animation.Play();
    }

    public void ContactBottomTorso()
    {
        if (BottomTorsoSound) {
            audioSources[4].PlayOneShot(BottomTorsoSound);
        }
    }

    public void ContactUpperTorso()
    {
        if (TorsoSound) {
            audioSources[5].PlayOneShot(TorsoSound);
        }
    }

    public void StartTurning()
    {
    }

    public void EndTurning()
    {
    }
}
