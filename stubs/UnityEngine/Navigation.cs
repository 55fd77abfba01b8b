// Stand-in for the Unity engine: navigation agents, obstacles and surfaces, and the animator's
// parameters. There is no baked mesh: agents walk straight to their destination.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    /// <summary>
    /// While enabled and not stopped it moves its transform straight to the destination at speed.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        [SerializeField] private float m_Speed = 3.5f;
        [SerializeField] private float m_StoppingDistance;
        private Vector3 m_destination;
        private bool m_hasDestination;

        public float speed
        {
            get { return m_Speed; }
            set { m_Speed = value; }
        }

        public float stoppingDistance
        {
            get { return m_StoppingDistance; }
            set { m_StoppingDistance = value; }
        }

        public bool isStopped { get; set; }

        public bool updateRotation { get; set; } = true;

        public Vector3 velocity { get; set; }

        public bool pathPending
        {
            get { return false; }
        }

        public Vector3 destination
        {
            get { return m_hasDestination ? m_destination : transform.position; }
            set { SetDestination(value); }
        }

        public float remainingDistance
        {
            get { return Vector3.Distance(transform.position, destination); }
        }

        public Vector3 desiredVelocity
        {
            get
            {
                if (isStopped || !enabled || remainingDistance <= 0f)
                    return Vector3.zero;
                return (destination - transform.position).normalized * m_Speed;
            }
        }

        public bool SetDestination(Vector3 target)
        {
            m_destination = target;
            m_hasDestination = true;
            return true;
        }

        private void Update()
        {
            if (!isStopped && remainingDistance > m_StoppingDistance)
                transform.position = Vector3.MoveTowards(transform.position, destination, m_Speed * Time.deltaTime);
        }
    }

    /// <summary>Where a sample landed on the ground.</summary>
    public struct NavMeshHit
    {
        public Vector3 position;
        public bool hit;
    }

    /// <summary>The walkable ground: everything at height zero.</summary>
    public static class NavMesh
    {
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = new Vector3(sourcePosition.x, 0f, sourcePosition.z), hit = true };
            return true;
        }
    }

    /// <summary>Blocks agents; carving has nothing to cut here.</summary>
    public class NavMeshObstacle : Behaviour
    {
        [SerializeField] private bool m_Carving;

        public bool carving
        {
            get { return m_Carving; }
            set { m_Carving = value; }
        }
    }

    /// <summary>Bakes the navigation mesh of its objects; there is nothing to bake here.</summary>
    public class NavMeshSurface : Behaviour
    {
        public void BuildNavMesh()
        {
        }
    }
}

namespace UnityEngine
{
    /// <summary>
    /// Keeps bool and float parameters; it has no clips, so root motion is zero.
    /// </summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();

        public Vector3 deltaPosition
        {
            get { return Vector3.zero; }
        }

        public static int StringToHash(string name)
        {
            int hash = 17;
            foreach (char c in name)
                hash = hash * 31 + c;
            return hash;
        }

        public void SetBool(string name, bool value)
        {
            m_bools[StringToHash(name)] = value;
        }

        public bool GetBool(string name)
        {
            return m_bools.TryGetValue(StringToHash(name), out bool value) && value;
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(StringToHash(name), value);
        }

        public void SetFloat(int id, float value)
        {
            m_floats[id] = value;
        }

        /// <summary>Moves the parameter toward value, reaching it over about dampTime.</summary>
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            float current = GetFloat(id);
            m_floats[id] = dampTime <= 0f ? value : current + (value - current) * Mathf.Clamp01(deltaTime / dampTime);
        }

        public float GetFloat(string name)
        {
            return GetFloat(StringToHash(name));
        }

        public float GetFloat(int id)
        {
            return m_floats.TryGetValue(id, out float value) ? value : 0f;
        }
    }
}
