/*
 * Moves a NavMesh agent to the clicked point through portals. A click places one shared pointer on
 * the hit point and asks PortalManager for waypoints. Any earlier walk is then stopped and a new
 * one started.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(NavMeshAgent))]
public class AgentController : MonoBehaviour
{
    public GameObject pointer;
    /// <summary>
    /// This field is static, so all agents share one pointer, created by whichever agent starts
    /// first.
    /// </summary>
    static GameObject pointerObj;
    NavMeshAgent agent;

    void Start()
    {
        if (!pointerObj) {
            pointerObj = Instantiate (pointer, transform.position, Quaternion.identity);
        }
        agent = GetComponent<NavMeshAgent> ();
    }

    Vector3[] path;
    void Update()
    {
        if (Input.GetMouseButtonDown(0) && Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out var hit))
        {
            pointerObj.transform.position = hit.point;
            path = NavMeshExtension.PortalManager.GetPath(transform.position, pointerObj.transform.position);

            StopAllCoroutines();
            StartCoroutine(GoToDestination());
        }
    }

    IEnumerator GoToDestination()
    {
        // Waypoints are used in pairs: the agent warps to the even entry and then walks to the
        // next one.
        for (int i = 0; i < path.Length; i++)
        {
            agent.Warp(path[i]);
            i++;
            agent.SetDestination(path[i]);
            while (agent.pathPending)
            {
                yield return null;
            }
            float remain = agent.remainingDistance;
            // Waits until the full path is known and the agent is within stopping distance.
            // Infinity means the remaining distance is not yet known.
            while (remain == float.PositiveInfinity || (remain - agent.stoppingDistance > float.Epsilon || agent.pathStatus != NavMeshPathStatus.PathComplete))
            {
                remain = agent.remainingDistance;
                yield return null;
            }
        }
        agent.Stop();
    }
}
