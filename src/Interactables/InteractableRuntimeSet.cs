/*
 * Keeps a runtime set of interactables and picks one for an actor by score. Operable ones score
 * the negative scaled distance to their anchor, plus a penalty if in use, and inoperable ones
 * score -10000. Each pick is stamped by hash code with the current time. For suspendAfterUse
 * seconds after that, the item gets suspendPenalty added in later picks and is not counted by
 * IsAvailable.
 */
using System.Collections.Generic;
using UnityEngine;
using Selmelix.Sets;

namespace Selmelix.Interactables
{
    [CreateAssetMenu(menuName = "Runtime Sets/Interactables")]
    public class InteractableRuntimeSet : RuntimeSet<Interactable>
    {
        [SerializeField]
        private float suspendAfterUse = 10.0f;

        [SerializeField]
        private float suspendPenalty = -10.0f;

        /// <summary>
        /// Maps an item's hash code to the Time.time it was last returned; expired entries are
        /// removed lazily when an item is examined.
        /// </summary>
        private Dictionary<int, float> timeLastUsed = new Dictionary<int, float>();

        public int Count { get { return Items.Count; } }

        public int DictionairyCount { get { return timeLastUsed.Count; } }

        /// <summary> Returns an interactable that is closest to the reference point. Not in use will be given a bonus. </summary>
        public Interactable GetInteractable(Vector3 actorLocation, float distanceModifier, float inUsePenalty)
        {
            if (Items.Count == 0) { return null; }
            Interactable nearestInteractable = null;
            // Lower than the -10000 given to inoperable items, so some item is always chosen when
            // the set is not empty, even if none can operate.
            float bestScore = -1000000;
            for (int i = 0; i < Items.Count; i++)
            {
                float cost = 0;
                if (Items[i].CanOperate)
                {
                    // For example, distanceModifier 2 and a distance of 3 give -6, and a busy item
                    // with inUsePenalty -5 gives -11.
                    cost = -1f * distanceModifier * Vector3.Distance(actorLocation, Items[i].interactionAnchor);
                    if (Items[i].inUse) { cost += inUsePenalty; }
                }
                else
                {
                    cost = -10000;
                }

                // The suspension lookup runs only for items that already beat the best score; the
                // penalty can then drop them back below it.
                if (cost > bestScore)
                {
                    int hash = Items[i].GetHashCode();
                    if (timeLastUsed.ContainsKey(hash))
                    {
                        float lastUsed = timeLastUsed[hash];
                        if (Time.time > lastUsed + suspendAfterUse)
                        {
                            timeLastUsed.Remove(hash);
                        }
                        else
                        {
                            cost += suspendPenalty;
                        }
                    }

                    if (cost > bestScore)
                    {
                        nearestInteractable = Items[i];
                        bestScore = cost;
                    }
                }
            }

            // Re-stamping the winner restarts its suspension window.
            int finalHash = nearestInteractable.GetHashCode();
            if (timeLastUsed.ContainsKey(finalHash))
            {
                timeLastUsed.Remove(finalHash);
            }
            timeLastUsed.Add(finalHash, Time.time);

            return nearestInteractable;
        }

        /// <summary> Returns true if there are any usable interactable. False otherwise. </summary>
        public bool IsAvailable()
        {
            bool retVal = false;

            for (int i = 0; i < Items.Count; i++)
            {
                if (!Items[i].CanOperate) { continue; }
                int hash = Items[i].GetHashCode();
                if (timeLastUsed.ContainsKey(hash))
                {
                    float lastUsed = timeLastUsed[hash];
                    if (Time.time > lastUsed + suspendAfterUse)
                    {
                        timeLastUsed.Remove(hash);
                        retVal = true;
                    }
                }
                else
                {
                    retVal = true;
                }
            }

            return retVal;
        }
    }
}
