/*
 * Holds a rectangular grid of Tile components in one flat row-major array and converts between
 * grid indices and world positions. A grid index is (row, column): the row maps to world z and the
 * column to world x. Positions are offset either so the grid is centred on the transform or so
 * tile (0, 0) sits half a unit from it in x and z. Neighbour lookups return the eight surrounding
 * tiles in a fixed ring order that Tile relies on for its wall shapes, with null for cells off the
 * grid. The static helpers turn such a ring into types or occupancy flags.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

namespace Selmelix.Grid
{
    // Container for the current grid
    [ExecuteInEditMode]
    [Serializable]
    public class GridContainer : MonoBehaviour
    {
        /// <summary>
        /// Row-major: (row, column) is at row × Columns + column. GetTile relies on this array
        /// holding Rows × Columns entries; the Rows and Columns setters don't resize it.
        /// </summary>
        [SerializeField, HideInInspector] private Tile[] m_tiles;

        public GameObject floorPrefab;
        public WallPrefabSet wallPrefabs;

        [SerializeField] private bool m_isGridCentered = false;

        [SerializeField] private bool m_debugDraw = false;

        [SerializeField] private Vector3 m_offset = Vector3.zero;

        [SerializeField, Range(1, 256)] private int m_rows = 16;

        public Tile[] Tiles
        {
            get
            {
                return m_tiles;
            }

            set
            {
                m_tiles = value;
            }
        }

        public int Rows
        {
            get
            {
                return m_rows;
            }

            set
            {
                m_rows = value;
            }
        }

        [SerializeField, Range(1, 256)] private int m_columns = 16;

        public int Columns
        {
            get
            {
                return m_columns;
            }

            set
            {
                m_columns = value;
            }
        }

        public bool IsGridCentered
        {
            get
            {
                return m_isGridCentered;
            }

            set
            {
                m_isGridCentered = value;
            }
        }

        /// <summary>
        /// Must be assigned before BakeNavMesh is called.
        /// </summary>
        public NavMeshSurface NavMeshSurface { get; set; }

        public bool DebugDraw { get => m_debugDraw; }

        public GameObject NavMeshContainer { get; set; }
        public GameObject TileContainer { get; set; }

        public void BakeNavMesh()
        {
            NavMeshSurface.BuildNavMesh();
        }

        public bool IsWithinGridBounds(Vector2Int position)
        {
            // Component 0 is the row, bounded by Rows; component 1 is the column, bounded by
            // Columns.
            return position[0] >= 0 && position[0] < m_rows &&
                 position[1] >= 0 && position[1] < m_columns;
        }

        public Vector3 GetLocalPositionFromTileIndex(Vector2Int index)
        {
            if (IsWithinGridBounds(index))
            {
                // Centred example: on a 16 × 16 grid, index (0, 0) lands at origin plus offset
                // minus (7.5, 0, 7.5), and (15, 15) at plus (7.5, 0, 7.5). Uncentred, every tile
                // is shifted by +0.5 in x and z.
                return transform.position + m_offset + new Vector3(index.y, 0, index.x)
                    - (IsGridCentered ? new Vector3(m_columns - 1, 0, m_rows - 1) / 2 : new Vector3(1, 0, 1) * -0.5f);
            }
            else
            {
                // Indices off the grid return this far-off point instead of throwing.
                return Vector3.one * 1000f;
            }
        }

        // Get tile from world position
        public Tile GetTileIndexFromWorldPosition(Vector3 position)
        {
            // Add internal offset
            position -= transform.position + m_offset;
            // Apply Offsets for centering
            position += IsGridCentered ? new Vector3(m_columns - 1, 0, m_rows - 1) / 2 :
                new Vector3(1, 0, 1) * -0.5f;

            // Rounds to the nearest index, so every point inside a tile gives that tile.
            Vector2Int index = new Vector2Int(Mathf.RoundToInt(position.z), Mathf.RoundToInt(position.x));

            // This reverses GetLocalPositionFromTileIndex. Uncentred example: a local point (3.9,
            // 0, 2.1) becomes (3.4, 1.6) after the half-tile shift and rounds to row 2, column 3.
            // Points off the grid give null.
            if (IsWithinGridBounds(index))
            {
                return GetTile(index);
            }

            return null;
        }

        public Tile GetTile(Vector2Int position)
        {
            if (IsWithinGridBounds(position))
            {
                return Tiles[position[0] * m_columns + position[1]];
            }

            return null;
        }

        // Get the tiles in a cross shape i.e. +
        private Tile[] GetCrossTiles(Tile tile)
        {
            // The order is +row, +column, -row, -column, and GetAdjacentTiles depends on it.
            Tile[] crossTiles =
            {
                GetTile(tile.GridPosition + new Vector2Int(1, 0)),
                GetTile(tile.GridPosition + new Vector2Int(0, 1)),
                GetTile(tile.GridPosition + new Vector2Int(-1, 0)),
                GetTile(tile.GridPosition + new Vector2Int(0,-1))
            };

            return crossTiles;
        }

        private Tile[] GetDiagonalTiles(Tile tile)
        {
            // Each diagonal lies between the matching cross entry and the next one: (+1,+1)
            // between (+1,0) and (0,+1), (-1,+1) between (0,+1) and (-1,0), and so on.
            Tile[] diagonalTiles =
            {
                GetTile(tile.GridPosition + new Vector2Int(1, 1)),
                GetTile(tile.GridPosition + new Vector2Int(-1, 1)),
                GetTile(tile.GridPosition + new Vector2Int(-1,-1)),
                GetTile(tile.GridPosition + new Vector2Int(1, -1))
            };

            return diagonalTiles;
        }

        public Tile[] GetTilesInRectangle(Vector2Int corner1, Vector2Int corner2)
        {
            int lowerX = corner1.x < corner2.x ? corner1.x : corner2.x;
            int lowerY = corner1.y < corner2.y ? corner1.y : corner2.y;

            int dx = Mathf.Abs(corner1.x - corner2.x);
            int dy = Mathf.Abs(corner1.y - corner2.y);

            // Example: corners (3, 1) and (1, 2) give dx 2, dy 1 and six tiles, filled row by row:
            // (1,1), (1,2), (2,1), (2,2), (3,1), (3,2). Positions off the grid leave null entries.
            Tile[] tiles = new Tile[(dx + 1) * (dy + 1)];

            int i = 0;
            for (int x = lowerX; x <= lowerX + dx; x++)
            {
                for (int y = lowerY; y <= lowerY + dy; y++)
                {
                    tiles[i++] = GetTile(new Vector2Int(x, y));
                }
            }

            return tiles;
        }

        public Tile[] GetAdjacentTiles(Tile tile)
        {
            // Interleaves the two lists into a ring. Even indices 0, 2, 4, 6 are the +row,
            // +column, -row and -column neighbours, each odd index is the diagonal between its two
            // even neighbours, and index (i + 4) mod 8 is always the opposite cell.
            Tile[] wallKey = new Tile[8];
            Tile[] crossTiles = GetCrossTiles(tile);
            Tile[] diagonalTiles = GetDiagonalTiles(tile);

            for (int i = 0; i < 4; i++)
            {
                wallKey[i * 2] = crossTiles[i];
                wallKey[i * 2 + 1] = diagonalTiles[i];
            }

            return wallKey;
        }

        public static TileType[] TileTypes(Tile[] tiles)
        {
            // Expects at least eight entries, as produced by GetAdjacentTiles; a null entry reads
            // as Void.
            TileType[] types = new TileType[8];

            for (int i = 0; i < 8; i++)
            {
                types[i] = TileType.Void;

                if (tiles[i])
                {
                    types[i] = tiles[i].Type;
                }
            }

            return types;
        }

        public static bool[] OccupiedTiles(Tile[] tiles)
        {
            // Anything that isn't an existing Room counts as occupied, so Walls, Void tiles and
            // cells off the grid all read true.
            bool[] occupied = new bool[8];

            for (int i = 0; i < 8; i++)
            {
                occupied[i] = true;

                if (tiles[i])
                {
                    if (tiles[i].Type == TileType.Room)
                    {
                        occupied[i] = false;
                    }
                }
            }

            return occupied;
        }
    }
}
