/*
 * A runtime set specialised for Visitor components, adding no members of its own.
 */
using Selmelix.Actors;
using UnityEngine;

namespace Selmelix.Sets
{
    [CreateAssetMenu(menuName = "Runtime Sets/Visitor")]
    [RequireComponent(typeof(Visitor))]
    public class VisitorRuntimeSet : RuntimeSet<Visitor>
    {

    }
}
