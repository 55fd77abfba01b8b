/*
 * Applies fixed stat changes once a second to each visitor inside this object's trigger collider.
 * Trigger enter and exit keep the visitors list up to date, tracking only visitors that match any
 * arch type or visitor type set as a filter. OnEnable starts the one-second Tick, and OnDisable
 * cancels it.
 */
using Selmelix.Variables;
using System.Collections.Generic;
using UnityEngine;

namespace Selmelix.Actors
{
    public class StatAoE : MonoBehaviour
    {
        [HideInInspector]
        protected Collider _collider;

        [SerializeField]
        private IntReference healthAoE;
        [SerializeField]
        private IntReference hungerAoE;
        [SerializeField]
        private IntReference staminaAoE;
        [SerializeField]
        private IntReference timeAoE;

        [SerializeField]
        protected VisitorArchType visitorArchType;
        [SerializeField]
        protected VisitorType visitorType;

        [HideInInspector]
        protected List<Visitor> visitors = new List<Visitor>();

        /// <summary>
        /// Forces the collider into trigger mode so the trigger callbacks fire, and logs an error
        /// if there is none.
        /// </summary>
        private void OnValidate()
        {
            _collider = GetComponent<Collider>();

            if (_collider == null)
            {
                Debug.LogError("Attach a collider to  this gameobject!");
                return;
            }

            _collider.isTrigger = true;
        }

        protected virtual void OnEnable()
        {
            InvokeRepeating("Tick", 1, 1);
        }

        protected virtual void OnDisable()
        {
            CancelInvoke();
        }

        protected void Tick()
        {
            // Each amount goes through Stat.ApplyChange, which clamps the stat between 0 and its
            // maximum. A negative amount drains it.
            foreach (Visitor visitor in visitors)
            {
                visitor.health.ApplyChange(healthAoE);
                visitor.hunger.ApplyChange(hungerAoE);
                visitor.stamina.ApplyChange(staminaAoE);
                visitor.time.ApplyChange(timeAoE);
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            Visitor visitor = other.GetComponent<Visitor>();

            if (visitor && visitors.Contains(visitor) == false)
            {
                // A null filter accepts every visitor. A filter that is set must match the
                // visitor's asset exactly.
                if (visitorArchType != null && visitorArchType != visitor.archType)
                    return;

                if (visitorType != null && visitorType != visitor.visitorType)
                    return;

                visitors.Add(visitor);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            Visitor visitor = other.GetComponent<Visitor>();

            if (visitor && visitors.Contains(visitor))
            {
                visitors.Remove(visitor);
            }
        }
    }
}
