/*
 * Turns a mouse drag over the grid into a rectangle of tile changes, making the dragged tiles
 * either walls or rooms depending on the current mode. Input arrives through an InputContext built
 * in Awake and switched on and off with the component. HandleInput maps left-mouse Down, Pressed
 * and Up to the start, resize and commit of a drag, and a release of R toggles the mode. The drag
 * fields and the selection box are shared by these steps, and EndDrag resets all of them after
 * each commit, on GhostUp and on disable. For each tile whose type changes, the per-tile cost is
 * passed to the ConstructionManager's wallet, with opposite signs for the two modes.
 */
using Selmelix.Fx;
using Selmelix.Grid;
using Selmelix.Input;
using Selmelix.Variables;
using System;
using UnityEngine;

namespace Selmelix.Construction
{
    /// <summary>
    /// _constructionManager is read from this same GameObject, so the attribute keeps that lookup
    /// from coming back empty.
    /// </summary>
    [RequireComponent(typeof(ConstructionManager))]
    public class WallConstruction : MonoBehaviour, IHasInputContext
    {
        /// <summary>
        /// Cached from _selectionBox in OnValidate or Awake, and enabled only while a drag is in
        /// progress.
        /// </summary>
        [SerializeField, HideInInspector] private MeshRenderer _selectionBoxRenderer;

        [SerializeField] private ConstructionManager _constructionManager;

        /// <summary>
        /// The current mode: true turns dragged tiles into walls, false turns them into rooms;
        /// Start applies its serialized value.
        /// </summary>
        [SerializeField] private bool _mineTile;

        #region Inspector

        [SerializeField] private ActiveContextsRuntimeSet inputSet;

        /// <summary>
        /// Created in Awake, which Unity runs before OnEnable, so Activate always has a context to
        /// act on.
        /// </summary>
        public InputContext inputContext { get; private set; }

        [SerializeField] private Transform _selectionBox;

        #region Audio

        [SerializeField] private AudioClip mineClip;

        #endregion Audio

        #region Resource costs

        /// <summary>
        /// Sent to the wallet once for each tile whose type actually changes; a tile already of the
        /// target type costs nothing.
        /// </summary>
        [SerializeField] private IntVariable tileMineCost;

        #endregion Resource costs

        #region Debug

        /// <summary>
        /// Tints of the selection box for fill mode and mine mode, applied by SetMineTile.
        /// </summary>
        [SerializeField] private Color _fillWallColor = Color.blue, _mineWallColor = Color.red;

        #endregion Debug

        #endregion Inspector

        /// <summary>
        /// Tiles are one unit wide, so half a unit is the step between a tile's position and its
        /// edge.
        /// </summary>
        private const float HALF_TILE = 0.5f;
        public bool _isDragging;
        public Tile _startTile, _endTile;

        private void OnValidate()
        {
            _constructionManager = GetComponent<ConstructionManager>();
            if (_selectionBox)
                _selectionBoxRenderer = _selectionBox.GetComponent<MeshRenderer>();
        }

        private void Awake()
        {
            if (!_constructionManager)
                _constructionManager = GetComponent<ConstructionManager>();

            // Falls back to reading the renderer from _selectionBox, which must then be assigned.
            if (!_selectionBoxRenderer)
                _selectionBoxRenderer = _selectionBox.GetComponent<MeshRenderer>();

            inputContext = new InputContext(this, inputSet);
            inputContext.RegisterKey(KeyCode.Mouse0);
            inputContext.RegisterKey(KeyCode.R);
        }

        private void Start()
        {
            // Applies the serialized mode so the box colour matches it from the first frame.
            SetMineTile(_mineTile);
        }

        private void OnEnable()
        {
            inputContext.Activate();
        }

        private void OnDisable()
        {
            inputContext.Deactivate();

            // Drops any drag in progress, so a re-enabled component starts with a hidden box and
            // no stale start tile.
            EndDrag();
        }

        private void OnMouseDown()
        {
            _startTile = PlayerCursor.MouseToTile();
            // Off the grid, no drag starts.
            if (!_startTile) return;

            _selectionBox.position = _startTile.transform.position + new Vector3(HALF_TILE, 0, HALF_TILE);

            _selectionBoxRenderer.enabled = true;

            // From here on, Pressed events resize the box and a release commits the rectangle.
            _isDragging = true;
        }

        private void OnMouseUp()
        {
            // A release before any drag frame has set _endTile changes no tile, but still ends the
            // drag.
            if (_isDragging && _endTile && _startTile)
            {
                Vector2Int start = _startTile.GridPosition;
                Vector2Int end = _endTile.GridPosition;

                GridContainer grid = _startTile.manager;

                if (grid)
                {
                    // Both corners are inclusive: dragging from grid position (2, 5) to (4, 3)
                    // yields 9 tiles, rows 2 to 4 and columns 3 to 5.
                    var tiles = grid.GetTilesInRectangle(start, end);

                    for (int i = 0; i < tiles.Length; i++)
                    {
                        // Tiles holding a placed object or not flagged buildable (see
                        // Tile.UpdateTileBuildableState) are left as they are.
                        if (tiles[i].IsOccupied)
                            continue;

                        if (!tiles[i].IsBuildable)
                            continue;

                        Tile tile = tiles[i];

                        if (_mineTile)
                        {
                            // Only a Room-to-Wall change touches the wallet; a tile that is
                            // already a Wall still goes through UpdateTile but costs nothing.
                            if (tile.Type == TileType.Room)
                            {
                                _constructionManager.playerWallet.ApplyChange(tileMineCost.value, tile.transform.position);
                            }

                            tile.UpdateTile(TileType.Wall);
                        }
                        else
                        {
                            if (tile.Type == TileType.Wall)
                            {
                                // Opposite sign to the mine branch, and again only when a Wall
                                // actually becomes a Room.
                                _constructionManager.playerWallet.ApplyChange(-tileMineCost.value, tile.transform.position);
                            }

                            tile.UpdateTile(TileType.Room);
                        }
                    }
                }

                // Played once per commit at the box position, whether or not any tile changed.
                AudioSource.PlayClipAtPoint(mineClip, _selectionBox.transform.position);
            }

            // Runs on every release, even one without a drag, so the box ends up hidden and the
            // drag fields cleared.
            EndDrag();
        }

        private void OnMouseDrag()
        {
            if (!_isDragging) return;

            Tile tile = PlayerCursor.MouseToTile();

            // Off-grid frames are ignored, so _endTile keeps the last tile that was on the grid.
            if (!tile) return;

            _endTile = tile;

            Vector3 pos1 = _startTile.transform.position;
            Vector3 pos2 = _endTile.transform.position;

            // Min and max of the two tile positions, widened by half a tile on each side so both
            // end tiles lie wholly inside. Example: tiles at x 2 and 0, z 3 and 5 give p4 (-0.5,
            // 0, 2.5), p2 (2.5, 0, 5.5) and a scale of (-3, 2.7, -3), three tiles each way.
            Vector3 p4 = new Vector3(Mathf.Min(pos1.x, pos2.x), 0, Mathf.Min(pos1.z, pos2.z));
            Vector3 p2 = new Vector3(Mathf.Max(pos1.x, pos2.x), 0, Mathf.Max(pos1.z, pos2.z));

            p4 -= new Vector3(HALF_TILE, 0, HALF_TILE);
            p2 += new Vector3(HALF_TILE, 0, HALF_TILE);

            _selectionBox.position = p4;
            _selectionBox.localScale = new Vector3(-1 * (p2.x - p4.x), 2.7f, -1 * (p2.z - p4.z));
        }


        private void EndDrag()
        {
            // Guarded because OnDisable also calls this, and the box or its renderer may not be
            // there.
            if (_selectionBoxRenderer)
                _selectionBoxRenderer.enabled = false;

            if (_selectionBox)
                _selectionBox.localScale = Vector3.one;

            _startTile = null;
            _endTile = null;

            _isDragging = false;
        }

        /// <summary>
        /// Events are handled in array order; GhostUp ends a drag without changing any tile.
        /// </summary>
        public void HandleInput(KeyEvent[] keys)
        {
            foreach (KeyEvent ev in keys)
            {
                if (ev.keyCode == KeyCode.Mouse0)
                {
                    if (ev.state == KeyEvent.State.Down) OnMouseDown();
                    else if (ev.state == KeyEvent.State.Up) OnMouseUp();
                    else if (ev.state == KeyEvent.State.Pressed) OnMouseDrag();
                    else if (ev.state == KeyEvent.State.GhostUp) EndDrag();
                }
                else if (ev.keyCode == KeyCode.R)
                {
                    // Acts on release, so each press of R toggles once.
                    if (ev.state == KeyEvent.State.Up) ToggleMineTile();
                }
            }
        }

        public void ToggleMineTile()
        {
            SetMineTile(!_mineTile);
        }

        public void SetMineTile(bool mine)
        {
            _mineTile = mine;

            // Renderer.material gives this renderer its own material instance, so only this box is
            // tinted; _selectionBox must be assigned before Start calls this.
            _selectionBox.GetComponent<Renderer>().material.color = _mineTile ? _mineWallColor : _fillWallColor;
        }
    }
}
