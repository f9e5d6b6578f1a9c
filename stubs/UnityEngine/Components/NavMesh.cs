// Stand-in for UnityEngine.AI's NavMesh, NavMeshAgent, NavMeshPath, NavMeshObstacle and their
// enums: navigation is state only. There is no baked navigation mesh, so NavMesh.CalculatePath
// finds no path (false, and the path is marked invalid) and an agent never moves by itself: it
// keeps its destination, speed and stop flag, its velocity stays zero unless set, Warp puts it
// (its transform) where asked, and SetDestination takes the straight line to its destination as
// a complete path, so its remaining distance is that line. Area names come from the project's
// area table below (Unity keeps it in the project settings); unknown names give -1, as in Unity.
using System;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

    public enum NavMeshObstacleShape { Capsule = 0, Box = 1 }

    public sealed class NavMeshPath
    {
        internal NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>Not a Unity API: the project's navigation areas by index (Unity's three built-in ones first); the start may add more.</summary>
        public static readonly string[] AreaNames = { "Walkable", "Not Walkable", "Jump", null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null };

        public static int GetAreaFromName(string areaName) { return Array.IndexOf(AreaNames, areaName); }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.status = NavMeshPathStatus.PathInvalid;
            return false;
        }
    }

    public sealed class NavMeshAgent : Behaviour
    {
        [field: SerializeField] public float speed { get; set; } = 3.5f;
        [field: SerializeField] public float stoppingDistance { get; set; }
        [field: SerializeField] public int areaMask { get; set; } = NavMesh.AllAreas;
        public bool isStopped { get; set; }
        public Vector3 velocity { get; set; }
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
            return path.status != NavMeshPathStatus.PathInvalid;
        }

        public float remainingDistance { get { return Vector3.Distance(transform.position, target); } }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            return true;
        }

        public void Stop() { isStopped = true; }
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
