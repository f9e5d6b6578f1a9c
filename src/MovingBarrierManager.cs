/*
 * Moves a MovingBarrier along a list of node positions on the server and publishes its position
 * through PositionSync. Awake prepares the barrier's collider, collision material and rigidbody;
 * Start builds the node list with the barrier's own start as entry 0, then waits three seconds
 * before movement and syncing begin. Update steps toward the current node and calls SetNextNode on
 * arrival, which MovingBarrier also calls when blocked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MovingBarrierManager : MonoBehaviour
{
    public bool Activated = false;
    public MovingBarrier MovingBarrier;
    public Transform[] Nodes;
    private List<Vector3> NodePositions;
    public float Speed = 1;
    public bool PingPong = true;
    public bool LockY = true;

    /// <summary>
    /// Starts at 1 because entry 0 is the barrier's starting position.
    /// </summary>
    private int currentNodeIndex = 1;
    private int previousNodeIndex = 0;
    private bool forward = true;
    private float moveStep;
    private PositionSync posSync;
    private Rigidbody rb;
    private CollisionMaterials cm;

    /// <summary>
    /// Vector from the barrier to its target node; MovingBarrier raycasts along it.
    /// </summary>
    public Vector3 Direction
    {
        get { return CurrentNode - this.MovingBarrier.transform.position; }
    }
    private Vector3 PreviousNode
    {
        get { return NodePositions[previousNodeIndex]; }
    }
    private Vector3 CurrentNode
    {
        get { return NodePositions[currentNodeIndex]; }
    }
    private void Awake()
    {
        Activated = false;
        if (!this.MovingBarrier.GetComponent<Collider>())
        {
            this.MovingBarrier.gameObject.AddComponent<BoxCollider>();
        }
        posSync = this.MovingBarrier.GetComponent<PositionSync>();
        cm = this.MovingBarrier.GetComponent<CollisionMaterials>();
        rb = this.MovingBarrier.GetComponent<Rigidbody>();
        posSync.enabled = false;
        if (cm.StartingMaterials.Length == 0)
        {
            CollisionMaterial mat = ScriptableObject.CreateInstance("CollisionMaterial") as CollisionMaterial;
            mat.name = "mapCollisionMaterial";
            cm.StartingMaterials = new CollisionMaterial[1];
            cm.StartingMaterials[0] = mat;
        }
        // FreezeAll stops physics from moving the barrier while it stays non-kinematic; movement
        // is done by setting the transform directly.
        rb.useGravity = false;
        rb.isKinematic = false;
        rb.constraints = RigidbodyConstraints.FreezeAll;
    }

    IEnumerator WaitThenActivate()
    {
        yield return new WaitForSeconds(3f);
        Activated = true;
        posSync.enabled = true;
        posSync.Vector3Position = MovingBarrier.transform.position;
    }

    void Start()
    {
        NodePositions = new List<Vector3> { this.MovingBarrier.transform.position };
        foreach(Transform t in Nodes)
        {
            // LockY keeps every node at the barrier's starting height.
            if (LockY)
                NodePositions.Add(new Vector3(t.position.x, this.MovingBarrier.transform.position.y, t.position.z));
            else
                NodePositions.Add(t.position);
        }
        StartCoroutine(WaitThenActivate());
    }


    void Update()
    {
        if (posSync.IsServer && Activated)
        {
            // Moves Speed units per second; once within 0.1 of the node it switches target
            // instead.
            if(Vector3.Distance(CurrentNode, MovingBarrier.transform.position) > 0.1f)
            {
                MovingBarrier.transform.position = Vector3.MoveTowards(MovingBarrier.transform.position, CurrentNode, Time.deltaTime * Speed);
            }
            else
            {
                SetNextNode();
            }
            posSync.Vector3Position = MovingBarrier.transform.position;
        }
    }

    /// <summary>
    /// With PingPong, positions 0, 1, 2 and a start at 1 give targets 2, 1, 0, 1; without it, the
    /// last node wraps to 0.
    /// </summary>
    public void SetNextNode()
    {
        if (PingPong)
        {
            if (forward)
            {
                if (currentNodeIndex == NodePositions.Count - 1)
                {
                    forward = !forward;
                    currentNodeIndex--;
                }
                else
                {
                    currentNodeIndex++;
                }
            }
            else
            {
                if (currentNodeIndex == 0)
                {
                    forward = !forward;
                    currentNodeIndex++;
                }
                else
                {
                    currentNodeIndex--;
                }
            }
        }
        else
        {
            if (currentNodeIndex == NodePositions.Count - 1)
            {
                currentNodeIndex = 0;
            }
            else
            {
                currentNodeIndex++;
            }
        }
        moveStep = 0;
    }
}
