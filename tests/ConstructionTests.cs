/*
 * Tests tile changes, the wall and interactable build tools, mode switching, input routing and the
 * camera by stepping the engine's player loop with simulated keys and mouse positions. Most tests
 * load the level into the shared level field and then work through T, Point and Drag, which map
 * grid tiles to screen points and run the three-frame Down, Pressed, Up click. The rule tests
 * instead build small standalone grids or input handlers. Static input state carries over between
 * steps, so every held key is released and stepped once before the next check relies on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Example;
using Selmelix.Actors;
using Selmelix.Construction;
using Selmelix.Grid;
using Selmelix.Input;
using Selmelix.Interactables;
using Selmelix.Sets;
using UnityEngine;
using Xunit;
using static Example.Loader;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>
    /// Construction, input routing and camera, driven through the player loop on the loaded level.
    /// Tile (row, column) sits at x = column + 0.5, z = row + 0.5; the room is rows and columns 3 to 8.
    /// </summary>
    public class ConstructionTests : EngineTest
    {
        /// <summary>
        /// Seconds per simulated frame. With the camera's ramp, a single held-W frame moves 0.1
        /// units, which is a tenth of speed 10 times 0.1 s.
        /// </summary>
        private const float Frame = 0.1f;

        /// <summary>Ring order of GetAdjacentTiles as (row, column) offsets.</summary>
        private static readonly Vector2Int[] Ring =
        {
            new Vector2Int(1, 0), new Vector2Int(1, 1), new Vector2Int(0, 1), new Vector2Int(-1, 1),
            new Vector2Int(-1, 0), new Vector2Int(-1, -1), new Vector2Int(0, -1), new Vector2Int(1, -1),
        };

        /// <summary>
        /// Each test that touches the loaded level sets this through Load or Level.Load; T, Point,
        /// Pan and Tools read it, so they only work after that.
        /// </summary>
        private Level level;

        /// <summary>Records each batch it is handed as "Key:State" words.</summary>
        private class Receiver : IHasInputContext
        {
            /// <summary>
            /// Gets one entry per batch, so an empty batch adds "" and shows that the context was
            /// called with no keys that frame.
            /// </summary>
            public readonly List<string> frames = new List<string>();

            public void HandleInput(KeyEvent[] keys)
            {
                // Keys keep the order of the batch, for example "A:GhostUp B:Up".
                frames.Add(string.Join(" ", keys.Select(k => k.keyCode + ":" + k.state)));
            }
        }

        // --- Jobs

        [Fact]
        public void TileChangesRefreshNeighboursRoomSetAndOccupancy()
        {
            // Uses the raw load without the Load helper; this test needs no input or camera, only
            // the grid.
            level = Level.Load();
            // (2,5) sits one row below the room, so it starts as a wall. Its south neighbour has
            // no room around it (Filled). Its east neighbour has the room directly above (Single,
            // Up).
            Tile tile = T(2, 5), south = T(1, 5), east = T(2, 6);
            Assert.Equal((WallType.Filled, Orientation.Up), Piece(south));
            Assert.Equal((WallType.Single, Orientation.Up), Piece(east));

            // With (2,5) now Room: the south tile sees room above (Single, Up). The east tile sees
            // room above and to its left, ring "R#####R#", so it becomes Outer_Corner Left. (2,4)
            // sees room above, up-right and right, ring "RRR…", so it becomes Outer_Corner Up.
            tile.UpdateTile(TileType.Room);
            Assert.Equal(TileType.Room, tile.Type);
            Assert.Contains(tile, level.roomTiles.Items);
            // A Room tile hides its wall model container.
            Assert.False(tile.m_wallContainer.activeSelf);
            Assert.Equal((WallType.Single, Orientation.Up), Piece(south));
            Assert.Equal((WallType.Outer_Corner, Orientation.Left), Piece(east));
            Assert.Equal((WallType.Outer_Corner, Orientation.Up), Piece(T(2, 4)));

            // Edge tiles are not buildable, so UpdateTile leaves them; ForceNewType does not care.
            Tile edge = T(0, 5);
            edge.UpdateTile(TileType.Room);
            Assert.Equal(TileType.Wall, edge.Type);
            // Voiding the edge tile makes its neighbour (1,5) unbuildable, so the next UpdateTile
            // on it is ignored.
            edge.ForceNewType(TileType.Void);
            Assert.False(south.IsBuildable);
            south.UpdateTile(TileType.Room);
            Assert.Equal(TileType.Wall, south.Type);
            // Restoring the edge to Wall makes (1,5) buildable again, so buildability is worked
            // out from the current neighbours rather than kept.
            edge.ForceNewType(TileType.Wall);
            Assert.True(south.IsBuildable);

            GameObject box = new GameObject("Box"), other = new GameObject("Other");
            // PlaceObject parents the object to the tile and moves it to the tile's centre.
            Assert.True(tile.PlaceObject(box));
            Assert.Same(tile.transform, box.transform.parent);
            Near(tile.transform.position, box.transform.position);
            Assert.True(tile.IsOccupied);
            // An occupied tile refuses both PlaceObject and SetObjectReference and returns false.
            Assert.False(tile.PlaceObject(other));
            Assert.False(tile.SetObjectReference(other));
            tile.DeleteObject();
            // Unity's == reports a destroyed object as null, so this checks that DeleteObject
            // destroyed the box and did not just drop the reference.
            Assert.True(box == null);
            Assert.False(tile.IsOccupied);
            // SetObjectReference marks the tile occupied again once it is free.
            Assert.True(tile.SetObjectReference(other));
            Assert.True(tile.IsOccupied);
        }

        [Fact]
        public void WallToolFillsAndMinesFreeBuildableTilesChargingPerFlip()
        {
            Load();
            T(10, 8).ForceNewType(TileType.Void);       // (9,7) to (9,9) become unbuildable
            // The crates occupy (9,5) and (7,6), so the tool must skip them in both drags below.
            T(9, 5).SetObjectReference(new GameObject("Crate"));
            T(7, 6).SetObjectReference(new GameObject("Crate"));
            // B turns on the wall tool in fill mode, which is shown by a blue selection box.
            Press(KeyCode.B, Frame);
            Renderer box = level.selectionBox.GetComponent<MeshRenderer>();
            Assert.Equal(Color.blue, box.material.color);
            Input.mousePosition = new Vector3(-500f, -500f, 0f);    // off the grid: no drag starts
            Assert.DoesNotContain("Exception", Logged(() => Press(KeyCode.Mouse0, Frame)));

            // Fill: rows 7-9, columns 4-8; only the free, buildable walls (9,4) and (9,6) flip.
            Drag(T(7, 4), T(9, 8), () => Assert.True(box.enabled));
            // The selection box is shown only while a drag is in progress.
            Assert.False(box.enabled);
            // Rows 7 and 8 are already Room and cost nothing; only the two flips in row 9 are
            // charged, at 10 each, from the starting 1000.
            Assert.Equal(1000 - 2 * 10, level.money.value);
            Assert.Equal(TileType.Room, T(9, 4).Type);
            Assert.Equal(TileType.Room, T(9, 6).Type);
            Assert.All(new[] { T(9, 5), T(9, 7), T(9, 8) }, t => Assert.Equal(TileType.Wall, t.Type));

            // R toggles the wall tool to mine mode, shown in red.
            Press(KeyCode.R, Frame);
            Assert.Equal(Color.red, box.material.color);
            // Mine rows 7-9, columns 3-8, dragged the other way: 13 free buildable Room tiles
            // flip; the free wall (9,3) stays a wall and costs nothing.
            Drag(T(9, 8), T(7, 3));
            // The 13 flips are rows 7-8, columns 3-8 (12 tiles) minus the crated (7,6), plus (9,4)
            // and (9,6) from the fill. Each refunds 10: 980 + 130 = 1110.
            Assert.Equal(980 + 13 * 10, level.money.value);
            // GetTilesInRectangle accepts the corners in either order; every tile ends as Wall
            // except the crated one.
            foreach (Tile t in level.grid.GetTilesInRectangle(new Vector2Int(7, 3), new Vector2Int(9, 8)))
                Assert.Equal(t == T(7, 6) ? TileType.Room : TileType.Wall, t.Type);

            // A release over the UI reaches the tool as GhostUp: the drag ends and nothing changes.
            Drag(T(6, 4), T(5, 6), () =>
            {
                // Checked between the Pressed frame and the release: the drag is live, and the
                // pointer is then moved over the UI before Mouse0 is released.
                Assert.True(level.wallConstruction._isDragging);
                level.eventSystem.PointAt(level.ui);
            });
            // The GhostUp ends the drag and hides the box, but (5,5) stays Room and the balance is
            // unchanged at 1110.
            Assert.False(level.wallConstruction._isDragging);
            Assert.False(box.enabled);
            Assert.Equal(TileType.Room, T(5, 5).Type);
            Assert.Equal(1110, level.money.value);
        }

        [Fact]
        public void InteractableToolPreviewsChecksPlacesAndCancels()
        {
            Load();
            // The indicator positions checked below fit reading the four values as tiles reached
            // left, up, right and down. Setting them on the prefab changes every preview made from
            // it.
            level.vendingMachine.GetComponent<Interactable>().Dimensions = new[] { 1, 1, 0, 0 };
            Press(KeyCode.M, Frame);
            level.interactableConstruction.SetObjectBeingPlaced(level.vendingMachine);
            // The tool works on a separate preview object, whose Interactable, collider and
            // RegisterBuildable stay off until placement.
            GameObject preview = level.interactableConstruction.InteractableBeingBuilt;
            Interactable machine = preview.GetComponent<Interactable>();
            Assert.False(machine.enabled);
            Assert.False(preview.GetComponent<BoxCollider>().enabled);
            Assert.False(preview.GetComponent<RegisterBuildable>().enabled);
            Input.mousePosition = new Vector3(-500f, -500f, 0f);    // off the grid, no tile yet
            // With no tile under the pointer, the step must pass without an exception being
            // logged.
            Assert.DoesNotContain("Exception", Logged(() => Engine.Step(Frame)));

            // Left 1 and up 1 from (8,8) reach the wall row 9.
            Tile pivot = T(8, 8);
            // The pivot (8,8) is at x 8.5, z 8.5. Its footprint covers columns 7-8 and rows 8-9,
            // so the indicator's centre is (8, 0, 9) and its size is 2 by 2.
            Point(pivot);
            Engine.Step(Frame);
            Near(pivot.transform.position, preview.transform.position);
            GameObject indicator = level.placementIndicator, anchor = GameObject.Find("InteractionAnchor(Clone)");
            Assert.True(indicator.activeSelf);
            Near(new Vector3(8f, 0f, 9f), indicator.transform.position);
            Near(new Vector3(2f, 1f, 2f), indicator.transform.localScale);
            // Row 9 is a wall, so the indicator shows the invalid material.
            Assert.Same(level.invalidMaterial, indicator.GetComponent<Renderer>().material);
            // The anchor sits at the centre of tile (7,8), one row below the pivot, half a unit
            // up.
            Near(new Vector3(8.5f, 0.5f, 7.5f), anchor.transform.position);
            // A click on an invalid spot keeps the preview, charges nothing and occupies nothing.
            Press(KeyCode.Mouse0, Frame);
            Assert.Same(preview, level.interactableConstruction.InteractableBeingBuilt);
            Assert.Equal(1000, level.money.value);
            Assert.False(pivot.IsOccupied);

            // R turns a quarter left: the footprint now reaches left and down, all Room.
            Press(KeyCode.R, Frame);
            // A left turn shifts each extent one slot down: {1,1,0,0} becomes {1,0,0,1}, left and
            // down.
            Assert.Equal(new[] { 1, 0, 0, 1 }, machine.Dimensions);
            Turned(preview.transform, -90f);
            // The anchor turns with the preview to tile (8,9), right of the pivot. The footprint
            // is now columns 7-8 and rows 7-8, centred at (8, 0, 8), all Room.
            Near(new Vector3(9.5f, 0.5f, 8.5f), anchor.transform.position);
            Near(new Vector3(8f, 0f, 8f), indicator.transform.position);
            Assert.Same(level.validMaterial, indicator.GetComponent<Renderer>().material);
            // T is the right turn and undoes R, which brings back the invalid footprint; the R
            // after it returns to the valid one.
            Press(KeyCode.T, Frame);
            Assert.Equal(new[] { 1, 1, 0, 0 }, machine.Dimensions);
            Turned(preview.transform, 0f);
            Assert.Same(level.invalidMaterial, indicator.GetComponent<Renderer>().material);
            Press(KeyCode.R, Frame);

            // Set writes the private balance field. At 99, the placement cost of 100 is not
            // affordable, so the click is refused.
            level.money.Set("_value", 99);
            Press(KeyCode.Mouse0, Frame);
            Assert.Same(preview, level.interactableConstruction.InteractableBeingBuilt);
            Assert.Equal(99, level.money.value);

            level.money.Set("_value", 1000);
            Press(KeyCode.Mouse0, Frame);
            // A paid placement costs 100 and clears the tool's preview slot.
            Assert.Equal(900, level.money.value);
            Assert.Null(level.interactableConstruction.InteractableBeingBuilt);
            // The placed machine stays a child of the pivot tile, and all four footprint tiles are
            // marked occupied.
            Assert.Same(pivot.transform, preview.transform.parent);
            Assert.All(new[] { T(7, 7), T(7, 8), T(8, 7), pivot }, t => Assert.True(t.IsOccupied));
            // (9,8) was in the footprint before the turn and is not occupied now.
            Assert.False(T(9, 8).IsOccupied);
            // Placement turns the disabled components back on and registers the object in the
            // buildables set.
            Assert.True(machine.enabled && preview.GetComponent<BoxCollider>().enabled && machine.IsPlaced);
            Assert.Contains(preview.transform, level.buildables.Items);
            Assert.False(indicator.activeSelf);
            Assert.False(anchor.activeSelf);

            // A new preview over the placed machine is worked out afresh: invalid, so a click places nothing.
            level.interactableConstruction.SetObjectBeingPlaced(level.vendingMachine);
            // The pointer still rests on (8,8), now occupied, so the first step already shows
            // invalid and the click charges nothing.
            GameObject second = level.interactableConstruction.InteractableBeingBuilt;
            Engine.Step(Frame);
            Assert.Same(level.invalidMaterial, indicator.GetComponent<Renderer>().material);
            Press(KeyCode.Mouse0, Frame);
            Assert.Equal(900, level.money.value);
            Point(T(7, 7));             // its footprint overlaps the placed machine
            Engine.Step(Frame);
            Assert.True(indicator.activeSelf);
            Assert.Same(level.invalidMaterial, indicator.GetComponent<Renderer>().material);
            // Mouse1 cancels: it destroys the preview (null under Unity's ==), clears the slot and
            // hides the indicator without charging.
            Press(KeyCode.Mouse1, Frame);
            Assert.True(second == null);
            Assert.Null(level.interactableConstruction.InteractableBeingBuilt);
            Assert.False(indicator.activeSelf);
            Assert.Equal(900, level.money.value);
        }

        [Fact]
        public void ModeKeysAndSwitchMethodsLeaveOnlyTheMatchingToolEnabled()
        {
            Load();
            // Tools reads (wall tool enabled, interactable tool enabled). On load neither is on.
            Assert.Equal((false, false), Tools());
            Press(KeyCode.B, Frame);
            Assert.Equal((true, false), Tools());
            Press(KeyCode.M, Frame);
            Assert.Equal((false, true), Tools());
            // N switches to no tool and turns both off.
            Press(KeyCode.N, Frame);
            Assert.Equal((false, false), Tools());

            // Keys of one frame apply in key-code order, so M beats B.
            Input.Hold(KeyCode.B);
            Input.Hold(KeyCode.M);
            Engine.Step(Frame);
            // Both keys came down in the same frame and the final mode is interactables.
            Assert.Equal((false, true), Tools());
            // Releasing and stepping once clears the held keys, so the method calls below start
            // from a quiet frame.
            Input.Release(KeyCode.B);
            Input.Release(KeyCode.M);
            Engine.Step(Frame);

            // The switch methods give the same results as the keys without going through input.
            level.construction.SwitchModeToWall();
            Assert.Equal((true, false), Tools());
            level.construction.SwitchModeToInteractables();
            Assert.Equal((false, true), Tools());
            level.construction.SwitchModeToNone();
            Assert.Equal((false, false), Tools());

            // Loaded with both tools enabled, the manager leaves only its mode's tool on.
            level.wallConstruction.enabled = level.interactableConstruction.enabled = true;
            // The copy is taken while both tools are enabled on the source; its own startup still
            // leaves neither enabled.
            GameObject copy = Object.Instantiate(level.construction.gameObject);
            Assert.False(copy.GetComponent<WallConstruction>().enabled || copy.GetComponent<InteractableConstruction>().enabled);
        }

        [Fact]
        public void UiPanelAndNewerContextsTakeTheClickFromTheWallTool()
        {
            Load();
            // B then R leaves the wall tool in mine mode, so a drag on the Room tile (5,5) would
            // turn it into a wall.
            Press(KeyCode.B, Frame);
            Press(KeyCode.R, Frame);
            Tile tile = T(5, 5);

            // Pointing at the UI activates the panel's context and adds it to the UI context set;
            // the drag then leaves the tile unmined.
            level.eventSystem.PointAt(level.ui);
            Assert.True(level.uiPanel.inputContext.isActive);
            Assert.Contains(level.uiPanel.inputContext, level.uiContexts.Items);
            Drag(tile, tile);
            Assert.Equal(TileType.Room, tile.Type);
            // Moving the pointer off the UI deactivates the panel's context again.
            level.eventSystem.PointAt(null);
            Assert.False(level.uiPanel.inputContext.isActive);

            Receiver receiver = new Receiver();
            // A world context activated after the wall tool's, holding Mouse0, receives all three
            // phases of the drag, and the tool gets none.
            InputContext newest = Context(receiver, level.worldContexts, KeyCode.Mouse0);
            Drag(tile, tile);
            Assert.Equal(TileType.Room, tile.Type);
            Assert.Equal(new[] { "Mouse0:Down", "Mouse0:Pressed", "Mouse0:Up" }, receiver.frames);

            // Once it is deactivated, the wall tool gets the click again and mines (5,5): 1000
            // plus a 10 refund gives 1010.
            newest.Deactivate();
            Drag(tile, tile);
            Assert.Equal(TileType.Wall, tile.Type);
            Assert.Equal(1010, level.money.value);

            // R moved to F: R no longer toggles the mode, F does (the tool still sees R).
            Renderer box = level.selectionBox.GetComponent<MeshRenderer>();
            // RebindKey returns true when the new key is not already taken.
            Assert.True(level.wallConstruction.inputContext.RebindKey(KeyCode.R, KeyCode.F));
            Press(KeyCode.R, Frame);
            // R no longer reaches the tool, so the mode stays mine (red); F then toggles it back
            // to fill (blue).
            Assert.Equal(Color.red, box.material.color);
            Press(KeyCode.F, Frame);
            Assert.Equal(Color.blue, box.material.color);
        }

        [Fact]
        public void WasdPansTheRigAlongTheGroundWithARampAndQeOrbitTheLookPoint()
        {
            Load();
            Transform rig = level.cameraRig.transform;

            // The first frame moves at a tenth of the speed (10), a second later at full speed.
            Near(new Vector3(0f, 0f, 0.1f), Pan(KeyCode.W, 1));
            // After 1.2 s of holding, the ramp has reached full speed: one more 0.1 s frame moves
            // a whole unit, 10 × 0.1.
            Input.Hold(KeyCode.W);
            Run(1.2f, Frame);
            Vector3 before = rig.position;
            Engine.Step(Frame);
            Near(new Vector3(0f, 0f, 1f), rig.position - before);
            // Releasing and stepping resets the ramp, so each Pan below starts again at a tenth of
            // the speed.
            Input.Release(KeyCode.W);
            Engine.Step(Frame);
            Near(new Vector3(-0.1f, 0f, 0f), Pan(KeyCode.A, 1));
            Near(new Vector3(0.1f, 0f, 0f), Pan(KeyCode.D, 1));
            Near(new Vector3(0f, 0f, -0.1f), Pan(KeyCode.S, 1));

            // E turns the rig the negative way (10 degrees a second at first), Q the positive way.
            Vector3 look = LookPoint();
            // One frame of E gives -1 degree, which is 10 degrees a second times 0.1 s.
            Input.Hold(KeyCode.E);
            Engine.Step(Frame);
            Assert.Equal(-1f, Yaw(rig), 2);
            // The turn ramps up the same way as the pan: after 1.6 s in all, the total yaw lies
            // between -170 and -100 degrees.
            Run(1.5f, Frame);
            Input.Release(KeyCode.E);
            Engine.Step(Frame);
            // The point on the ground the camera looks at stays within 0.01, so the rig orbits it
            // and does not spin in place. The height stays at 14.
            Near(look, LookPoint(), 1e-2f);
            Assert.Equal(14f, rig.position.y, 3);
            float yaw = Yaw(rig);
            Assert.InRange(yaw, -170f, -100f);
            // Q starts the ramp again from its slow rate: +1 degree in the first frame.
            Input.Hold(KeyCode.Q);
            Engine.Step(Frame);
            Assert.Equal(yaw + 1f, Yaw(rig), 2);
            Input.Release(KeyCode.Q);
            Engine.Step(Frame);

            // After the orbit W still moves level, along the rig's new heading.
            yaw = Yaw(rig) * Mathf.Deg2Rad;
            Near(new Vector3(Mathf.Sin(yaw), 0f, Mathf.Cos(yaw)) * 0.1f, Pan(KeyCode.W, 1));
        }

        [Fact]
        public void ZoomEasesToTargetAndTheWheelMovesFieldOfViewBetweenItsLimits()
        {
            // Uses the raw load so the opening zoom can be watched from its start.
            level = Level.Load();
            Camera camera = level.mainCamera;
            Engine.Step(0.5f);
            // Each half second lowers the field of view by 3.125 and the full second by 6.25, a
            // steady 6.25 degrees a second that ends at 47.5 after 2 s.
            Assert.Equal(56.875f, camera.fieldOfView, 3);
            Engine.Step(0.5f);
            Assert.Equal(53.75f, camera.fieldOfView, 3);
            Engine.Step(1f);
            Assert.Equal(47.5f, camera.fieldOfView, 3);

            // A wheel delta of 0.25 drops the field of view by 7 in one frame (47.5 to 40.5).
            Input.mouseScrollDelta = new Vector2(0f, 0.25f);
            Engine.Step(Frame);
            Assert.Equal(40.5f, camera.fieldOfView, 3);
            // Keeping the wheel delta for a further second stops at 30, the lower limit.
            Engine.Step(1f);
            Assert.Equal(30f, camera.fieldOfView, 3);
            // A negative delta held for a second widens the view up to the upper limit of 100.
            Input.mouseScrollDelta = new Vector2(0f, -1f);
            Engine.Step(1f);
            Assert.Equal(100f, camera.fieldOfView, 3);

            // Over the UI the wheel only zooms with LeftControl held.
            level.eventSystem.PointAt(level.ui);
            // Over the UI, the wheel does nothing at first. With LeftControl held, a delta of 1
            // drops the view by 28 in one frame, four times the drop for 0.25.
            Input.mouseScrollDelta = new Vector2(0f, 1f);
            Engine.Step(Frame);
            Assert.Equal(100f, camera.fieldOfView, 3);
            Input.Hold(KeyCode.LeftControl);
            Engine.Step(Frame);
            Assert.Equal(72f, camera.fieldOfView, 3);
        }

        // --- Rules

        [Theory]
        [InlineData("########", WallType.Filled, Orientation.Up)]
        [InlineData("R#######", WallType.Single, Orientation.Up)]
        [InlineData("####R###", WallType.Single, Orientation.Down)]
        [InlineData("R##R####", WallType.Single_Inner_Right, Orientation.Up)]
        [InlineData("R####R##", WallType.Single_Inner_Left, Orientation.Up)]
        [InlineData("##R##R#R", WallType.Single_Inner_Double, Orientation.Right)]
        [InlineData("RRR#####", WallType.Outer_Corner, Orientation.Up)]
        [InlineData("R#####R#", WallType.Outer_Corner, Orientation.Left)]
        [InlineData("##R#R###", WallType.Outer_Corner, Orientation.Right)]
        [InlineData("####R#R#", WallType.Outer_Corner, Orientation.Down)]
        [InlineData("R#R##R##", WallType.Outer_Inner_Corner, Orientation.Up)]
        [InlineData("R###R###", WallType.Double_Single, Orientation.Right)]
        [InlineData("##R###R#", WallType.Double_Single, Orientation.Up)]
        [InlineData("R#R#R###", WallType.U_Turn, Orientation.Left)]
        [InlineData("R#R#R#R#", WallType.Pillar, Orientation.Up)]
        [InlineData("#R#R#R#R", WallType.Inner_Quad, Orientation.Up)]
        [InlineData("#R#R###R", WallType.Inner_Triple, Orientation.Down)]
        [InlineData("#R###R##", WallType.Inner_Double_Diagonal, Orientation.Up)]
        [InlineData("###R###R", WallType.Inner_Double_Diagonal, Orientation.Right)]
        [InlineData("#R#R####", WallType.Inner_Double_Adjacent, Orientation.Right)]
        [InlineData("###R#R##", WallType.Inner_Double_Adjacent, Orientation.Down)]
        [InlineData("#####R#R", WallType.Inner_Double_Adjacent, Orientation.Left)]
        [InlineData("#R#####R", WallType.Inner_Double_Adjacent, Orientation.Up)]
        [InlineData("#######R", WallType.Inner_Single, Orientation.Left)]
        public void WallPieceAndOrientationFollowTheRoomNeighbours(string ring, WallType type, Orientation orientation)
        {
            // In a 3 by 3 grid, a tile is Room when its offset from the centre (1,1) has an 'R' at
            // its Ring index. The centre's offset (0,0) is not in Ring, so the centre is always a
            // wall.
            GridContainer grid = SmallGrid(3, 3, (r, c) =>
            {
                int i = Array.IndexOf(Ring, new Vector2Int(r - 1, c - 1));
                return i >= 0 && ring[i] == 'R';
            });
            Assert.Equal((type, orientation), Piece(grid.GetTile(new Vector2Int(1, 1))));
        }

        [Fact]
        public void TilesOnTheEdgeOrNextToVoidAreNotBuildable()
        {
            // Grid of 6 rows by 7 columns with a single Room tile at (2,3). The edge rows are 0
            // and 5 and the edge columns are 0 and 6, which is what the modulo tests pick out.
            GridContainer grid = SmallGrid(6, 7, (r, c) => r == 2 && c == 3);
            Func<Tile, bool> edge = t => t.GridPosition.x % 5 == 0 || t.GridPosition.y % 6 == 0;
            // The Room tile is buildable too; only the border is not.
            Assert.All(grid.Tiles, t => Assert.Equal(!edge(t), t.IsBuildable));

            Tile hole = grid.GetTile(new Vector2Int(2, 2));
            // A void at (2,2) makes the 3 by 3 block around it unbuildable, itself included.
            hole.ForceNewType(TileType.Void);
            Func<Tile, bool> near = t => Mathf.Abs(t.GridPosition.x - 2) <= 1 && Mathf.Abs(t.GridPosition.y - 2) <= 1;
            Assert.All(grid.Tiles, t => Assert.Equal(!edge(t) && !near(t), t.IsBuildable));

            // (3,3) touches the void diagonally, so UpdateTile leaves it a wall.
            grid.GetTile(new Vector2Int(3, 3)).UpdateTile(TileType.Room);
            Assert.Equal(TileType.Wall, grid.GetTile(new Vector2Int(3, 3)).Type);
            // The void itself is not buildable either, so UpdateTile cannot refill it; only
            // ForceNewType can.
            hole.UpdateTile(TileType.Wall);
            Assert.Equal(TileType.Void, hole.Type);
            hole.ForceNewType(TileType.Wall);
            Assert.All(grid.Tiles, t => Assert.Equal(!edge(t), t.IsBuildable));
        }

        [Fact]
        public void RectangleAndRingLeaveNullsOutsideTheGrid()
        {
            GridContainer grid = SmallGrid(4, 6, (r, c) => false);
            // The corners (5,4) and (2,7) span rows 2-5 and columns 4-7, 16 slots in row-major
            // order. Index i maps to (2 + i / 4, 4 + i % 4); for example i = 5 is (3,5), and i = 2
            // is (2,6), outside the 4 by 6 grid.
            Tile[] rectangle = grid.GetTilesInRectangle(new Vector2Int(5, 4), new Vector2Int(2, 7));
            Assert.Equal(16, rectangle.Length);
            for (int i = 0; i < 16; i++)
            {
                Vector2Int at = new Vector2Int(2 + i / 4, 4 + i % 4);
                if (at.x < 4 && at.y < 6)
                    Assert.Equal(at, rectangle[i].GridPosition);
                else
                    Assert.Null(rectangle[i]);
            }

            // At corner (0,0), only the first three ring offsets land inside the grid; the other
            // slots stay null, so the array keeps eight entries.
            Assert.Equal(new[] { "1,0", "1,1", "0,1", null, null, null, null, null }, Names(grid, 0, 0));
            // At the opposite corner (3,5), only the offsets (-1,0), (-1,-1) and (0,-1) at ring
            // indices 4 to 6 exist.
            Assert.Equal(new[] { null, null, null, null, "2,5", "2,4", "3,4", null }, Names(grid, 3, 5));
        }

        [Fact]
        public void FootprintValidityFollowsRotationAndTheGridEdge()
        {
            Load();
            // Forcing column 5 of rows 0-2 to Room makes a corridor from the grid edge into the
            // room, which starts at row 3.
            foreach (int row in new[] { 0, 1, 2 })
                T(row, 5).ForceNewType(TileType.Room);
            level.vendingMachine.GetComponent<Interactable>().Dimensions = new[] { 0, 0, 0, 1 };
            Press(KeyCode.M, Frame);
            level.interactableConstruction.SetObjectBeingPlaced(level.vendingMachine);
            GameObject indicator = level.placementIndicator;
            // Compares against the valid material itself; the invalid case is anything else.
            Func<bool> valid = () => indicator.GetComponent<Renderer>().material == level.validMaterial;

            Point(T(1, 5));
            Engine.Step(Frame);
            Assert.True(valid());
            GameObject anchor = GameObject.Find("InteractionAnchor(Clone)");
            // At (0,5), the footprint's down extent reaches row -1. The indicator is centred at z
            // 0, halfway between row -1 and row 0.
            Point(T(0, 5));
            Engine.Step(Frame);
            Assert.False(valid());      // one row down is outside the grid
            Near(new Vector3(5.5f, 0f, 0f), indicator.transform.position);

            Press(KeyCode.T, Frame);           // turned right: the footprint reaches left, onto a wall
            Assert.False(valid());
            // A right turn moves the down extent to left: columns 4-5 of row 0, centred at x 5, 2
            // wide and 1 deep.
            Near(new Vector3(5f, 0f, 0.5f), indicator.transform.position);
            Near(new Vector3(2f, 1f, 1f), indicator.transform.localScale);
            Press(KeyCode.R, Frame);
            Press(KeyCode.R, Frame);           // turned left: it reaches right, onto a wall
            Assert.False(valid());
            // Two left turns from there give a right extent: columns 5-6, centred at x 6.
            Near(new Vector3(6f, 0f, 0.5f), indicator.transform.position);
            Press(KeyCode.R, Frame);           // half a turn from the start: it reaches up, along the corridor
            Assert.True(valid());
            // The up extent covers rows 0-1 of column 5, centred at z 1.
            Near(new Vector3(5.5f, 0f, 1f), indicator.transform.position);
            Near(new Vector3(5.5f, 0.5f, 1.5f), anchor.transform.position);
            Turned(level.interactableConstruction.InteractableBeingBuilt.transform, 180f);

            Press(KeyCode.Mouse0, Frame);
            // Placing the half-turned machine occupies both corridor tiles and nothing beside
            // them, for the same cost of 100.
            Assert.True(T(0, 5).IsOccupied && T(1, 5).IsOccupied);
            Assert.False(T(0, 6).IsOccupied);
            Assert.Equal(900, level.money.value);
        }

        [Fact]
        public void UpGoesToTheFirstContextHoldingTheKeyAndGhostUpToTheOthers()
        {
            ActiveContextsRuntimeSet first = Asset<ActiveContextsRuntimeSet>("First"), second = Asset<ActiveContextsRuntimeSet>("Second");
            // Sets are passed in order; in the results, contexts of the first set win a key over
            // those of the second, even those activated earlier.
            Handler(first, second);
            Receiver older = new Receiver(), newer = new Receiver(), later = new Receiver();
            Context(later, second, KeyCode.A);
            // Within the first set, newer is activated after older and takes A from it; older
            // keeps B, which nobody else holds.
            Context(older, first, KeyCode.A, KeyCode.B);
            Context(newer, first, KeyCode.A);

            Input.Hold(KeyCode.A);
            Input.Hold(KeyCode.B);
            Engine.Step(Frame);
            Engine.Step(Frame);
            Input.Release(KeyCode.A);
            Input.Release(KeyCode.B);
            Engine.Step(Frame);
            Engine.Step(Frame);

            // Every active context gets a batch each frame, even an empty one, so the key-free
            // fourth step adds "" everywhere.
            Assert.Equal(new[] { "A:Down", "A:Pressed", "A:Up", "" }, newer.frames);
            // The Up goes only to the context that received the key; the others holding A get
            // GhostUp in the same frame, ahead of B in key-code order.
            Assert.Equal(new[] { "B:Down", "B:Pressed", "A:GhostUp B:Up", "" }, older.frames);
            Assert.Equal(new[] { "", "", "A:GhostUp", "" }, later.frames);
        }

        [Fact]
        public void RebindOntoATakenKeyIsRefusedAndKeepsBothBindings()
        {
            ActiveContextsRuntimeSet set = Asset<ActiveContextsRuntimeSet>("Set");
            Handler(set);
            Receiver receiver = new Receiver();
            InputContext context = Context(receiver, set, KeyCode.A, KeyCode.B);

            // B is already bound, and C was never registered, so both rebinds return false and the
            // map keeps A to A and B to B.
            Assert.False(context.RebindKey(KeyCode.A, KeyCode.B));
            Assert.False(context.RebindKey(KeyCode.C, KeyCode.D));
            Assert.Equal(new[] { (KeyCode.A, KeyCode.A), (KeyCode.B, KeyCode.B) },
                context.inputMap.Select(p => (p.Key, p.Value)).OrderBy(p => p.Key));

            // Both original keys still reach the receiver after the refused rebinds.
            Input.Hold(KeyCode.A);
            Input.Hold(KeyCode.B);
            Engine.Step(Frame);
            Assert.Equal("A:Down B:Down", receiver.frames.Last());
        }

        // --- Helpers

        /// <summary>
        /// The level with a bare room (its machines, visitors and handyman removed), past the
        /// camera's opening zoom, so screen points stay put.
        /// </summary>
        private void Load()
        {
            level = Level.Load();
            // ToArray copies the actors first, so destroying their objects cannot disturb the
            // enumeration of the static list and sets.
            foreach (Component c in Interactable.s_Interactables.Concat<Component>(level.visitors.Items).Concat(level.staff.Items).ToArray())
                Object.DestroyImmediate(c.gameObject);
            // Two seconds carry the opening zoom to its end (47.5 in the zoom test), so the camera
            // stays put and Point's screen positions stay valid.
            Engine.Step(2f);
        }

        private Tile T(int row, int column)
        {
            // Row goes in x and column in y of the grid position.
            return level.grid.GetTile(new Vector2Int(row, column));
        }

        private void Point(Tile tile)
        {
            // Projects the tile's centre through the main camera; this holds only while the camera
            // does not move before the next step.
            Input.mousePosition = level.mainCamera.WorldToScreenPoint(tile.transform.position);
        }

        /// <summary>Mouse0 down on from, one drag frame over to, released there.</summary>
        private void Drag(Tile from, Tile to, Action whileDragging = null)
        {
            // The first step sends Down at from, the second sends Pressed with the pointer at to,
            // and the step after the release sends Up at to.
            Point(from);
            Input.Hold(KeyCode.Mouse0);
            Engine.Step(Frame);
            Point(to);
            Engine.Step(Frame);
            whileDragging?.Invoke();
            Input.Release(KeyCode.Mouse0);
            Engine.Step(Frame);
        }

        /// <summary>How far the rig moves while key is held for frames frames and then released.</summary>
        private Vector3 Pan(KeyCode key, int frames)
        {
            Transform rig = level.cameraRig.transform;
            Vector3 start = rig.position;
            Input.Hold(key);
            for (int i = 0; i < frames; i++)
                Engine.Step(Frame);
            // Measured before the release, so the extra release step is not counted; it leaves the
            // key up so the next Pan starts from rest.
            Vector3 moved = rig.position - start;
            Input.Release(key);
            Engine.Step(Frame);
            return moved;
        }

        private (bool, bool) Tools()
        {
            return (level.wallConstruction.enabled, level.interactableConstruction.enabled);
        }

        private Vector3 LookPoint()
        {
            Transform camera = level.mainCamera.transform;
            // Follows the camera's forward ray down to the ground plane y = 0: subtracting forward
            // times (y / forward.y) makes the height exactly zero. forward.y must not be zero.
            return camera.position - camera.forward * (camera.position.y / camera.forward.y);
        }

        private static float Yaw(Transform transform)
        {
            float yaw = transform.eulerAngles.y;
            // Maps the 0 to 360 range onto -180 to 180, so 350 reads as -10.
            return yaw > 180f ? yaw - 360f : yaw;
        }

        /// <summary>The wall piece and orientation the tile's model shows.</summary>
        private static (WallType, Orientation) Piece(Tile tile)
        {
            Transform wall = tile.m_wallContainer.transform;
            // Exactly one model may sit under the container.
            Assert.Equal(1, wall.childCount);
            string name = wall.GetChild(0).name;
            // Drops the first five characters and the trailing "(Clone)" to leave the WallType
            // name.
            WallType type = Enum.Parse<WallType>(name.Substring(5, name.Length - 5 - "(Clone)".Length));
            // Counts quarter turns of the container's local yaw; 270 gives 3, and 360 rounds to 4,
            // which wraps to 0.
            return (type, (Orientation)((int)Math.Round(wall.localEulerAngles.y / 90f) % 4));
        }

        private static GridContainer SmallGrid(int rows, int columns, Func<int, int, bool> isRoom)
        {
            // Builds the grid under a new "Prefabs" object with a fresh Rooms set and activates it
            // before the caller reads any tile.
            GridContainer grid = Level.CreateGrid(Create("Prefabs").transform, Asset<TileRuntimeSet>("Rooms"), rows, columns, isRoom);
            Level.ActivateGrid(grid);
            return grid;
        }

        private static string[] Names(GridContainer grid, int row, int column)
        {
            return grid.GetAdjacentTiles(grid.GetTile(new Vector2Int(row, column)))
                .Select(t => t ? t.GridPosition.x + "," + t.GridPosition.y : null).ToArray();
        }

        private static void Handler(params ActiveContextsRuntimeSet[] sets)
        {
            GameObject go = Create("Input", null, typeof(InputHandler));
            // The sets are assigned before the object is activated, in the precedence order the
            // routing test relies on.
            go.GetComponent<InputHandler>().Set("activeContexts", sets);
            go.SetActive(true);
        }

        private static InputContext Context(IHasInputContext receiver, ActiveContextsRuntimeSet set, params KeyCode[] keys)
        {
            InputContext context = new InputContext(receiver, set);
            foreach (KeyCode key in keys)
                context.RegisterKey(key);
            // Keys are registered before activation; the order of Activate calls decides which
            // context of a set is newest.
            context.Activate();
            return context;
        }

        private static void Turned(Transform transform, float yaw)
        {
            // Checks a pure yaw turn to within 0.1 degree by comparing whole rotations, so
            // 360-degree wrap does not matter; on failure it reports the actual yaw.
            Assert.True(Quaternion.Angle(Quaternion.Euler(0f, yaw, 0f), transform.rotation) < 0.1f, $"yaw {transform.eulerAngles.y}");
        }
    }
}
