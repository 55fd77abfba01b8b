/*
 * A one-shot variant of StatAoE. On enable it collects every visitor whose collider lies within
 * radius, using the same filters, and applies the stat amounts once. OnEnable is overridden
 * without calling the base, so no repeating tick starts, and each re-enable applies another burst.
 */
using UnityEngine;

namespace Selmelix.Actors
{
    public class StatExplosion : StatAoE
    {
        [SerializeField]
        private float radius = 15;

        protected override void OnEnable()
        {
            visitors.Clear();
            Collider[] colliders = Physics.OverlapSphere(transform.position, radius);

            foreach (Collider col in colliders)
            {
                Visitor visitor = col.GetComponent<Visitor>();

                // A visitor with several colliders is added only once.
                if (visitor && visitors.Contains(visitor) == false)
                {
                    if (visitorArchType != null && visitorArchType != visitor.archType)
                        continue;

                    if (visitorType != null && visitorType != visitor.visitorType)
                        continue;

                    visitors.Add(visitor);
                }
            }

            Tick();
        }

        public void SetRadius(float newRad)
        {
            radius = newRad;
        }

        protected override void OnDisable()
        {
        }
    }
}
