// Stand-in for the A* pathfinding library: an agent that walks in a straight line (open ground) to its destination.
using System;
using UnityEngine;

namespace Pathfinding
{
    /// <summary>
    /// Moves in the XY plane toward the end of its last path at maxSpeed each frame (game time),
    /// stopping within EndReachedDistance. SearchPath takes the current destination as the path end;
    /// with canSearch it does so every RepathRate seconds by itself.
    /// </summary>
    public class AIPath : MonoBehaviour
    {
        public float maxSpeed = 1f;
        public bool canMove = true;
        public bool canSearch = true;

        // The inspector values of the game's agents.
        const float EndReachedDistance = 0.2f;
        const float RepathRate = 0.5f;

        [NonSerialized] Vector3 target = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
        [NonSerialized] Vector3 pathEnd;
        [NonSerialized] bool pathReady;
        [NonSerialized] Vector3 lastVelocity;
        [NonSerialized] float lastRepath = float.NegativeInfinity;

        /// <summary>Where to go; takes effect on the next SearchPath (kept while disabled).</summary>
        public Vector3 destination { get => target; set => target = value; }

        public bool hasPath => pathReady;

        /// <summary>A path was found and the agent is within EndReachedDistance of the destination.</summary>
        public bool reachedDestination => pathReady && Flat(target - transform.position).magnitude <= EndReachedDistance;

        /// <summary>The velocity the agent wants: toward the path end at maxSpeed, zero once there.</summary>
        public Vector3 desiredVelocity
        {
            get
            {
                if (!pathReady)
                    return Vector3.zero;
                Vector3 toEnd = Flat(pathEnd - transform.position);
                return toEnd.magnitude <= EndReachedDistance ? Vector3.zero : toEnd.normalized * maxSpeed;
            }
        }

        /// <summary>The velocity of the last movement step.</summary>
        public Vector3 velocity => lastVelocity;

        public void SearchPath()
        {
            lastRepath = Time.time;
            if (float.IsInfinity(target.x) || float.IsInfinity(target.y))
                return;
            pathEnd = target;
            pathReady = true;
        }

        void Update()
        {
            if (canSearch && Time.time - lastRepath >= RepathRate)
                SearchPath();
            float dt = Time.deltaTime;
            if (dt <= 0f)
                return;
            Vector3 step = canMove ? desiredVelocity * dt : Vector3.zero;
            Vector3 toEnd = Flat(pathEnd - transform.position);
            if (step.magnitude > toEnd.magnitude)
                step = toEnd;
            transform.position += step;
            lastVelocity = step / dt;
        }

        void OnDisable() => lastVelocity = Vector3.zero;

        static Vector3 Flat(Vector3 v) => new Vector3(v.x, v.y, 0f);
    }
}
