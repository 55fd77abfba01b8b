/*
 * Adds its Tile to the tile runtime set when enabled, but only when that tile is a Room.
 */
using Selmelix.Sets;
using UnityEngine;

namespace Selmelix.Grid
{
    [RequireComponent(typeof(Tile))]
    public class RegisterTile : RegisterToRuntimeSet<TileRuntimeSet, Tile>
    {
        protected override void OnEnable()
        {
            Tile tile = GetComponent<Tile>();
            if (tile.Type == TileType.Room)
                Register();
        }
    }
}
