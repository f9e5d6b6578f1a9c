// Stand-in for UnityEngine.AI's NavMesh, NavMeshAgent, NavMeshPath, NavMeshObstacle and their
// enums. There is no baked navigation mesh: the ground is all walkable with no obstacles, so
// NavMesh.CalculatePath gives the straight line from start to end as a complete path. Each frame
// an enabled agent that is not stopped walks straight toward its path's end or destination at its
// speed, and reports that motion as its velocity, until it is within its stopping distance; no
// avoidance, no areas. Warp puts it (its transform) where asked. Area names come from the
// project's area table below (Unity keeps it in the project settings); unknown names give -1, as in Unity.
using System;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

    public enum NavMeshObstacleShape { Capsule = 0, Box = 1 }

    public sealed class NavMeshPath
    {
        internal NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
        internal Vector3 end;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>Not a Unity API: the project's navigation areas by index (Unity's three built-in ones first); the start may add more.</summary>
        public static readonly string[] AreaNames = { "Walkable", "Not Walkable", "Jump", null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null };

        public static int GetAreaFromName(string areaName) { return Array.IndexOf(AreaNames, areaName); }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.status = NavMeshPathStatus.PathComplete;
            path.end = targetPosition;
            return true;
        }
    }

    public sealed class NavMeshAgent : Behaviour
    {
        [field: SerializeField] public float speed { get; set; } = 3.5f;
        [field: SerializeField] public float stoppingDistance { get; set; }
        [field: SerializeField] public int areaMask { get; set; } = NavMesh.AllAreas;
        public bool isStopped { get; set; }
        public Vector3 velocity { get; private set; }
        public bool pathPending { get { return false; } }
        public NavMeshPathStatus pathStatus { get; private set; } = NavMeshPathStatus.PathInvalid;
        Vector3 target;

        public Vector3 destination
        {
            get { return target; }
            set { SetDestination(value); }
        }

        public bool SetDestination(Vector3 target)
        {
            this.target = target;
            pathStatus = NavMeshPathStatus.PathComplete;
            return true;
        }

        public bool SetPath(NavMeshPath path)
        {
            pathStatus = path.status;
            if (path.status != NavMeshPathStatus.PathInvalid) target = path.end;
            return path.status != NavMeshPathStatus.PathInvalid;
        }

        public float remainingDistance { get { return Vector3.Distance(transform.position, target); } }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            return true;
        }

        public void Stop() { isStopped = true; }

        /// <summary>Not a Unity API: the frame loop calls it before Update to walk the agents.</summary>
        internal static void MoveAll()
        {
            foreach (NavMeshAgent agent in EngineLoop.FindObjects(typeof(NavMeshAgent), false))
            {
                Vector3 from = agent.transform.position;
                agent.velocity = Vector3.zero;
                if (!agent.enabled || agent.isStopped || agent.remainingDistance <= agent.stoppingDistance || Time.deltaTime <= 0f) continue;
                agent.transform.position = Vector3.MoveTowards(from, agent.target, agent.speed * Time.deltaTime);
                agent.velocity = (agent.transform.position - from) / Time.deltaTime;
            }
        }
    }

    public sealed class NavMeshObstacle : Behaviour
    {
        [field: SerializeField] public NavMeshObstacleShape shape { get; set; }
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public Vector3 size { get; set; } = Vector3.one;
        [field: SerializeField] public float radius { get; set; } = 0.5f;
        [field: SerializeField] public float height { get; set; } = 2f;
        [field: SerializeField] public bool carving { get; set; }
        [field: SerializeField] public bool carveOnlyStationary { get; set; } = true;
    }
}
