/*
 * Asset-backed runtime set of InputContext objects, passed to contexts such as WallConstruction's.
 */
using UnityEngine;

namespace Selmelix.Input
{
    [CreateAssetMenu(menuName = "Runtime Sets/Input Context")]
    public class ActiveContextsRuntimeSet : Selmelix.Sets.RuntimeSet<InputContext>
    {
    }
}
