using System;
using Selmelix.Actors;
using Selmelix.AI.StateMachines;
using Selmelix.Construction;
using Selmelix.Grid;
using Selmelix.Input;
using Selmelix.Interactables;
using Selmelix.Sets;
using Selmelix.Utilities;
using Selmelix.Variables;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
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
        public CurrencyVariable money, rating;
        public ActiveContextsRuntimeSet uiContexts, worldContexts;
        public InteractableRuntimeSet brokenMachines;
        public BuildableRuntimeSet buildables;

        public GameObject managers, selectionBox, placementIndicator;
        public ConstructionManager construction;
        public WallConstruction wallConstruction;
        public InteractableConstruction interactableConstruction;
        public Material validMaterial, invalidMaterial;

        public GameObject cameraRig;
        public Camera mainCamera;
        public GameObject ui;
        public UIPanel uiPanel;
        public EventSystem eventSystem;

        public GameObject vendingMachine;

        /// <summary>Builds and activates the level.</summary>
        public static Level Load()
        {
            Level level = new Level();
            level.prefabs = Create("Prefabs");
            level.CreateAssets();
            level.grid = CreateGrid(level.prefabs.transform, level.roomTiles, Rows, Columns,
                (row, column) => row >= RoomFirst && row <= RoomLast && column >= RoomFirst && column <= RoomLast);
            level.CreateMachines();
            level.CreateManagers();
            level.CreateCamera();
            level.CreateUI();

            ActivateGrid(level.grid);
            foreach (GameObject go in new[] { level.managers, level.selectionBox, level.placementIndicator, level.cameraRig, level.ui, level.eventSystem.gameObject })
                go.SetActive(true);
            return level;
        }

        private void CreateAssets()
        {
            roomTiles = Asset<TileRuntimeSet>("Room Tiles");
            money = Currency("Money", 1000);
            rating = Currency("Rating", 0);
            uiContexts = Asset<ActiveContextsRuntimeSet>("UI Contexts");
            worldContexts = Asset<ActiveContextsRuntimeSet>("World Contexts");
            brokenMachines = Asset<InteractableRuntimeSet>("Broken Machines");
            buildables = Asset<BuildableRuntimeSet>("Buildables");
        }

        private CurrencyVariable Currency(string name, int value)
        {
            GameObject popup = Create(name + "Popup", prefabs.transform);
            Create("Amount", popup.transform, typeof(UnityEngine.UI.Text));
            return Asset<CurrencyVariable>(name).Set("_value", value).Set("startValue", value)
                .Set("positiveColorValue", Color.green).Set("negativeColorValue", Color.red)
                .Set("particleOnChange", popup);
        }

        /// <summary>
        /// A machine prefab with the machine state machine: Free takes the head of the queue, InUse
        /// runs the interaction and completes it.
        /// </summary>
        private GameObject MachinePrefab(string name, InteractableRuntimeSet set, int cost, int power, bool requiresPower, int[] dimensions)
        {
            GameObject go = Create(name, prefabs.transform, typeof(Interactable), typeof(RegisterInteractable),
                typeof(RegisterBuildable), typeof(BoxCollider));
            go.GetComponent<BoxCollider>().Set("m_Center", new Vector3(0f, 1f, 0f)).Set("m_Size", new Vector3(1f, 2f, 1f));
            go.GetComponent<RegisterInteractable>().Set("_set", set);
            go.GetComponent<RegisterBuildable>().Set("_set", buildables);

            Interactable machine = go.GetComponent<Interactable>();
            GameObject powerIcon = Create("PowerIcon", go.transform);
            GameObject repairIcon = Create("RepairIcon", go.transform);
            powerIcon.SetActive(false);
            repairIcon.SetActive(false);

            machine.Dimensions = dimensions;
            machine.breakingDownPrefab = Create("BreakDownSmoke", prefabs.transform);
            machine.Set("_stateMachine", Machine(
                    State("Free", null, new UnityAction[] { machine.GetActorFromQueue },
                        To(1, null, Is("InUse"))),
                    State("InUse", null, new UnityAction[] { machine.InteractUpdate },
                        To(0, new UnityAction[] { machine.CompleteInteraction }, Is("HasCompletedInteraction")))))
                .Set("_interactionDurtation", 3f)
                .Set("_interactionAnchor", new Vector3(0f, 0f, -1f))
                .Set("_breakChanceIncrease", 0.05f)
                .Set("_buildingCost", cost)
                .Set("_powerUsage", power)
                .Set("m_requiresPower", requiresPower)
                .Set("statusPowerIcon", powerIcon)
                .Set("statusRepairIcon", repairIcon)
                .Set("money", money)
                .Set("rating", rating)
                .Set("brokenInteractables", brokenMachines);
            return go;
        }

        private void CreateMachines()
        {
            vendingMachine = MachinePrefab("VendingMachine", Asset<InteractableRuntimeSet>("Food Machines"), 100, 2, false, new[] { 0, 0, 0, 0 });
        }

        private void CreateManagers()
        {
            managers = Create("Managers", null, typeof(InputHandler), typeof(ConstructionManager),
                typeof(WallConstruction), typeof(InteractableConstruction));
            managers.GetComponent<InputHandler>().Set("activeContexts", new[] { uiContexts, worldContexts });

            construction = managers.GetComponent<ConstructionManager>()
                .Set("inputSet", worldContexts).Set("_playerMoney", money).Set("_mode", ConstructionModes.None);

            selectionBox = Create("SelectionBox", null, typeof(MeshFilter), typeof(MeshRenderer));
            selectionBox.GetComponent<MeshRenderer>().enabled = false;
            wallConstruction = managers.GetComponent<WallConstruction>()
                .Set("inputSet", worldContexts).Set("_selectionBox", selectionBox.transform)
                .Set("tileMineCost", Asset<IntVariable>("Tile Mine Cost").Set("_value", 10));
            wallConstruction.enabled = false;

            validMaterial = PlainMaterial("Valid", Color.green);
            invalidMaterial = PlainMaterial("Invalid", Color.red);
            placementIndicator = Create("PlacementIndicator", null, typeof(MeshFilter), typeof(MeshRenderer));
            interactableConstruction = managers.GetComponent<InteractableConstruction>()
                .Set("m_money", money).Set("m_inputSet", worldContexts)
                .Set("interactionAnchorPrefab", Create("InteractionAnchor", prefabs.transform, typeof(MeshFilter), typeof(MeshRenderer)))
                .Set("validPlacement", placementIndicator)
                .Set("validPlacementMat", validMaterial).Set("invalidPlacementMat", invalidMaterial);
            interactableConstruction.enabled = false;
        }

        /// <summary>The rig over the room's south side; the camera looks down at 65 degrees.</summary>
        private void CreateCamera()
        {
            cameraRig = Create("CameraRig", null, typeof(CameraMovement), typeof(CameraZoom)).At(6.5f, 14f, 0f);
            GameObject cameraObject = Create("Main Camera", cameraRig.transform, typeof(Camera), typeof(Zoom));
            cameraObject.tag = "MainCamera";
            cameraObject.transform.localRotation = Quaternion.Euler(65f, 0f, 0f);
            mainCamera = cameraObject.GetComponent<Camera>();
            cameraObject.GetComponent<Zoom>().Set("zoomSpeed", 0.5f).Set("targetFOV", 47.5f);

            cameraRig.GetComponent<CameraMovement>().Set("inputSet", worldContexts).Set("_camera", mainCamera).Set("_movementSpeed", 10f);
            cameraRig.GetComponent<CameraZoom>().Set("inputSet", worldContexts);
        }

        private void CreateUI()
        {
            ui = Create("UI", null, typeof(UIPanel));
            uiPanel = ui.GetComponent<UIPanel>().Set("inputSet", uiContexts);
            eventSystem = Create("EventSystem", null, typeof(EventSystem)).GetComponent<EventSystem>();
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
