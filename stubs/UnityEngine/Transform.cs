// Stand-in for the Unity engine: the transform hierarchy with local and world position, rotation
// and scale.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Position, rotation and scale of an object, relative to its parent.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        private Vector3 m_localPosition = Vector3.zero;
        private Quaternion m_localRotation = Quaternion.identity;
        private Vector3 m_localScale = Vector3.one;
        private Transform m_parent;
        private readonly List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_localRotation; }
            set { m_localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return m_localRotation.eulerAngles; }
            set { m_localRotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return HasParent ? m_parent.TransformPoint(m_localPosition) : m_localPosition; }
            set { m_localPosition = HasParent ? m_parent.InverseTransformPoint(value) : value; }
        }

        public Quaternion rotation
        {
            get { return HasParent ? m_parent.rotation * m_localRotation : m_localRotation; }
            set { m_localRotation = HasParent ? Quaternion.Inverse(m_parent.rotation) * value : value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            // The scales are multiplied per axis and parent rotation is ignored, unlike Unity,
            // whose lossyScale takes rotated parents into account.
            get { return HasParent ? Vector3.Scale(m_parent.lossyScale, m_localScale) : m_localScale; }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public int childCount
        {
            get { return m_children.Count; }
        }

        private bool HasParent
        {
            get { return !ReferenceEquals(m_parent, null); }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;

            SetParentInternal(parent);

            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = HasParent ? m_parent.lossyScale : Vector3.one;
                localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }

            Engine.ActivationChanged(gameObject, wasActive);
        }

        internal void SetParentInternal(Transform parent)
        {
            if (HasParent)
                m_parent.m_children.Remove(this);
            m_parent = parent;
            if (HasParent)
                m_parent.m_children.Add(this);
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, point);
            return HasParent ? m_parent.TransformPoint(local) : local;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = HasParent ? m_parent.InverseTransformPoint(point) : point;
            local = Quaternion.Inverse(m_localRotation) * (local - m_localPosition);
            return new Vector3(Divide(local.x, m_localScale.x), Divide(local.y, m_localScale.y), Divide(local.z, m_localScale.z));
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }

        private static float Divide(float value, float scale)
        {
            return scale == 0f ? 0f : value / scale;
        }

        /// <summary>Rotates by Euler angles in local space.</summary>
        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            m_localRotation = m_localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Transform GetChild(int index)
        {
            return m_children[index];
        }

        /// <summary>The direct child of that name, active or not.</summary>
        public Transform Find(string name)
        {
            // Only a direct child's exact name matches, so a path such as "a/b" gives null in this
            // stub, unlike Unity, which follows the path down the hierarchy.
            return m_children.FirstOrDefault(c => c.name == name);
        }

        internal Transform[] Children()
        {
            return m_children.ToArray();
        }

        public IEnumerator GetEnumerator()
        {
            return Children().GetEnumerator();
        }
    }
}
