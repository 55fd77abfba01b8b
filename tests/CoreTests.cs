/*
 * Tests the grid, the currency variable and the state machine, each on a scene that the EngineTest
 * base resets before and after the test. The grid test builds a 5 by 6 grid with one room tile and
 * checks position lookups, rectangle queries and how the Rooms set and the wall pieces follow tile
 * type changes. The currency test traces a balance through a clamped loss, a gain and a change
 * with no location, counting the change and zero events and reading the spawned popup. The state
 * machine test checks the order of the exit, transition and entry actions.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using Selmelix.AI.StateMachines;
using Selmelix.Events;
using Selmelix.Grid;
using Selmelix.Sets;
using Selmelix.Variables;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Example.Loader;

namespace Tests
{
    public class CoreTests : EngineTest
    {
        /// <summary>Target of the state machine test: a condition method and a log of calls.</summary>
        public class Recorder : MonoBehaviour
        {
            /// <summary>
            /// Returned by Ready, the transition condition in the state machine test; while false,
            /// the machine stays in its first state.
            /// </summary>
            public bool ready;
            /// <summary>
            /// Records the step numbers passed to Log, in call order, so the test can assert the
            /// sequence.
            /// </summary>
            public List<int> calls = new List<int>();

            public bool Ready()
            {
                return ready;
            }

            public void Log(int step)
            {
                calls.Add(step);
            }
        }

        [Fact]
        public void GridMapsTilesAndRoomTilesJoinTheSetWithTheirWallPiece()
        {
            TileRuntimeSet rooms = Asset<TileRuntimeSet>("Rooms");
            // The predicate makes only the tile at (2, 2) a room, so the Rooms set starts out
            // holding exactly that tile.
            GridContainer grid = Level.CreateGrid(Create("Prefabs").transform, rooms, 5, 6, (r, c) => r == 2 && c == 2);
            Level.ActivateGrid(grid);

            foreach (Tile tile in grid.Tiles)
            {
                Assert.Same(tile, grid.GetTileIndexFromWorldPosition(tile.transform.position));
                // A point shifted by 0.4 on x and z from a tile's centre must still resolve to
                // that same tile.
                Assert.Same(tile, grid.GetTileIndexFromWorldPosition(tile.transform.position - new Vector3(0.4f, 0f, 0.4f)));
                Assert.Equal(tile.transform.position, grid.GetLocalPositionFromTileIndex(tile.GridPosition));
            }
            // A point at negative x lies outside the grid, so the lookup returns null rather than
            // a tile.
            Assert.Null(grid.GetTileIndexFromWorldPosition(new Vector3(-3f, 0f, 2f)));

            // The corners are given as (1, 3) and (3, 1), not as min and max, yet the result
            // covers x 1..3 and y 1..3: 3 × 3 = 9 tiles.
            Tile[] rectangle = grid.GetTilesInRectangle(new Vector2Int(1, 3), new Vector2Int(3, 1));
            Assert.Equal(9, rectangle.Length);
            Assert.All(rectangle, t => Assert.InRange(t.GridPosition.x, 1, 3));
            Assert.All(rectangle, t => Assert.InRange(t.GridPosition.y, 1, 3));

            Assert.Equal(new[] { grid.GetTile(new Vector2Int(2, 2)) }, rooms.Items);
            Tile next = grid.GetTile(new Vector2Int(2, 3));
            // Turning the tile into a room must add it to the Rooms set and instantiate one wall
            // piece, named after the wall type computed from its neighbours plus the "(Clone)"
            // suffix.
            next.ForceNewType(TileType.Room);

            Assert.Contains(next, rooms.Items);
            Assert.Equal(2, rooms.Items.Count);
            Transform wall = next.m_wallContainer.transform;
            Assert.Equal(1, wall.childCount);
            Assert.Equal("Wall_" + next.DetermineWallTypeFromAdjacent() + "(Clone)", wall.GetChild(0).name);

            // Going back to Wall removes the tile from the set; a later switch through Room to
            // Void must leave its NavMeshObstacle enabled.
            next.ForceNewType(TileType.Wall);
            Assert.DoesNotContain(next, rooms.Items);
            next.ForceNewType(TileType.Room);
            next.ForceNewType(TileType.Void);
            Assert.True(next.m_navMeshObstacle.enabled);
        }

        [Fact]
        public void CurrencyStopsAtZeroRaisesItsEventsAndShowsThePopup()
        {
            int changes = 0, zeros = 0;
            GameEvent changed = Asset<GameEvent>("Changed"), zero = Asset<GameEvent>("Zero");
            changed.onRaise.AddListener(() => changes++);
            zero.onRaise.AddListener(() => zeros++);

            GameObject popup = Create("Popup", Create("Prefabs").transform);
            Text text = Create("Amount", popup.transform, typeof(Text)).GetComponent<Text>();
            Create("Icon", popup.transform, typeof(Image));

            CurrencyVariable money = Asset<CurrencyVariable>("Money")
                .Set("_value", 30).Set("valueChangeEvent", changed).Set("valueZeroEvent", zero)
                .Set("positiveColorValue", Color.green).Set("negativeColorValue", Color.red)
                .Set("particleOnChange", popup);

            // 30 - 50 would be -20; the balance clamps at 0, so one change event and one zero
            // event fire.
            money.ApplyChange(-50, new Vector3(1f, 0f, 1f));

            Assert.Equal(0, money.value);
            Assert.Equal((1, 1), (changes, zeros));
            GameObject clone = GameObject.Find("Popup(Clone)");
            // The popup spawns 2 units above the given location: (1, 0, 1) becomes (1, 2, 1).
            Assert.Equal(new Vector3(1f, 2f, 1f), clone.transform.position);
            Text shown = clone.GetComponentInChildren<Text>();
            // The popup shows the size of the change, "50", in the negative colour, while the
            // template's own text stays empty.
            Assert.Equal("50", shown.text);
            Assert.Equal(Color.red, shown.color);
            Assert.Equal(Color.red, clone.GetComponentInChildren<Image>().color);
            Assert.Equal("", text.text);

            Object.DestroyImmediate(clone);
            // From 0, adding 20 gives 20: one more change event, no zero event, and the new popup
            // uses the positive colour.
            money.ApplyChange(20, new Vector3(1f, 0f, 1f));
            Assert.Equal(20, money.value);
            Assert.Equal((2, 1), (changes, zeros));
            Assert.Equal(Color.green, GameObject.Find("Popup(Clone)").GetComponentInChildren<Text>().color);

            // A change with no location shows no popup but still reports the empty balance.
            money.ApplyChange(-20, Vector3.zero);
            // 20 - 20 lands exactly on 0, so both counters go up: changes reaches 3 and zeros
            // reaches 2.
            Assert.Equal((3, 2), (changes, zeros));
        }

        [Fact]
        public void TransitionRunsExitThenTransitionThenEntry()
        {
            Recorder recorder = Create("Recorder", null, typeof(Recorder)).GetComponent<Recorder>();
            // The first state's only transition is guarded by Recorder.Ready and leads to the
            // second state.
            State first = State("First", null, null, To(1, null, Is("Ready")));
            State second = State("Second", null, null);
            // Persistent listeners log 1 for the exit action, 2 for the transition action and 3
            // for the second state's entry action.
            UnityEventTools.AddIntPersistentListener(first.GetExitAction(), recorder.Log, 1);
            UnityEventTools.AddIntPersistentListener(first.GetTransitions()[0].GetAction(), recorder.Log, 2);
            UnityEventTools.AddIntPersistentListener(second.GetEntryAction(), recorder.Log, 3);
            StateMachine machine = Machine(first, second);

            machine.Start();
            // While ready is false, an update neither changes state nor runs any action.
            machine.Update(recorder);
            Assert.Equal("First", machine.GetCurrentStateName());
            Assert.Empty(recorder.calls);

            recorder.ready = true;
            machine.Update(recorder);
            Assert.Equal("Second", machine.GetCurrentStateName());
            // A single update performs the whole switch in the order exit, transition, entry.
            Assert.Equal(new[] { 1, 2, 3 }, recorder.calls);
        }
    }
}
