/*
 * Scores how worthwhile a task is for an actor and picks the interactable the actor should go to,
 * using a runtime set of interactables held by the asset. CalculateTaskWeight returns a fixed very
 * low weight when the set is empty, when no interactable can operate or when every one is
 * occupied. Otherwise it adds the flat default weight, one term each for health, stamina and
 * hunger, and a random offset. GetGoal hands the choosing to the set, passing combined distance
 * and in-use penalties.
 */
using Selmelix.Interactables;
using Selmelix.Variables;
using UnityEngine;

namespace Selmelix.AI
{
    [CreateAssetMenu(menuName = "Task")]
    public class Task : ScriptableObject
    {
        /// <summary>
        /// Returned as the score whenever the task can't be used at all.
        /// </summary>
        private const float NOT_AVAILABLE_WEIGHT = -100000.0f;

        [SerializeField] private InteractableRuntimeSet set;
        [Tooltip("Flat rate weight this task has.")]
        [SerializeField] private FloatReference _defaultWeight;
        [SerializeField] private FloatReference _healthWeightModifier;
        [SerializeField] private FloatReference _staminaWeightModifier;
        [SerializeField] private FloatReference _hungerWeightModifier;
        [Tooltip("Penalty interactables get for being far away, e.g. for a distance modifier of 1 the interactable weight is decreased by 1 for every unit(1m) in distance.")]
        [SerializeField] private FloatReference distanceModifier; // penalty interactables get for being far away
        [Tooltip("Flat value that is deducted if the interactable is currently in use.")]
        [SerializeField] private FloatReference inUsePenalty;
        
        public bool isAvailable => (set.Items.Count > 0);
        public float defaultWeight => _defaultWeight;
        public int InteractableCount => set.Count;
        public Interactable GetGoal(Vector3 actorLocation, float actorDistanceModifier, float actorInUsePenalty)
        {
            // The distance modifiers multiply and the penalties add: actor modifier 2 with task
            // modifier 0.5 gives 1, and penalties 3 and 5 give 8.
            return set.GetInteractable(actorLocation, actorDistanceModifier * distanceModifier,
                actorInUsePenalty + inUsePenalty);
        }

        public bool CanBeOperated()
        {
            // One interactable in the set that can operate is enough.
            foreach (var interactable in set.Items)
            {
                if (interactable.CanOperate)
                {
                    return true;
                }
            }

            return false;
        }

        public float CalculateTaskWeight(TaskWeights weights)
        {
            if (!isAvailable || !CanBeOperated())
            {
                return NOT_AVAILABLE_WEIGHT;
            }

            // check capacities of interactables (each interactable has a maximum number of users)
            // there must be at least one slot free to operate the machine
            if (!HasFreeSlot())
            {
                return NOT_AVAILABLE_WEIGHT;
            }
            
            float healthWeight = 0.0f;
            float staminaWeight = 0.0f;
            float hungerWeight = 0.0f; 
                
            // calculate weight for health
            if (_healthWeightModifier != 0.0f && weights.healthWeightModifier != 0.0f)
            {
                // Each term scales with the missing fraction: maxHealth 100, health 25, task
                // modifier 2 and actor modifier 1.5 give 2 * 1.5 * 0.75 = 2.25, and a full bar
                // gives 0. maxHealth must be nonzero here, since float division by zero yields
                // infinity or NaN rather than an error.
                healthWeight = _healthWeightModifier * weights.healthWeightModifier *
                               ((weights.maxHealth - weights.health) / weights.maxHealth);
            }

            if (_staminaWeightModifier != 0.0f && weights.staminaWeightModifier != 0.0f)
            {
                staminaWeight = _staminaWeightModifier * weights.staminaWeightModifier *
                                ((weights.maxStamina - weights.stamina) / weights.maxStamina);
            }

            if (_hungerWeightModifier != 0.0f && weights.hungerWeightModifier != 0.0f)
            {
                hungerWeight = _hungerWeightModifier * weights.hungerWeightModifier *
                               ((weights.maxHunger - weights.hunger) / weights.maxHunger);
            }

            // Random.Range with float bounds can return either bound; tasks with equal terms are
            // ordered only by this offset.
            return _defaultWeight
                   + healthWeight + staminaWeight + hungerWeight
                   + Random.Range(weights.minRandomOffset, weights.maxRandomOffset);
        }

        /// <summary>
        /// True when at least one interactable is not occupied.
        /// </summary>
        public bool HasFreeSlot()
        {
            // Stays false on an empty set; the loop visits every item even after one free item is
            // found.
            bool hasFreeSlot = false;
            foreach (var t in set.Items)
            {
                if (!t.IsOccupied())
                {
                    hasFreeSlot = true;
                }
            }

            return hasFreeSlot;
        }
    }
}
