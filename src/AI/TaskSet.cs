using System.Collections.Generic;
using UnityEngine;

namespace Selmelix.AI
{
    [CreateAssetMenu(menuName = "Sets/Task Set")]
    public class TaskSet : ScriptableObject
    {
        /// <summary>
        /// A starting maximum equal to Task's unavailable sentinel. An unavailable task scores
        /// exactly this and never beats it, so the task comes back null.
        /// </summary>
        private const float TASK_NULL_WEIGHT = -100000.0f;
        
        [SerializeField] private Task[] tasks;

        /// <summary>
        /// The first task in the array is the staff task. It is returned only if it has
        /// interactables and Task.HasFreeSlot reports a free slot.
        /// </summary>
        public Task StaffTask()
        {
            if (tasks.Length == 0)
            {
                return null;
            }

            if (tasks[0].InteractableCount == 0)
            {
                return null;
            }
            
            if (!tasks[0].HasFreeSlot())
            {
                return null;
            }
            
            return tasks[0];
        }

        /// <summary>
        /// Returns the highest scoring task through task, along with its score. Ties keep the
        /// earlier task.
        /// </summary>
        public float GetTask(out Task task, TaskWeights weights)
        {
            task = null;

            if (tasks.Length == 0)
            {
                return TASK_NULL_WEIGHT;
            }
            
            float maxWeight = TASK_NULL_WEIGHT;
            for (int i = 0; i < tasks.Length; i++)
            {
                float weight = tasks[i].CalculateTaskWeight(weights);
                if (weight > maxWeight)
                {
                    maxWeight = weight;
                    task = tasks[i];
                }
            }

            return maxWeight;
        }

        /// <summary>
        /// Roulette selection among usable tasks with a free slot, in proportion to the default
        /// weight. For example, weights 1 and 3 give chances of 25% and 75%.
        /// </summary>
        public Task GetRandomTask()
        {
            if (tasks.Length == 0)
            {
                return null;
            }

            float totalWeight = 0.0f;
            List<int> feasableTasks = new List<int>();

            for (int i = 0; i < tasks.Length; i++)
            {
                // add all available tasks
                if (tasks[i].isAvailable && tasks[i].CanBeOperated() && tasks[i].HasFreeSlot())
                {
                    feasableTasks.Add(i);
                    totalWeight += tasks[i].defaultWeight;
                }
            }

            // no task is available
            if (feasableTasks.Count == 0)
            {
                return null;
            }

            
            // Because totalWeight is included, the draw can land exactly on the total, past every
            // half-open band; the last feasible task takes it, as it takes a total of zero.
            float randomNumber = Random.Range(0.0f, totalWeight);
            float costSoFar = 0.0f;

            for (int i = 0; i < feasableTasks.Count; i++)
            {
                Task feasableTask = tasks[feasableTasks[i]];
                if (randomNumber >= costSoFar && randomNumber < costSoFar + feasableTask.defaultWeight || i == feasableTasks.Count - 1)
                {
                    return feasableTask;
                }

                costSoFar += feasableTask.defaultWeight;
            }

            return null;
        }
        
    }
}
