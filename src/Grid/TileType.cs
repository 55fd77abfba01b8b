/*
 * Lists grid tile kinds: empty void, room floor, or wall.
 */
namespace Selmelix.Grid
{
    public enum TileType
    {
        Void,
        Room,
        Wall
    }
}
