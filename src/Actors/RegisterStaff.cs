/*
 * Specialises the generic RegisterToRuntimeSet for Staff and StaffRuntimeSet, requiring a Staff on
 * the object.
 */
using UnityEngine;

using Selmelix.Sets;

namespace Selmelix.Actors
{
    [RequireComponent(typeof(Staff))]
    public class RegisterStaff : RegisterToRuntimeSet<StaffRuntimeSet, Staff>
    {
    }
}
