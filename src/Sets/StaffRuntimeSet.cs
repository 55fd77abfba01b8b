/*
 * A runtime set of Staff. Each TickCost call runs TickVitals once on every registered staff
 * member, deducting that member's upkeep from currency.
 */
using Selmelix.Actors;
using UnityEngine;

namespace Selmelix.Sets
{
    [CreateAssetMenu(menuName = "Runtime Sets/Staff")]
    [RequireComponent(typeof(Staff))]
    public class StaffRuntimeSet : RuntimeSet<Staff>
    {
        public void TickCost()
        {
            foreach(Staff staff in Items)
            {
                staff.TickVitals();
            }
        }
    }
}
