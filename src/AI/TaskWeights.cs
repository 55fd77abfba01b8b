/*
 * Plain data struct for an AI task, holding maximum and current health, stamina and hunger, a
 * weight modifier for each, and a random offset range.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Selmelix.AI
{
    public struct TaskWeights
    {
        // max variables
        public float maxHealth;
        public float maxStamina;
        public float maxHunger;

        // current variables
        public float health;
        public float stamina;
        public float hunger;

        // modifiers
        public float healthWeightModifier;
        public float staminaWeightModifier;
        public float hungerWeightModifier;

        // random offsets
        public float minRandomOffset;
        public float maxRandomOffset;
    }
}
