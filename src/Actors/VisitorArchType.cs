/*
 * An empty asset type used as an identity tag. Visitors and stat areas compare references to it.
 */
using UnityEngine;

namespace Selmelix.Actors
{
    [CreateAssetMenu(menuName = "Enums/Visitor Arch Type")]
    public class VisitorArchType : ScriptableObject
    {
    }
}
