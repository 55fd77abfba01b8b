/*
 * Represents one grid cell: its type, grid position, buildability, eight neighbours and any object
 * placed on it. Setting the type through UpdateTile or ForceNewType also registers or unregisters
 * the tile with its RegisterTile. It then recomputes buildability and the wall model for the tile
 * and for each neighbour, since a neighbour's wall shape depends on this tile. The wall model
 * comes from sorting the pattern of non-Room neighbours into a WallType, instantiating the prefab
 * at that WallType's index in the manager's WallPrefabSet, and rotating it to an Orientation found
 * from the same pattern. AdjacentTiles must hold eight entries in the ring order of
 * GridContainer.GetAdjacentTiles.
 */
using Selmelix.Sets;
using Selmelix.Variables;
using System;
using UnityEngine;
using UnityEngine.AI;

namespace Selmelix.Grid
{
    [SelectionBase]
    [ExecuteInEditMode]
    [Serializable]
    [RequireComponent(typeof(NavMeshObstacle))]
    [RequireComponent(typeof(BoxCollider))]
    public class Tile : MonoBehaviour
    {
        [SerializeField] private TileType m_type = TileType.Wall;
        public TileType Type
        {
            get
            {
                return m_type;
            }

            // Settable only inside this class, where UpdateTile and ForceNewType use it. It needs
            // a RegisterTile on the same object: Room tiles are registered and every other type is
            // unregistered, matching RegisterTile.OnEnable.
            private set
            {
                m_type = value;
                if (m_type == TileType.Room)
                    GetComponent<RegisterTile>().Register();
                else
                    GetComponent<RegisterTile>().Unregister();
            }
        }

        [SerializeField] public GridContainer manager;

        [SerializeField] private Vector2Int m_gridPosition;

        public Vector2Int GridPosition
        {
            get
            {
                return m_gridPosition;
            }

            set
            {
                m_gridPosition = value;
            }
        }

        /// <summary>
        /// Set by UpdateTileBuildableState; UpdateTile does nothing while it is false.
        /// </summary>
        [SerializeField] private bool m_isBuildable;
        public bool IsBuildable
        {
            get
            {
                return m_isBuildable;
            }

            set
            {
                m_isBuildable = value;
            }
        }

        /// <summary>
        /// Eight neighbours in GridContainer.GetAdjacentTiles ring order, null where a cell is off
        /// the grid.
        /// </summary>
        [SerializeField] private Tile[] m_adjacentTiles;
        public Tile[] AdjacentTiles
        {
            get
            {
                return m_adjacentTiles;
            }

            set
            {
                m_adjacentTiles = value;
            }
        }

        [SerializeField] private GameObject m_objectPointer;
        public bool IsOccupied
        {
            get
            {
                // UnityEngine.Object's bool conversion reads false for a destroyed object, so the
                // tile counts as free again once DeleteObject has run, even though the field isn't
                // cleared.
                return m_objectPointer;
            }
        }

        public NavMeshObstacle m_navMeshObstacle;
        public GameObject m_container, m_wallContainer, m_floorContainer, m_objectContainer;

        // --- Updater Methods

        public void UpdateTile(TileType type)
        {
            // Unbuildable tiles are left unchanged; ForceNewType skips this check.
            if (IsBuildable)
            {
                Type = type;

                UpdateTileBuildableState();
                UpdateTileModel();

                // Neighbours are refreshed after this tile, so their wall shapes and buildability
                // see the new type.
                foreach (Tile tile in AdjacentTiles)
                {
                    if (tile)
                    {
                        tile.UpdateTileBuildableState();
                        tile.UpdateTileModel();
                    }
                }
            }
        }

        // Update tile model
        public void UpdateTileModel()
        {
            // Based on type of tile this tile is
            if (m_type == TileType.Void)
            {
                m_container.SetActive(false);
                // The obstacle is enabled and carves, so agents keep off the void.
                m_navMeshObstacle.enabled = true;
                m_navMeshObstacle.carving = true;
            }
            else if (m_type == TileType.Room)
            {
                // Rooms get a thin floor-height collider and no obstacle, so agents can walk
                // across them.
                GetComponent<BoxCollider>().size = new Vector3(1, 0.1f, 1);
                GetComponent<BoxCollider>().center = Vector3.zero;

                m_container.SetActive(true);
                m_wallContainer.SetActive(false);
                m_navMeshObstacle.enabled = false;
            }
            else if (m_type == TileType.Wall)
            {
                // Walls get a collider two units tall resting on the floor, with its centre at y
                // 1.
                GetComponent<BoxCollider>().size = new Vector3(1, 2, 1);
                GetComponent<BoxCollider>().center = new Vector3(0, 1, 0);

                m_container.SetActive(true);
                m_navMeshObstacle.enabled = true;
                m_wallContainer.SetActive(true);
            }

            // The wall prefab and its rotation are rebuilt for every type, Room and Void included,
            // though only the Wall branch shows the wall container.
            WallType wallType = DetermineWallTypeFromAdjacent();

            // Indexes the prefab array by the WallType's numeric value, so the WallPrefabSet must
            // list one prefab per WallType value in enum order.
            ReplaceTileWall(manager.wallPrefabs.prefabs[(int)wallType]);
            SetLocalWallOrientation(DetermineOrientationFromType(wallType));
        }

        public void UpdateTileBuildableState()
        {
            // A tile is buildable only if it isn't Void and all eight neighbours exist and none is
            // Void; tiles on the grid's border have a null neighbour and so are never buildable.
            IsBuildable = false;

            if (Type != TileType.Void)
            {
                IsBuildable = true;

                for (int i = 0; i < AdjacentTiles.Length && IsBuildable; i++)
                {
                    if (!m_adjacentTiles[i] || m_adjacentTiles[i].Type == TileType.Void)
                    {
                        IsBuildable = false;
                        break;
                    }
                }
            }
        }

        public void UpdateAdjacentTiles()
        {
            // Refreshes only the neighbours' models; this tile and all buildable flags are left as
            // they are.
            for (int i = 0; i < m_adjacentTiles.Length; i++)
            {
                if (m_adjacentTiles[i])
                {
                    m_adjacentTiles[i].UpdateTileModel();
                }
            }
        }

        // --- Grid Generation

        // Determines what the orientation of a tile is based on tile type
        public Orientation DetermineOrientationFromType(WallType type)
        {
            // Uses the same ring as DetermineWallTypeFromAdjacent, where true means the cell isn't
            // a Room. Types without a case, and patterns that no case matches, fall back to Up.
            bool[] occupiedTile = GridContainer.OccupiedTiles(AdjacentTiles);

            switch (type)
            {
                case WallType.Double_Single:
                    // Based on the first void tile we find, this will be the orientation
                    if (occupiedTile[0]) return Orientation.Up;
                    if (occupiedTile[2]) return Orientation.Right;
                    break;

                case WallType.Inner_Single:
                    // Based on the first non void tile we find, this will be the orientation
                    if (!occupiedTile[1]) return Orientation.Up;
                    if (!occupiedTile[3]) return Orientation.Right;
                    if (!occupiedTile[5]) return Orientation.Down;
                    if (!occupiedTile[7]) return Orientation.Left;
                    break;

                case WallType.Inner_Double_Adjacent:
                    // Based on if it's a connected line
                    if (!occupiedTile[7])
                        return occupiedTile[5] ? Orientation.Up : Orientation.Left;
                    // Together these cover the four adjacent open pairs: 7 and 1 give Up, 7 and 5
                    // Left, 3 and 5 Down, 3 and 1 Right.
                    if (!occupiedTile[3])
                        return occupiedTile[1] ? Orientation.Down : Orientation.Right;
                    break;

                case WallType.Inner_Double_Diagonal:
                    // Based on where it's 'segregated'
                    if (!occupiedTile[1])
                        return Orientation.Up;
                    // Open diagonals 1 and 5 give Up, 3 and 7 give Right.
                    if (!occupiedTile[3])
                        return Orientation.Right;
                    break;

                case WallType.Inner_Triple:
                    // Based on first void we find
                    if (occupiedTile[1]) return Orientation.Up;
                    if (occupiedTile[3]) return Orientation.Right;
                    if (occupiedTile[5]) return Orientation.Down;
                    if (occupiedTile[7]) return Orientation.Left;
                    break;

                case WallType.Outer_Corner:
                case WallType.Outer_Inner_Corner:
                    // The two open sides are adjacent here: 0 and 2 give Up, 0 and 6 Left, 2 and 4
                    // Right, 4 and 6 Down.
                    if (!occupiedTile[0])
                        return !occupiedTile[2] ? Orientation.Up : Orientation.Left;
                    if (!occupiedTile[4])
                        return !occupiedTile[2] ? Orientation.Right : Orientation.Down;
                    break;

                case WallType.Single:
                case WallType.Single_Inner_Double:
                case WallType.Single_Inner_Left:
                case WallType.Single_Inner_Right:
                    // Faces the one open side, checked in ring order.
                    if (!occupiedTile[0]) return Orientation.Up;
                    if (!occupiedTile[2]) return Orientation.Right;
                    if (!occupiedTile[4]) return Orientation.Down;
                    if (!occupiedTile[6]) return Orientation.Left;
                    break;

                case WallType.Pillar:
                    if (occupiedTile[0]) return Orientation.Up;
                    if (occupiedTile[2]) return Orientation.Right;
                    if (occupiedTile[4]) return Orientation.Down;
                    if (occupiedTile[6]) return Orientation.Left;
                    break;

                case WallType.U_Turn:
                    // U_Turn has exactly one non-Room side, and the orientation follows it.
                    if (occupiedTile[0]) return Orientation.Up;
                    if (occupiedTile[2]) return Orientation.Right;
                    if (occupiedTile[4]) return Orientation.Down;
                    if (occupiedTile[6]) return Orientation.Left;
                    break;
            }

            // Default orientation
            return Orientation.Up;
        }

        // Determines what type of tile this is
        public WallType DetermineWallTypeFromAdjacent()
        {
            // Counts the non-Room neighbours; even ring indices are the four sides and odd ones
            // the diagonals.
            int occupiedCount = 0, occupiedCrossCount = 0;

            bool[] occupiedTile = GridContainer.OccupiedTiles(AdjacentTiles);

            // Go through each bit and find out which tiles are occupied
            for (int i = 0; i < 8; i++)
            {
                if (occupiedTile[i])
                {
                    if (i % 2 == 0)
                        occupiedCrossCount++;

                    occupiedCount++;
                }
            }

            int occupiedDiagonalCount = occupiedCount - occupiedCrossCount;

            // Change key
            if (occupiedCount == 8)
            {
                // Filled
                return WallType.Filled;
            }
            else if (occupiedCrossCount == 4)
            {
                // Inner walls
                switch (occupiedDiagonalCount)
                {
                    // With all four sides blocked, the number of blocked diagonals picks the inner
                    // shape: none is Inner_Quad, one Inner_Triple, three Inner_Single.
                    case 0:
                        // Quad
                        return WallType.Inner_Quad;

                    case 1:
                        // Triple
                        return WallType.Inner_Triple;

                    // Blocked diagonals facing each other (3 and 7, or 1 and 5) give
                    // Inner_Double_Diagonal; two next to each other around the ring give
                    // Inner_Double_Adjacent.
                    case 2:
                        // Double
                        if (occupiedTile[3] && occupiedTile[7] || occupiedTile[1] && occupiedTile[5])
                            return WallType.Inner_Double_Diagonal;

                        return WallType.Inner_Double_Adjacent;

                    case 3:
                        // Single
                        return WallType.Inner_Single;

                    case 4:

                        return WallType.Filled;
                }
            }
            else if (occupiedCrossCount == 3)
            {
                // Only Single Wall Width type walls
                int startIndex = 0;
                // Stops at the single open side, which exists because exactly three sides are
                // blocked. The diagonals at +3 and +5 flank the side opposite it: open side 0
                // checks diagonals 3 and 5, the two touching side 4.
                for (; occupiedTile[startIndex]; startIndex += 2);

                bool innerRight = !occupiedTile[(startIndex + 3) % 8];
                bool innerLeft = !occupiedTile[(startIndex + 5) % 8];

                if (innerRight && innerLeft)
                    return WallType.Single_Inner_Double;

                if (innerLeft)
                    return WallType.Single_Inner_Left;

                if (innerRight)
                    return WallType.Single_Inner_Right;

                return WallType.Single;
            }
            else if (occupiedCrossCount == 2)
            {
                // Double Single Wall Width type walls
                if (occupiedTile[0] && occupiedTile[4] || occupiedTile[2] && occupiedTile[6])
                    return WallType.Double_Single;

                // Outer corner
                int outerTurn = 0;
                // The two open sides are adjacent here. outerTurn finds the first open side in
                // ring order, and diagonalIndex moves to the other open side when that lies at +2,
                // so diagonalIndex + 3 is the diagonal between the two blocked sides. Example:
                // open sides 0 and 2 check diagonal 5; open sides 6 and 0 check diagonal 3.
                for (; occupiedTile[outerTurn]; outerTurn += 2);

                int diagonalIndex = outerTurn;
                if (!occupiedTile[(outerTurn + 2) % 8])
                    diagonalIndex = (outerTurn + 2) % 8;

                // An open diagonal between the blocked sides adds an inner corner to the outer
                // one.
                if (!occupiedTile[(diagonalIndex + 3) % 8])
                {
                    return WallType.Outer_Inner_Corner;
                }

                return WallType.Outer_Corner;
            }
            else if (occupiedCrossCount == 1)
            {
                // With one blocked side, or none, the diagonals aren't consulted.
                return WallType.U_Turn;
            }
            else if (occupiedCrossCount == 0)
            {
                // Pillar
                return WallType.Pillar;
            }

            return WallType.Null;
        }

        // Function to replace specifically the wall of the tile
        public void ReplaceTileWall(GameObject obj)
        {
            // Remove any current children
            if (m_wallContainer.transform.childCount > 0)
                DestroyImmediate(m_wallContainer.transform.GetChild(0).gameObject);

            // DestroyImmediate has already removed the old child, so the container keeps a single
            // wall model at its local origin.
            GameObject newObject = Instantiate(obj, m_wallContainer.transform);

            newObject.transform.localPosition = new Vector3(0, 0, 0);
        }

        // Function to replace specifically the floor of the tile
        public void ReplaceFloor(GameObject obj)
        {
            // Remove any current children
            if (m_floorContainer.transform.childCount > 0)
                DestroyImmediate(m_floorContainer.transform.GetChild(0).gameObject);

            // The same replacement as ReplaceTileWall, on the floor container.
            GameObject newObject = Instantiate(obj, m_floorContainer.transform);

            newObject.transform.localPosition = new Vector3(0, 0, 0);
        }

        // updates an internal tile pointer of what this tile's occupied by.
        public bool SetObjectReference(GameObject obj)
        {
            // Refuses to overwrite a live object and returns whether the reference was set.
            if (!IsOccupied)
            {
                m_objectPointer = obj;
                return true;
            }

            return false;
        }

        // Places an object down on top of this tile.
        // ! IMPORTANT: DOES NOT UPDATE ANY VALID BUILD SPACES. MUST BE UPDATED ON CALLS ELSEWHERE
        public bool PlaceObject(GameObject obj)
        {
            if (!IsOccupied)
            {
                // Parenting and zeroing the local position put the object at the tile's origin.
                obj.transform.parent = transform;

                obj.transform.localPosition = Vector3.zero;

                SetObjectReference(obj);

                return true;
            }

            return false;
        }

        public void DeleteObject()
        {
            if (m_objectPointer)
            {
                DestroyImmediate(m_objectPointer);
            }
        }

        // Modifies the local rotation of an object
        private void SetLocalOrientation(GameObject obj, Orientation orientation)
        {
            // The rotation is the Orientation's numeric value times 90 degrees about local Y.
            obj.transform.localEulerAngles = new Vector3(0, (float)orientation * 90, 0);
        }

        public void SetLocalWallOrientation(Orientation orientation)
        {
            SetLocalOrientation(m_wallContainer, orientation);
        }

        public void SetLocalFloorOrientation(Orientation orientation)
        {
            SetLocalOrientation(m_floorContainer, orientation);
        }

        // Force the tile to update
        public void ForceNewType(TileType type)
        {
            // The same steps as UpdateTile without the IsBuildable check, so it also changes
            // unbuildable tiles such as Void or border cells.
            Type = type;

            UpdateTileBuildableState();
            UpdateTileModel();

            foreach (Tile tile in AdjacentTiles)
            {
                if (tile)
                {
                    tile.UpdateTileBuildableState();
                    tile.UpdateTileModel();
                }
            }
        }
    }
}
