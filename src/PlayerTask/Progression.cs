/*
 * Each frame, checks every unfinished player task against the game state and counts finished ones
 * for the header text. Each event type has its own condition: a named buildable being placed, a
 * visitor count or rating threshold, or a broken machine. Some types first reveal their UI element
 * and fire onEnter at a lower threshold. A met condition starts a coroutine that fires
 * onCompletion, shows the element's checkmark, marks the task done and hides the element after a
 * delay.
 */
using UnityEngine;
using System.Collections;
using Selmelix.Construction;
using Selmelix.Variables;
using UnityEngine.UI;
using Selmelix.UI;
using Selmelix.Sets;
using Selmelix.Interactables;

namespace Selmelix.PlayerTask
{
    public class Progression : MonoBehaviour
    {
        [Header("References")]

        [SerializeField]
        private Text taskHeaderText;

        [SerializeField]
        private CurrencyVariable money;

        [SerializeField]
        private CurrencyVariable rating;

        [SerializeField]
        private BuildableRuntimeSet builables;

        [SerializeField]
        private VisitorRuntimeSet visitors;

        [SerializeField]
        private UIBuildModeList buildableUI;

        [Header("Settings")]
        public FloatReference secondsToTaskHide;

        [Header("Player Tasks")]
        public PlayerTask[] tasks;

        private int completedTasks;

        void Update()
        {
            // Recounted from scratch every frame; completed tasks are counted and skipped, so each
            // task completes once.
            completedTasks = 0;
            foreach (PlayerTask task in tasks)
            {
                if (task.isCompleted) { completedTasks++; continue; }
                switch (task.whichEvent)
                {
                    case EventType.BuildEntrance:
                        if (CheckIfBuild("Entrance"))
                        {
                            // The coroutine sets isCompleted before its first yield, so this task
                            // is skipped next frame and the coroutine starts only once.
                            StartCoroutine(TaskCompleted(task));
                        }
                        break;

                    case EventType.ConcurrentVisitors:
                        if (visitors.Items.Count >= 20)
                        {
                            StartCoroutine(TaskCompleted(task));
                        }
                        break;

                    case EventType.RatingForGambler:
                        // Revealed at rating above 50 and completed above 150; if rating jumps
                        // past 150 at once, both happen in the same frame.
                        if (!task.taskElementGameobject.activeSelf && !task.isCompleted && rating.value > 50)
                        {
                            task.taskElementGameobject.SetActive(true);
                            task.onEnter.Invoke();
                        }

                        if (rating.value > 150)
                        {
                            StartCoroutine(TaskCompleted(task));
                        }
                        break;

                    case EventType.BuildAltar:
                        // The task appears once at least three visitors exist, but it completes
                        // whenever an altar is placed, even before it appears.
                        if (!task.taskElementGameobject.activeSelf && !task.isCompleted && visitors.Items.Count >= 3)
                        {
                            task.taskElementGameobject.SetActive(true);
                            task.onEnter.Invoke();
                        }
                        if (CheckIfBuild("Altar"))
                        {
                            StartCoroutine(TaskCompleted(task));
                        }
                        break;

                    case EventType.BuildBasicNeeds:
                        // Both a vending machine and a bed must be placed.
                        if (CheckIfBuild("VendingMachine") && CheckIfBuild("Bed"))
                        {
                            StartCoroutine(TaskCompleted(task));
                        }
                        break;

                    case EventType.BuildGenerator:
                        if (CheckIfBuild("GeneratorCoil"))
                        {
                            StartCoroutine(TaskCompleted(task));
                        }
                        break;

                    case EventType.HireHandyman:
                        // Revealed when any placed buildable is broken; completed by placing a
                        // staff entrance.
                        if (!task.taskElementGameobject.activeSelf && !task.isCompleted && CheckForBroken())
                        {
                            task.taskElementGameobject.SetActive(true);
                            task.onEnter.Invoke();
                        }
                        if (CheckIfBuild("StaffEntrance"))
                        {
                            StartCoroutine(TaskCompleted(task));
                        }
                        break;

                    case EventType.RatingForScientists:
                        if (!task.taskElementGameobject.activeSelf && !task.isCompleted && rating.value > 150)
                        {
                            task.taskElementGameobject.SetActive(true);
                            task.onEnter.Invoke();
                        }

                        if (rating.value > 200)
                        {
                            StartCoroutine(TaskCompleted(task));
                        }
                        break;
                }
            }

            // With 8 tasks and 3 done this shows "Tasks (3/8)"; a task completed during this frame
            // is counted only on the next one.
            taskHeaderText.text = "Tasks (" + completedTasks + "/" + tasks.Length + ")";
        }

        public void EnableBuildable(int i)
        {
            buildableUI.UnlockButton(i);
        }

        public bool CheckForBroken()
        {
            bool broken = false;
            for (int i = 0; i < builables.Items.Count; ++i) //iterate through all builables placed
            {
                // Returns true at the first placed buildable whose Interactable is broken.
                if (builables.Items[i].GetComponent<Interactable>().isBroken) //...if one is broken
                {
                    broken = true;
                    break;
                }
            }
            return broken;
        }

        public bool CheckIfBuild(string name)
        {
            bool placed = false;
            for (int i = 0; i < builables.Items.Count; ++i) //iterate through all builables placed
            {
                // Drops the last 7 characters of the object name before comparing, so "Bed(Clone)"
                // matches "Bed"; a name shorter than 7 characters makes Substring throw.
                if (builables.Items[i].name.Substring(0, builables.Items[i].name.Length - 7) == name) //...if the given object is placed
                {
                    placed = true;
                    break;
                }
            }
            return placed;
        }

        /// <summary>
        /// Runs up to the yield within the StartCoroutine call, so the callback, checkmark and
        /// completed flag apply at once; only hiding waits secondsToTaskHide.
        /// </summary>
        IEnumerator TaskCompleted(PlayerTask task)
        {
            task.onCompletion.Invoke();
            if (task.taskElementGameobject)
            {
                // Expects a child named Checkmark under the element.
                task.taskElementGameobject.transform.Find("Checkmark").gameObject.SetActive(true);
            }
            task.isCompleted = true;
            yield return new WaitForSeconds(secondsToTaskHide.value);
            // A task without an element has nothing to hide.
            if (task.taskElementGameobject)
                task.taskElementGameobject.SetActive(false);
        }
    }
}
