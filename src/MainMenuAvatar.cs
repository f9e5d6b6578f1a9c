/*
 * Drops the menu figure's pieces into place, then swivels its turret idly. Initialize must be
 * called first: it records the turret's yaw, collects and initializes every child
 * MapSpawnEffectGroup, and starts a coroutine. The coroutine brings the groups down, waits until
 * each one reports complete, then swings the turret while active stays true.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class MainMenuAvatar : MonoBehaviour
{
    bool broughtDown = true;

    public bool active = true;

    public Transform turret;

    public float minTurretRot;
    public float maxTurretRot;

    float originalRot;
    float goalRot;

    public List<MapSpawnEffectGroup> mapEffects;

    bool completed = false;
    bool allComplete
    {
        get
        {
            // An empty list counts as not complete, so the swivel never starts without groups.
            if (mapEffects.Count > 0)
            {
                return !mapEffects.Where(mse => mse.complete == false).Any();
            }
            else
            {
                return false;
            }
        }
    }

    //// Use this for initialization
    void Start ()
    {
    }

    public void Initialize()
    {
        originalRot = turret.transform.localEulerAngles.y;
        mapEffects = GetComponentsInChildren<MapSpawnEffectGroup>().ToList();
        foreach (MapSpawnEffectGroup mseg in mapEffects)
        {
            mseg.Initialize();
        }

        StartCoroutine(StartBehaviour());
    }

   IEnumerator StartBehaviour()
    {
        foreach (MapSpawnEffectGroup mseg in mapEffects)
        {
            mseg.BringDown();
        }

        var back = true;
        while(!allComplete)
        {
            yield return new WaitForEndOfFrame();
        }

        while(active)
        {
            // Random.Range with ints excludes the maximum, so this pause is 1 or 2 seconds and the
            // later rest is 10 to 14 seconds.
            yield return new WaitForSeconds(Random.Range(1, 3));

            originalRot = turret.transform.localEulerAngles.y;
            var rot = Random.Range(minTurretRot, maxTurretRot);
            if (back)
            {
                rot = minTurretRot;
            }
            else
            {
                rot = maxTurretRot;
            }
            back = !back;
            // The offset is added to the current yaw and alternates between min and max, so with
            // -30 and 30 the turret swings back 30 degrees and then returns.
            goalRot = originalRot + rot;

            var step = 0f;
            var stepMod = 1f;
            while (step < 1f)
            {
                turret.localRotation = Quaternion.Euler(new Vector3(turret.localEulerAngles.x, Mathf.Lerp(originalRot, goalRot, step), turret.localEulerAngles.z));
                step += Time.deltaTime * stepMod;
                // stepMod falls by half of each frame's time, so the turn eases out and step
                // reaches one after about two seconds.
                stepMod -= Time.deltaTime / 2;
                yield return new WaitForEndOfFrame();
            }

            yield return new WaitForSeconds(Random.Range(10, 15));
        }
    }
}
