// Stand-in for the Unity engine: box colliders, ray casts, sphere overlaps and trigger messages.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A half-line from origin along a normalised direction.</summary>
    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 GetPoint(float distance)
        {
            return origin + direction * distance;
        }
    }

    /// <summary>What a ray cast hit.</summary>
    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;

        public Transform transform
        {
            get { return collider ? collider.transform : null; }
        }
    }

    /// <summary>
    /// A shape that ray casts, overlaps and triggers see while enabled on an active object.
    /// </summary>
    public abstract class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;
        internal readonly HashSet<Collider> m_touching = new HashSet<Collider>();

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public bool isTrigger
        {
            get { return m_IsTrigger; }
            set { m_IsTrigger = value; }
        }

        internal abstract bool Raycast(Ray ray, float maxDistance, out float distance);

        internal abstract Vector3 ClosestPoint(Vector3 point);

        internal abstract void WorldBounds(out Vector3 min, out Vector3 max);
    }

    /// <summary>A box of size around center, placed by the transform.</summary>
    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public Vector3 size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        internal override bool Raycast(Ray ray, float maxDistance, out float distance)
        {
            distance = 0f;
            Vector3 origin = transform.InverseTransformPoint(ray.origin);
            Vector3 direction = transform.InverseTransformPoint(ray.origin + ray.direction) - origin;
            Vector3 min = m_Center - m_Size * 0.5f, max = m_Center + m_Size * 0.5f;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;

            for (int axis = 0; axis < 3; axis++)
            {
                float o = Axis(origin, axis), d = Axis(direction, axis);
                float lo = Axis(min, axis), hi = Axis(max, axis);
                if (Mathf.Abs(d) < 1e-8f)
                {
                    if (o < lo || o > hi)
                        return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }

            // A ray that starts inside the box does not hit it.
            if (near > far || near < 0f || near > maxDistance)
                return false;
            distance = near;
            return true;
        }

        internal override Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 local = transform.InverseTransformPoint(point);
            Vector3 min = m_Center - m_Size * 0.5f, max = m_Center + m_Size * 0.5f;
            local = new Vector3(Mathf.Clamp(local.x, min.x, max.x), Mathf.Clamp(local.y, min.y, max.y), Mathf.Clamp(local.z, min.z, max.z));
            return transform.TransformPoint(local);
        }

        internal override void WorldBounds(out Vector3 min, out Vector3 max)
        {
            min = Vector3.one * float.PositiveInfinity;
            max = Vector3.one * float.NegativeInfinity;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = m_Center + Vector3.Scale(m_Size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                Vector3 world = transform.TransformPoint(corner);
                min = new Vector3(Mathf.Min(min.x, world.x), Mathf.Min(min.y, world.y), Mathf.Min(min.z, world.z));
                max = new Vector3(Mathf.Max(max.x, world.x), Mathf.Max(max.y, world.y), Mathf.Max(max.z, world.z));
            }
        }

        private static float Axis(Vector3 v, int axis)
        {
            return axis == 0 ? v.x : axis == 1 ? v.y : v.z;
        }
    }

    /// <summary>
    /// Queries over the enabled colliders of active objects.
    /// </summary>
    public static class Physics
    {
        private static Collider[] Colliders()
        {
            return Engine.Objects().Where(go => go.activeInHierarchy)
                .SelectMany(go => go.GetComponents<Collider>()).Where(c => c.enabled).ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (Collider c in Colliders())
            {
                if (c.Raycast(ray, maxDistance, out float distance) && (!found || distance < hitInfo.distance))
                {
                    found = true;
                    hitInfo = new RaycastHit { collider = c, distance = distance, point = ray.GetPoint(distance) };
                }
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return Colliders().Where(c => Vector3.Distance(c.ClosestPoint(position), position) <= radius).ToArray();
        }

        /// <summary>OnTriggerEnter and OnTriggerExit to each trigger's object as others start or stop overlapping it.</summary>
        internal static void SendTriggerMessages()
        {
            // Overlap is tested on the world-aligned bounds of each box, so rotated boxes touch
            // sooner than in Unity, which tests the real shapes. No Rigidbody is needed here,
            // while Unity sends trigger messages only when one of the pair has one.
            Collider[] colliders = Colliders();
            // OnTriggerStay is never sent in this stub, unlike Unity.
            foreach (Collider trigger in colliders.Where(c => c.isTrigger))
            {
                trigger.WorldBounds(out Vector3 min, out Vector3 max);
                var now = new HashSet<Collider>(colliders.Where(c => c != trigger && Overlaps(c, min, max)));

                foreach (Collider other in trigger.m_touching.Where(c => !now.Contains(c)).ToArray())
                {
                    trigger.m_touching.Remove(other);
                    Send(trigger, "OnTriggerExit", other);
                }
                foreach (Collider other in now.Where(c => !trigger.m_touching.Contains(c)).ToArray())
                {
                    trigger.m_touching.Add(other);
                    Send(trigger, "OnTriggerEnter", other);
                }
            }
        }

        private static bool Overlaps(Collider c, Vector3 min, Vector3 max)
        {
            c.WorldBounds(out Vector3 cMin, out Vector3 cMax);
            return cMin.x <= max.x && cMax.x >= min.x && cMin.y <= max.y && cMax.y >= min.y && cMin.z <= max.z && cMax.z >= min.z;
        }

        private static void Send(Collider trigger, string message, Collider other)
        {
            // Only the trigger's own object gets the message here, unless the other collider is a
            // trigger too; Unity also sends it to the other collider's object.
            foreach (MonoBehaviour b in trigger.GetComponents<MonoBehaviour>())
            {
                if (b.m_awake)
                    Engine.SendMessage(b, message, other);
            }
        }
    }
}
