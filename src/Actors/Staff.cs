/*
 * A staff actor that takes the staff task from its needs set and pays upkeep. Starting one second
 * after the object is enabled, TickVitals deducts currencyCostPerSecond from the shared currency
 * every second. StaffRuntimeSet.TickCost can also call TickVitals for each registered staff
 * member.
 */
using Selmelix.AI;
using Selmelix.AI.StateMachines;
using Selmelix.Variables;
using UnityEngine;

namespace Selmelix.Actors
{
    public class Staff : Actor
    {
        [SerializeField]
        private int currencyCostPerSecond;
        [SerializeField]
        private int energyCostPerSecond;
        
        //Global References
        [Header("Global References")]
        [SerializeField]
        private CurrencyVariable currency;

        /// <summary>
        /// When the needs set offers a staff task, that task becomes current. Its goal is then
        /// picked from this position with the distance and in-use penalties, and bound to this
        /// actor. With no task, nothing changes.
        /// </summary>
        public override void Idle()
        {
            Task task = _needs.StaffTask();

            if (task != null)
            {
                currentTask = task;
                _destinationInteractable = currentTask.GetGoal(transform.position, distanceModifier, inUsePenalty);
                _destinationInteractable.BindActor(this);
            }
        }

        public override void CompleteTask()
        {
            base.CompleteTask();
        }

        private void OnEnable()
        {
            InvokeRepeating("TickVitals", 1, 1);
        }

        /// <summary>
        /// Deducts currencyCostPerSecond each time it is called, once a second from the
        /// InvokeRepeating started in OnEnable.
        /// </summary>
        public void TickVitals()
        {
            currency.ApplyChange(-currencyCostPerSecond, transform.position);
        }
    }
}
