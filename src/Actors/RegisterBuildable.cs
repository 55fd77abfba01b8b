/*
 * Adds its object's Transform to a BuildableRuntimeSet through the generic registration base.
 */
using Selmelix.Sets;
using UnityEngine;
using Selmelix.Construction;

namespace Selmelix.Actors
{
    public class RegisterBuildable : RegisterToRuntimeSet<BuildableRuntimeSet, Transform>
    {
    }
}
