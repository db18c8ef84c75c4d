// Stand-in for the Unity engine: the navigation agent (straight-line moves, no navmesh, no path finding).
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum ObstacleAvoidanceType { NoObstacleAvoidance }

    /// <summary>Each frame every live enabled agent moves straight toward its destination at its speed.</summary>
    public class NavMeshAgent : Behaviour
    {
        const float kArrived = 0.01f; // closer than this to the destination counts as arrived
        static readonly List<NavMeshAgent> sAgents = new List<NavMeshAgent>();

        // settings kept as set (defaults as Unity's); only speed is used for the move
        public float speed = 3.5f, acceleration = 8f, angularSpeed = 120f;
        public bool autoBraking = true, autoRepath = true;
        public ObstacleAvoidanceType obstacleAvoidanceType;
        public int avoidancePriority = 50;

        Vector3 mDestination;
        bool mHasPath;

        static NavMeshAgent()
        {
            Engine.sReset += () => sAgents.Clear();
            Engine.sUpdate += OnUpdate;
        }

        public NavMeshAgent() { sAgents.Add(this); }

        public Vector3 destination { get { return mDestination; } set { SetDestination(value); } }
        public bool hasPath { get { return mHasPath; } }
        public bool pathPending { get { return false; } }
        public bool isOnNavMesh { get { return true; } }

        public bool SetDestination(Vector3 inTarget)
        {
            mDestination = inTarget;
            mHasPath = true;
            return true;
        }

        public bool Warp(Vector3 inPosition)
        {
            transform.position = inPosition;
            mHasPath = false;
            return true;
        }

        static void OnUpdate()
        {
            sAgents.RemoveAll(a => a == null);
            foreach (NavMeshAgent a in sAgents.ToArray())
                if (a.isLive && a.enabled && a.mHasPath) a.Move(Time.deltaTime);
        }

        void Move(float inDeltaTime)
        {
            Vector3 aTo = mDestination - transform.position;
            float aDis = aTo.magnitude, aStep = speed * inDeltaTime;
            if (aDis - aStep <= kArrived)
            {
                transform.position = mDestination;
                mHasPath = false;
            }
            else transform.position += aTo * (aStep / aDis);
        }
    }
}
