/*
 * Drops an object from 100 units above its resting local height into place, easing it with
 * SmoothDamp in Update once a delay coroutine sets a flag. BringUp sends it back to the raised
 * height the same way. On each arrival ProcessComplete sets complete, which callers poll, and
 * activates a parent Actor that is not AI-controlled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MapSpawnEffectGroup : MonoBehaviour
{
    public bool complete = false;

    float startY;
    float endY;

    bool bringDown = false;
    bool bringUp = false;

    float stepMod = 1;

    float step = 0;

    /// <summary>
    /// Shared by both directions so SmoothDamp keeps its speed across frames.
    /// </summary>
    float yVelocity = 0;

    /// <summary>
    /// Divides the drop's 0.3-second smoothing time; a value of 2 makes it 0.15.
    /// </summary>
    float dropSpeed = 1;

    public float waitSec = 0;
    public float delayMod = 1;

    public bool autoStart = true;

    //// Use this for initialization
    void Start ()
    {
        if (GlobalSettings.Instance.TrailerMode)
        {
            waitSec += 2;
        }
        // Pieces of a player-controlled Actor wait 2 seconds longer, and 2 more in trailer mode,
        // so a waitSec of 0 becomes 4.
        if (GetComponentInParent<Actor>() && !GetComponentInParent<Actor>().AI.Value)
        {
            waitSec += 2;
        }
        if (GetComponentInParent<Actor>() && GlobalSettings.Instance.TrailerMode)
        {
            dropSpeed = 2;
        }
        complete = false;
        // With autoStart off, the owner must call Initialize, as MainMenuAvatar does.
        if (autoStart)
        {
            Initialize();
        }
    }	
	
    public void Initialize()
    {
        // The resting height is wherever the object sits when this runs.
        startY = this.transform.localPosition.y + 100;
        endY = this.transform.localPosition.y;

        this.transform.localPosition = new Vector3(transform.localPosition.x, startY, transform.localPosition.z);
        StartCoroutine(WaitThenStartBringDown(waitSec));
    }

	//// Update is called once per frame
	void Update ()
    {
        if(bringDown)
        {
            // Each direction clears the other flag so only one move runs.
            if(bringUp)
            {
                bringUp = false;
            }
            // SmoothDamp only nears the target, so within 0.01 it snaps to endY and stops.
            if (this.transform.localPosition.y - endY > 0.01f)
            {
                transform.localPosition = new Vector3(transform.localPosition.x, Mathf.SmoothDamp(transform.localPosition.y, endY, ref yVelocity, 0.3f / dropSpeed), transform.localPosition.z);
            }
            else
            {
                transform.localPosition = new Vector3(transform.localPosition.x, endY, transform.localPosition.z);
                bringDown = false;
                ProcessComplete();
            }
        }
        if(bringUp)
        {
            if(bringDown)
            {
                bringDown = false;
            }
            if (startY - this.transform.localPosition.y > 0.01f)
            {
                transform.localPosition = new Vector3(transform.localPosition.x, Mathf.SmoothDamp(transform.localPosition.y, startY, ref yVelocity, 0.3f), transform.localPosition.z);
            }
            else
            {
                transform.localPosition = new Vector3(transform.localPosition.x, startY, transform.localPosition.z);
                bringUp = false;
                ProcessComplete();
            }
        }
	}

    public void BringDown()
    {
        BringDown(0);
    }

    public void BringDown(float delay)
    {
        complete = false;
        StartCoroutine(WaitThenStartBringDown(delay));
    }

    public void BringUp()
    {
        complete = false;
        StartCoroutine(WaitThenStartBringUp());
    }

    public void BringUp(float delay)
    {
        complete = false;
        StartCoroutine(WaitThenStartBringUp(delay));
    }

    IEnumerator WaitThenStartBringDown(float delay)
    {
        yield return new WaitForSeconds(delay);
        // Actor pieces then wait a fixed delayMod/2, which is 0.5 seconds at the default; other
        // pieces wait a random 0 to 0.4 times delayMod so they land staggered.
        if (this.GetComponentInParent<Actor>())
        {
            yield return new WaitForSeconds(delayMod / 2);
            
        }
        else
        {
            yield return new WaitForSeconds(Random.Range(0f, 0.4f) * delayMod);
        }
        bringDown = true;
        
    }

    IEnumerator WaitThenStartBringUp()
    {
        yield return new WaitForSeconds(Random.Range(0f, 0.4f) * delayMod);
        bringUp = true;
    }

    IEnumerator WaitThenStartBringUp(float delay)
    {
        yield return new WaitForSeconds(delay);
        bringUp = true;
    }

    public void ProcessComplete()
    {
        complete = true;
        if (GetComponentInParent<Actor>())
        {
            // AI actors are never activated here, and the Activated check limits Activate to one
            // call after the first finished move.
            if (GetComponentInParent<Actor>().AI.Value)
            {
                return;
            }
            if(!GetComponentInParent<Actor>().Activated)
            {
                GetComponentInParent<Actor>().Activate();
            }
        }
    }
}
