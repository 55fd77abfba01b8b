/*
 * Asset-backed runtime set of Tile components, into which Room tiles register themselves.
 */
using UnityEngine;
using Selmelix.Grid;

namespace Selmelix.Sets
{
    [RequireComponent(typeof(Tile))]
    [CreateAssetMenu(menuName = "Runtime Sets/Tiles")]
    public class TileRuntimeSet : RuntimeSet<Tile> { }
}
