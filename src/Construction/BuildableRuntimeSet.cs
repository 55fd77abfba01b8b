/*
 * Asset-backed runtime set of Transforms, creatable from the asset menu.
 */
using Selmelix.Sets;
using UnityEngine;

namespace Selmelix.Construction
{
    [CreateAssetMenu(menuName = "Runtime Sets/Buildables")]
    public class BuildableRuntimeSet : RuntimeSet<Transform>
    {
    }
}
