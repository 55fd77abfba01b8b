using System;
using Selmelix.Grid;
using Selmelix.Sets;
using UnityEngine;
using UnityEngine.AI;
using static Example.Loader;

namespace Example
{
    /// <summary>
    /// The game scene as a saved level holds it, built the way Unity loads it: prefabs under an
    /// inactive Prefabs object, scene objects inactive while their fields are set, then activated.
    /// </summary>
    public class Level
    {
        public const int Rows = 12, Columns = 12;
        /// <summary>The dug room: rows and columns 3 to 8.</summary>
        public const int RoomFirst = 3, RoomLast = 8;

        public GameObject prefabs;
        public TileRuntimeSet roomTiles;
        public GridContainer grid;

        /// <summary>Builds and activates the level.</summary>
        public static Level Load()
        {
            Level level = new Level();
            level.prefabs = Create("Prefabs");
            level.roomTiles = Asset<TileRuntimeSet>("Room Tiles");
            level.grid = CreateGrid(level.prefabs.transform, level.roomTiles, Rows, Columns,
                (row, column) => row >= RoomFirst && row <= RoomLast && column >= RoomFirst && column <= RoomLast);

            ActivateGrid(level.grid);
            return level;
        }

        /// <summary>
        /// A grid of inactive tiles with their containers, Wall unless isRoom says Room, and its
        /// prefabs (floor and one wall piece per WallType) under prefabRoot.
        /// </summary>
        public static GridContainer CreateGrid(Transform prefabRoot, TileRuntimeSet roomTiles, int rows, int columns, Func<int, int, bool> isRoom)
        {
            WallPrefabSet wallSet = Asset<WallPrefabSet>("Wall Set");
            wallSet.prefabs = new GameObject[Enum.GetValues(typeof(WallType)).Length];
            for (int i = 0; i < wallSet.prefabs.Length; i++)
                wallSet.prefabs[i] = Create("Wall_" + (WallType)i, prefabRoot, typeof(MeshFilter), typeof(MeshRenderer));

            GridContainer grid = Create("Grid", null, typeof(GridContainer)).GetComponent<GridContainer>();
            grid.floorPrefab = Create("Floor", prefabRoot, typeof(MeshFilter), typeof(MeshRenderer));
            grid.wallPrefabs = wallSet;
            grid.Rows = rows;
            grid.Columns = columns;
            grid.Tiles = new Tile[rows * columns];

            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    GameObject go = Create("Tile " + row + "," + column, grid.transform,
                        typeof(Tile), typeof(RegisterTile), typeof(NavMeshObstacle), typeof(BoxCollider));
                    Tile tile = go.GetComponent<Tile>();
                    tile.manager = grid;
                    tile.GridPosition = new Vector2Int(row, column);
                    tile.Set("m_type", isRoom(row, column) ? TileType.Room : TileType.Wall);
                    tile.m_navMeshObstacle = go.GetComponent<NavMeshObstacle>();
                    tile.m_container = Create("Container", go.transform);
                    tile.m_wallContainer = Create("Wall", tile.m_container.transform);
                    tile.m_floorContainer = Create("Floor", tile.m_container.transform);
                    tile.m_objectContainer = Create("Objects", tile.m_container.transform);
                    go.GetComponent<RegisterTile>().Set("_set", roomTiles);
                    go.transform.position = grid.GetLocalPositionFromTileIndex(tile.GridPosition);
                    grid.Tiles[row * columns + column] = tile;
                }
            }

            foreach (Tile tile in grid.Tiles)
                tile.AdjacentTiles = grid.GetAdjacentTiles(tile);

            return grid;
        }

        /// <summary>Activates the grid and lays each tile's floor, wall piece and buildable state.</summary>
        public static void ActivateGrid(GridContainer grid)
        {
            grid.gameObject.SetActive(true);
            foreach (Tile tile in grid.Tiles)
            {
                tile.UpdateTileBuildableState();
                tile.ReplaceFloor(grid.floorPrefab);
                tile.UpdateTileModel();
            }
        }
    }
}
