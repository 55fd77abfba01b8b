/*
 * Specialises the generic RegisterToRuntimeSet for Visitor and VisitorRuntimeSet, requiring a
 * Visitor on the object.
 */
using Selmelix.Sets;
using UnityEngine;

namespace Selmelix.Actors
{
    [RequireComponent(typeof(Visitor))]
    public class RegisterVisitor : RegisterToRuntimeSet<VisitorRuntimeSet, Visitor>
    {
    }
}
