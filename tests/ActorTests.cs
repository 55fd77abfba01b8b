using System;
using System.Linq;
using Example;
using Selmelix.Actors;
using Selmelix.AI;
using Selmelix.AI.StateMachines;
using Selmelix.Interactables;
using Selmelix.UI;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using static Example.Loader;
using Cmp = Selmelix.AI.StateMachines.ComparisionTypes;
using static Selmelix.AI.StateMachines.Condition;

namespace Tests
{
    /// <summary>
    /// Visitors, staff, machines, generators and stat zones in the start's level, and the rules
    /// they rest on.
    /// </summary>
    public class ActorTests : EngineTest
    {
        /// <summary>
        /// One frame at 30 frames per second, about 0.0333 s; Load, RunUntil by default and the
        /// single-step checks advance by this.
        /// </summary>
        private const float Frame = 1f / 30f;
        /// <summary>
        /// The weight the task tests expect for a task that cannot be done; it is compared exactly,
        /// with no tolerance.
        /// </summary>
        private const float Unavailable = -100000f;

        /// <summary>Target of the condition tests: one method per condition type.</summary>
        public class Probe
        {
            /// <summary>
            /// The condition test sets functionName to the ConditionTypes name, so Float, Int, Bool
            /// and String each read back the field of their own type.
            /// </summary>
            public bool b; public float f; public int i; public string s;

            public bool Bool() => b;
            public float Float() => f;
            public int Int() => i;
            public string String() => s;
        }


        /// <summary>The start's level past its first frame: stats are set and queues made.</summary>
        private static Level Load()
        {
            // Seeding before the load makes Unity's Random give the same draws on every run, so
            // the offsets, names and draws the tests see repeat.
            Random.InitState(1);
            Level level = Level.Load();
            Engine.Step(Frame);
            return level;
        }

        /// <summary>
        /// Visitors first, then staff; Freeze and the name test work on this combined array.
        /// </summary>
        private static Actor[] Actors(Level level) => level.visitors.Items.Cast<Actor>().Concat(level.staff.Items).ToArray();

        /// <summary>Holds all actors but the active ones still: their state machines never start.</summary>
        private static void Freeze(Level level, params Actor[] active)
        {
            // Except compares references, so only the actors passed in keep their pending
            // DelayedStart; called with none, it freezes every visitor and staff member.
            foreach (Actor actor in Actors(level).Except(active))
                actor.CancelInvoke("DelayedStart");
        }

        /// <summary>
        /// Stops early once done is true; the final assert fails the test when the time ran out
        /// first.
        /// </summary>
        private static void RunUntil(Func<bool> done, float seconds, float frame = Frame)
        {
            // t counts stepped seconds, so seconds 1 with a frame of 1/30 allows about 30 steps.
            for (float t = 0f; t < seconds && !done(); t += frame)
                Engine.Step(frame);
            Assert.True(done());
        }


        private static Visitor[] Visitors(Level level) => level.visitors.Items.ToArray();

        private static string State(Actor actor) => actor.stateMachine.GetCurrentStateName();

        private static Vector3 Destination(Actor actor) => actor.GetComponent<NavMeshAgent>().destination;

        private static GameObject Child(Component parent, string name) => parent.transform.Find(name).gameObject;

        private static void SetStat(Stat stat, int value) => stat.Set("_currentValue", value);

        /// <summary>Health, stamina, hunger and time.</summary>
        private static int[] Stats(Visitor v) => new[] { v.health.currentValue, v.stamina.currentValue, v.hunger.currentValue, v.time.currentValue };

        /// <summary>
        /// Element-wise difference; Zip stops at the shorter array, so both arrays are expected to
        /// hold the four stats.
        /// </summary>
        private static int[] Minus(int[] a, int[] b) => a.Zip(b, (x, y) => x - y).ToArray();

        private static Task[] Tasks(TaskSet set) => (Task[])set.Get("tasks");

        private static TaskSet Needs(Level level) => (TaskSet)level.visitorPrefab.GetComponent<Visitor>().Get("_needs");


        [Fact]
        public void VisitorStatsStartAtTheirValuePlusAnOffsetAndTickEverySecond()
        {
            Level level = Load();
            Freeze(level);
            // Base values and per-second ticks of health, stamina, hunger and time: hunger falls
            // by 2 a second, the others by 1.
            int[] values = { 80, 70, 60, 90 }, ticks = { -1, -1, -2, -1 };
            int[][] start = Visitors(level).Select(Stats).ToArray();

            // Each start minus its base is the random offset; every offset lies in -5..4 and more
            // than one distinct value shows they are drawn, not fixed.
            int[] offsets = start.SelectMany(s => Minus(s, values)).ToArray();
            Assert.All(offsets, o => Assert.InRange(o, -5, 4));
            Assert.True(offsets.Distinct().Count() > 1);

            // Two seconds in 0.1 s frames must move each stat by exactly twice its tick, for
            // example hunger by -4 and health by -2.
            Run(2f, 0.1f);
            foreach (var (visitor, before) in Visitors(level).Zip(start))
                Assert.Equal(ticks.Select(t => 2 * t), Minus(Stats(visitor), before));
        }

        [Fact]
        public void EachActorGetsARandomFullName()
        {
            Level level = Load();
            string[] names = Actors(level).Select(a => a.GetName()).ToArray();

            // Two capitalised words, never the prefab's "FirstName LastName".
            Assert.All(names, n => Assert.Matches("^[A-Z][a-z]+ [A-Z][a-z]+$", n));
            // At least two different names among the actors, so one constant name for all would
            // fail.
            Assert.True(names.Distinct().Count() > 1);
        }

        [Fact]
        public void IdleScoresTheNeedsFallsBackToAWantAndBindsTheBestMachine()
        {
            Level level = Load();
            // Every actor is frozen, so only the explicit Idle calls below choose tasks.
            Freeze(level);
            Visitor visitor = Visitors(level)[0];
            Interactable vending = Placed("VendingMachine");
            string Goal() => ((Task)visitor.Get("currentTask")).name;
            // Health, stamina and hunger at 100 first, so hunger at 10 is the only pressing need.
            foreach (Stat stat in new[] { visitor.health, visitor.stamina, visitor.hunger })
                SetStat(stat, 100);

            // With hunger at 10, Idle picks the Eat need, makes the vending machine the
            // destination and reserves it, which IsOccupied then reports.
            SetStat(visitor.hunger, 10);
            visitor.Idle();
            Assert.Equal("Eat", Goal());
            Assert.Same(vending, visitor.Get("_destinationInteractable"));
            Assert.True(vending.IsOccupied());

            // Fed, each need weighs 1 (+-5), under the threshold of 20: though the bed is free, a
            // want is drawn, and without an altar there is none.
            visitor.CompleteTask();
            // The reservation is dropped so the machine is empty again before the next Idle.
            vending.BindActor(null);
            SetStat(visitor.hunger, 100);
            visitor.Idle();
            Assert.False(visitor.HasTask());

            // Placing an altar gives the want draw a feasible task, so the same Idle call now
            // yields Pray with the altar as destination.
            Interactable altar = level.Place(level.altar, 4, 7);
            visitor.Idle();
            Assert.Equal("Pray", Goal());
            Assert.Same(altar, visitor.Get("_destinationInteractable"));

            // Its machine gone before the walk, the lookup finds none: logged, not thrown.
            Object.DestroyImmediate(altar.gameObject);
            visitor.SetTaskAsDestination();
        }

        [Fact]
        public void AVisitorQueuesUsesTheMachineAndRatesIt()
        {
            Level level = Load();
            Visitor visitor = Visitors(level)[0];
            // The other visitors and the only staff member are removed, so nothing else walks to
            // or queues at the machine.
            foreach (Visitor other in Visitors(level).Skip(1))
                Object.DestroyImmediate(other.gameObject);
            Object.DestroyImmediate(level.staff.Items[0].gameObject);
            // Zero tick rates hold the stats still, so every change checked below comes from the
            // machine alone.
            foreach (Stat stat in new[] { visitor.health, visitor.stamina, visitor.hunger, visitor.time })
                stat.Set("_tickRate", Int(0));
            SetStat(visitor.hunger, 10);
            SetStat(visitor.health, 50);
            // Random wandering is off, so the visitor's only walk is to its task.
            visitor.Set("_canGoToRandomPos", false);
            Interactable vending = Placed("VendingMachine");
            ActorQueue queue = (ActorQueue)vending.Get("queue");
            (int, int, int, int) Now() => (visitor.hunger.currentValue, visitor.health.currentValue, level.money.value, level.rating.value);

            // The walk ends at the machine's interaction anchor, which is the first slot of its
            // empty queue.
            RunUntil(() => State(visitor) == "Walk", 1f);
            Assert.Equal(vending.interactionAnchor, Destination(visitor));

            RunUntil(() => State(visitor) == "Queue", 5f);
            Assert.Equal(vending.interactionAnchor, visitor.transform.position);
            Assert.Same(visitor, queue.Head);
            Assert.True(visitor.InQueue);

            // The machine releases its arrived head, which starts the interaction; the visitor
            // turns to it level, though it stands on a plinth.
            vending.transform.position += Vector3.up;
            Engine.Step(Frame);
            Assert.Equal("Interact", State(visitor));
            Near(Vector3.forward, visitor.transform.forward);
            Assert.False(visitor.InQueue);
            Assert.True(vending.inUse);
            // When the interaction starts, hunger has gone from 10 to 20 and money from 1000 to
            // 1015; health and rating are unchanged so far.
            Assert.Equal((20, 50, 1015, 0), Now());

            // Within 3.5 s the interaction ends: hunger has risen by 40 more to 60, health by 20
            // to 70 and the rating by 10, and the visitor is back in Idle with the queue empty.
            RunUntil(() => !vending.inUse, 3.5f);
            Assert.Equal("Idle", State(visitor));
            Assert.Equal((60, 70, 1015, 10), Now());
            Assert.Equal(0, queue.Count);
        }

        [Fact]
        public void WithNothingToDoAVisitorWandersToAFreeRoomTile()
        {
            Level level = Load();
            // With both machines gone no need can be met, so the visitor only wanders.
            Object.DestroyImmediate(Placed("VendingMachine").gameObject);
            Object.DestroyImmediate(Placed("Bed").gameObject);
            Visitor visitor = Visitors(level)[0];
            Freeze(level, visitor);
            // A suspend time of 1 s; each pause at a tile is checked below to last at least that
            // long.
            visitor.Set("randomPosSuspendTime", 1f);
            // The tiles free at the start; every wander destination must be one of them.
            Vector3[] free = level.roomTiles.Items.Where(t => !t.IsOccupied).Select(t => t.transform.position).ToArray();

            // Two rounds, so a second wander is also checked after the first pause.
            for (int walk = 0; walk < 2; walk++)
            {
                RunUntil(() => State(visitor) == "Wander", 2f, 0.1f);
                Assert.Contains(Destination(visitor), free);
                RunUntil(() => State(visitor) == "Idle", 6f, 0.1f);
                Assert.Equal(Destination(visitor), visitor.transform.position);
                float idleSince = Time.time;
                // The pause ends without a task and no sooner than 1 s after the visitor reached
                // its tile.
                RunUntil(() => State(visitor) != "Idle", 2f, 0.1f);
                Assert.False(visitor.HasTask());
                Assert.True(Time.time - idleSince >= 1f);
            }
        }

        [Fact]
        public void WhenItsTimeRunsOutAVisitorGoesHomeAndDisappears()
        {
            Level level = Load();
            Visitor visitor = Visitors(level)[0];
            Freeze(level, visitor);
            // The spawn position; leaving sends the visitor back to it.
            Vector3 home = visitor.transform.position;
            Interactable vending = Placed("VendingMachine");
            ActorQueue queue = (ActorQueue)vending.Get("queue");
            // Another visitor is queued ahead, so this one leaves from the second slot.
            vending.EnterQueue(Visitors(level)[1]);
            vending.EnterQueue(visitor);
            // Time at 1 falls to 0 within about a second, which switches the visitor to Leave.
            SetStat(visitor.time, 1);

            RunUntil(() => State(visitor) == "Leave", 1.5f, 0.1f);
            queue.Pop();                // the queue moves up while it leaves
            Assert.Equal(home, Destination(visitor));
            // A destroyed object compares false as a Unity bool, so !visitor waits for its
            // removal; the level then lists the two other visitors.
            RunUntil(() => !visitor, 8f, 0.1f);
            Assert.Equal(2, level.visitors.Items.Count);
        }

        [Fact]
        public void VisitorsArriveThroughAPlacedEntranceAtTheIntervalOfTheRatingsRow()
        {
            Level level = Load();
            // Without an entrance and with every visitor removed, 16 s pass with no arrival.
            Object.DestroyImmediate(Placed("Entrance").gameObject);
            foreach (Visitor visitor in Visitors(level))
                Object.DestroyImmediate(visitor.gameObject);
            Run(16f, 0.1f);
            Assert.Empty(level.visitors.Items);

            Interactable entrance = level.Place(level.entrance, 3, 5);
            Transform door = entrance.GetComponent<Entrance>().rotatingObject.transform;
            // Within one 0.1 s step the first visitor appears at the new entrance and the door's y
            // angle has dropped below 179.
            Engine.Step(0.1f);
            Assert.Equal(entrance.transform.position, Visitors(level).Single().transform.position);
            Assert.True(door.localRotation.eulerAngles.y < 179f);
            Run(0.2f, 0.1f);
            // Opened again half way, the door swings on from where it is.
            float angle = door.localRotation.eulerAngles.y;
            entrance.GetComponent<Entrance>().OpenForVisitor();
            Engine.Step(0.1f);
            Assert.InRange(door.localRotation.eulerAngles.y, 0f, angle);
            // The new visitor's spawn location is the tile at 3, 5, where the entrance was placed.
            Assert.Same(level.grid.GetTile(new Vector2Int(3, 5)).transform, Visitors(level)[0].Get("_spawnLocation"));

            // Since the first arrival 0.2 + 0.1 + 14.5 = 14.8 s have passed with no second one; it
            // comes by 15.0 s, the interval at a rating of 0.
            Run(14.5f, 0.1f);
            Assert.Single(level.visitors.Items);
            Run(0.2f, 0.1f);
            Assert.Equal(2, level.visitors.Items.Count);

            // At a rating of 50 the next arrival takes between 9.8 and 10 s, a shorter interval.
            level.rating.Set("_value", 50);
            Run(9.8f, 0.1f);
            Assert.Equal(2, level.visitors.Items.Count);
            Run(0.2f, 0.1f);
            Assert.Equal(3, level.visitors.Items.Count);
        }

        [Fact]
        public void AtZeroHealthAVisitorDies()
        {
            // Tutorial.death is static and outlives a test, so it is cleared before and after.
            Tutorial.death = false;
            Level level = Load();
            Visitor visitor = Visitors(level)[0];
            level.rating.Set("_value", 50);
            Vector3 where = visitor.transform.position;

            // -100 takes health to 0 whatever its offset; the death sets the tutorial flag, drops
            // the rating by 20 from 50 to 30 and spawns the particle where the visitor stood.
            visitor.health.ApplyChange(-100);
            Assert.True(Tutorial.death);
            Assert.Equal(30, level.rating.value);
            Assert.Equal(where, GameObject.Find("DeathParticle(Clone)").transform.position);
            // The visitor is gone by the next frame, leaving two visitors.
            Engine.Step(Frame);
            Assert.True(!visitor);
            Assert.Equal(2, level.visitors.Items.Count);
            Tutorial.death = false;
        }


        [Fact]
        public void StaffRepairsABrokenMachineAndCostsMoneyEverySecond()
        {
            Level level = Load();
            foreach (Visitor visitor in Visitors(level))
                Object.DestroyImmediate(visitor.gameObject);
            Staff handyman = level.staff.Items[0];
            Interactable vending = Placed("VendingMachine");
            // Breaking lists the machine in brokenMachines, which the handyman's walk and repair
            // are checked against.
            vending.Break();

            RunUntil(() => State(handyman) == "Walk", 6f, 0.1f);
            Assert.Equal(vending.interactionAnchor, Destination(handyman));
            RunUntil(() => !vending.isBroken, 12f, 0.1f);
            Assert.DoesNotContain(vending, level.brokenMachines.Items);
            // No visitors means no sales, so money is 1000 minus 5 per whole second of Time.time;
            // 11.4 s, for example, would give 945.
            Assert.Equal(1000 - 5 * (int)Time.time, level.money.value);
        }


        [Theory]
        [InlineData("working", true)]
        [InlineData("broken", false)]
        [InlineData("unpowered", false)]
        [InlineData("unplaced", false)]
        public void AMachineServesVisitorsOnlyWhileItCanOperate(string condition, bool served)
        {
            Level level = Load();
            Freeze(level);
            Visitor visitor = Visitors(level)[0];
            Interactable vending = Placed("VendingMachine");
            if (condition == "broken")
                vending.Break();
            // Unplacing the level's generator coil leaves the machine without power.
            if (condition == "unpowered")
                Placed("GeneratorCoil").IsPlaced = false;
            if (condition == "unplaced")
                vending.IsPlaced = false;
            int hunger = visitor.hunger.currentValue;

            // The machine is reserved first, as a visitor's task would do; Interact then succeeds
            // only while the machine can operate.
            vending.BindActor(visitor);
            Assert.Equal(served, vending.Interact(visitor));
            Assert.Equal(served, vending.inUse);
            // A served visitor gains 10 hunger and the level 15 money; a refused one changes
            // neither.
            Assert.Equal(served ? hunger + 10 : hunger, visitor.hunger.currentValue);
            Assert.Equal(served ? 1015 : 1000, level.money.value);
        }

        [Fact]
        public void EachUseRollsABreakChanceThatGrowsUntilItBreaks()
        {
            Level level = Load();
            Freeze(level);
            Visitor visitor = Visitors(level)[0];
            Interactable vending = Placed("VendingMachine");
            float Chance() => (float)vending.Get("_breakChance");
            void Use()
            {
                vending.BindActor(visitor);
                Assert.True(vending.Interact(visitor));
                vending.CompleteInteraction();
            }

            // Uses that do not break raise the chance: two of them leave it at 0.1.
            Use();
            Use();
            Assert.False(vending.isBroken);
            Assert.Equal(0.1f, Chance(), 5);

            // A chance of 1 makes the next roll break, and breaking puts the chance back to 0.
            vending.Set("_breakChance", 1f);
            Use();
            Assert.True(vending.isBroken);
            Assert.Equal(0f, Chance());

            // No roll while broken, unplaced or unbreakable.
            Assert.False(vending.TryBreak());
            vending.Repair();
            vending.IsPlaced = false;
            Assert.False(vending.TryBreak());
            Assert.Equal(0f, Chance());
            // The entrance cannot break at all: neither a roll at chance 1 nor Break itself marks
            // it broken.
            Interactable entrance = Placed("Entrance").Set("_breakChance", 1f);
            Assert.False(entrance.TryBreak());
            entrance.Break();
            Assert.False(entrance.isBroken);
        }

        [Fact]
        public void BreakFlushesTheQueueAndShowsTheRepairIconUntilRepaired()
        {
            Level level = Load();
            Freeze(level);
            Visitor[] visitors = Visitors(level);
            Interactable vending = Placed("VendingMachine");
            ActorQueue queue = (ActorQueue)vending.Get("queue");
            // Each visitor takes the Eat need as its task and joins the queue, so Break has tasks
            // and a queue to clear.
            foreach (Visitor visitor in visitors)
            {
                visitor.Set("currentTask", Tasks(Needs(level))[0]);
                vending.EnterQueue(visitor);
            }
            vending.BindActor(visitors[0]);
            vending.Interact(visitors[0]);

            // Break empties the queue, drops every queued visitor's task, releases the reservation
            // and lists the machine, with its repair icon and smoke shown.
            vending.Break();
            Assert.Equal(0, queue.Count);
            Assert.All(visitors, v => Assert.False(v.HasTask()));
            Assert.False(vending.IsOccupied());
            Assert.Contains(vending, level.brokenMachines.Items);
            Assert.True(Child(vending, "RepairIcon").activeSelf);
            Assert.Equal(vending.transform.position, GameObject.Find("BreakDownSmoke(Clone)").transform.position);

            vending.Repair();
            Assert.False(vending.isBroken);
            Assert.DoesNotContain(vending, level.brokenMachines.Items);
            Assert.False(Child(vending, "RepairIcon").activeSelf);
        }

        [Theory]
        [InlineData("in range", true)]
        [InlineData("at the edge", true)]
        [InlineData("beyond range", false)]
        [InlineData("broken", false)]
        [InlineData("unplaced", false)]
        public void PowerNeedsAPlacedWorkingGeneratorInRangeAndTheIconShowsWithout(string generator, bool powered)
        {
            Level level = Load();
            Freeze(level);
            Interactable vending = Placed("VendingMachine"), coil = Placed("GeneratorCoil");
            // The range is measured from the machine: 6 units away still powers it and 6.01 does
            // not, so the edge counts as in range.
            if (generator == "at the edge")
                coil.transform.position = vending.transform.position + Vector3.right * 6f;
            if (generator == "beyond range")
                coil.transform.position = vending.transform.position + Vector3.right * 6.01f;
            if (generator == "broken")
                coil.Break();
            if (generator == "unplaced")
                coil.IsPlaced = false;

            Engine.Step(Frame);
            Assert.Equal(powered, vending.IsPowered);
            Assert.Equal(!powered, Child(vending, "PowerIcon").activeSelf);
            // The entrance reports power in every case, even with the coil broken, unplaced or out
            // of range.
            Assert.True(Placed("Entrance").IsPowered);
        }

        [Fact]
        public void SellingRefundsTheBuildingCostAndRemovesTheMachine()
        {
            Level level = Load();
            Interactable bed = Placed("Bed");

            bed.Sell();
            // The bed's building cost of 150 comes back: 1000 becomes 1150.
            Assert.Equal(1150, level.money.value);
            Engine.Step(Frame);
            Assert.True(!bed);
            Assert.Empty(level.beds.Items);
            Assert.DoesNotContain(bed, Interactable.s_Interactables);
            // Both tiles the bed covered, 6, 7 and 6, 8, are free again.
            Assert.False(level.grid.GetTile(new Vector2Int(6, 7)).IsOccupied);
            Assert.False(level.grid.GetTile(new Vector2Int(6, 8)).IsOccupied);
        }


        [Fact]
        public void AGeneratorShowsItsRangeWhilePlacedOrSelectedAndLinksWhileSelected()
        {
            Level level = Load();
            Interactable coil = Placed("GeneratorCoil"), vending = Placed("VendingMachine");
            // A range of 2.5 puts the vending machine inside and the bed outside, as the worked
            // distances below show.
            coil.GetComponent<Generator>().Set("m_range", 2.5f);
            GameObject disc = Child(coil, "RangeDisc(Clone)");
            LineRenderer lines = coil.GetComponent<LineRenderer>();
            Assert.False(disc.activeSelf);

            // While being built the disc shows, scaled 2.5 by 1 by 2.5, but no links are drawn.
            level.interactableConstruction.InteractableBeingBuilt = coil.gameObject;
            Engine.Step(Frame);
            Assert.True(disc.activeSelf);
            Assert.Equal(new Vector3(2.5f, 1f, 2.5f), disc.transform.localScale);
            Assert.False(lines.enabled);

            // Selected: one line to the vending machine (2.24 away), none to the bed (2.83).
            level.interactableConstruction.InteractableBeingBuilt = null;
            level.selection.selectedObject = coil.gameObject;
            level.selection.selectedInteractable = coil;
            Engine.Step(Frame);
            Assert.True(disc.activeSelf);
            Assert.True(lines.enabled);
            Assert.Equal(2, lines.positionCount);
            Assert.Equal(new[] { coil.transform.position, vending.transform.position }, new[] { lines.GetPosition(0), lines.GetPosition(1) });

            level.selection.selectedObject = null;
            level.selection.selectedInteractable = null;
            Engine.Step(Frame);
            Assert.False(disc.activeSelf);
            Assert.False(lines.enabled);

            // Without a range disc it still links while selected.
            coil.GetComponent<Generator>().Set("m_rangePrefabInstance", null);
            level.selection.selectedObject = coil.gameObject;
            level.selection.selectedInteractable = coil;
            // The step must log nothing containing Exception even though the disc reference is
            // null.
            Assert.DoesNotContain("Exception", Logged(() => Engine.Step(Frame)));
            Assert.True(lines.enabled);
        }

        [Fact]
        public void AGeneratorMayBreakEveryTimerAndExplodeOverItsRange()
        {
            Level level = Load();
            Freeze(level);
            Interactable coil = Placed("GeneratorCoil");
            Generator generator = coil.GetComponent<Generator>();
            // The roll at 0.1 s cannot break (chance 0) but raises the chance to 1 for 10.1 s.
            coil.Set("_breakChanceIncrease", 1f);
            // Two powered machines, the minimum, and one generator in range: a chance of 2, so it explodes.
            generator.Set("m_explosionChancePerPoweredObject", 1f).Set("m_interactablesBeforeExplodable", 2);

            // Up to 9.9 s only the first roll has run, at chance 0, so the coil stands with its
            // chance at 1.
            Run(9.9f, 0.1f);
            Assert.False(coil.isBroken);
            Assert.Equal(1f, (float)coil.Get("_breakChance"));
            Assert.False(generator.m_explosion.gameObject.activeSelf);

            // By 10.2 s the roll at 10.1 s has broken it and set off the explosion over the
            // generator's full range, its effect one unit above the coil.
            Run(0.3f, 0.1f);
            Assert.True(coil.isBroken);
            Assert.True(generator.m_explosion.gameObject.activeSelf);
            Assert.Equal(generator.Range, (float)generator.m_explosion.Get("radius"));
            Assert.Equal(coil.transform.position + Vector3.up, GameObject.Find("ExplosionFx(Clone)").transform.position);

            // A later blast hurts the visitors in range again.
            Visitor visitor = Visitors(level)[0];
            // Health pinned at 100 with no tick, so the second blast's damage shows exactly: 100 -
            // 30 = 70.
            visitor.health.Set("_tickRate", Int(0));
            SetStat(visitor.health, 100);
            coil.Repair();
            coil.Set("_breakChance", 1f);
            // Ten more seconds span the next roll, which breaks the repaired coil at chance 1.
            Run(10f, 0.1f);
            Assert.True(coil.isBroken);
            Assert.Equal(70, visitor.health.currentValue);

            // Fewer powered machines than the minimum: it breaks but never explodes.
            generator.Set("m_interactablesBeforeExplodable", 3);
            coil.Repair();
            coil.Set("_breakChance", 1f);
            Run(10f, 0.1f);
            Assert.True(coil.isBroken);
            Assert.Equal(70, visitor.health.currentValue);
        }


        [Fact]
        public void AnAuraChangesTheStatsOfMatchingVisitorsInsideEverySecond()
        {
            Level level = Load();
            // A fourth visitor spawned at 5, 5 joins the three, inside the aura.
            level.Spawn(level.visitorPrefab, new Vector2Int(5, 5));
            Engine.Step(Frame);
            Freeze(level);
            // In the aura's 5 x 5 square: 0, 1 (other arch type) and 3 (other visitor type); 2 is out.
            Visitor[] v = Visitors(level);
            v[1].Set("_archType", Asset<VisitorArchType>("Gamblers"));
            v[3].Set("_visitorType", Asset<VisitorType>("Hermit"));
            Interactable altar = level.Place(level.altar, 4, 5);
            // The aura is limited to pilgrims, so visitor 3, a hermit, does not match.
            altar.GetComponentInChildren<StatAoE>().Set("visitorType", level.pilgrim);
            int[][] before = v.Select(Stats).ToArray();

            // 3.5 s gives three ticks; beside visitor 2, outside the aura, visitor 0 gains 2
            // health and 1 stamina a tick, so 6 and 3.
            Run(3.5f, 0.1f);
            int[][] change = v.Select((x, i) => Minus(Stats(x), before[i])).ToArray();
            Assert.Equal(new[] { 6, 3, 0, 0 }, Minus(change[0], change[2]));
            Assert.Equal(change[2], change[1]);
            Assert.Equal(change[2], change[3]);
        }

        [Fact]
        public void AnExplosionChangesTheStatsOfTheVisitorsInItsRadiusOnceWhenEnabled()
        {
            Level level = Load();
            Freeze(level);
            Visitor[] v = Visitors(level);
            StatExplosion explosion = Placed("GeneratorCoil").GetComponent<Generator>().m_explosion;
            // The explosion is moved onto visitor 0 with radius 1.5, leaving visitor 1 outside.
            explosion.transform.position = v[0].transform.position;
            explosion.SetRadius(1.5f);
            int[] near = Stats(v[0]), far = Stats(v[1]);

            // Enabling applies the hit at once, without a step: -30 health and -10 stamina.
            explosion.gameObject.SetActive(true);
            Assert.Equal(new[] { -30, -10, 0, 0 }, Minus(Stats(v[0]), near));
            Assert.Equal(far, Stats(v[1]));

            near = Stats(v[0]);
            // Over the next 1.5 s both visitors change alike, so the hit is not repeated while it
            // stays enabled.
            Run(1.5f);
            Assert.Equal(Minus(Stats(v[1]), far), Minus(Stats(v[0]), near));

            // Enabled again, it hurts only those then in its radius.
            explosion.transform.position = v[1].transform.position;
            near = Stats(v[0]);
            far = Stats(v[1]);
            // Disabling and enabling again applies the hit once more, now at visitor 1's place
            // only.
            explosion.gameObject.SetActive(false);
            explosion.gameObject.SetActive(true);
            Assert.Equal(near, Stats(v[0]));
            Assert.Equal(new[] { -30, -10, 0, 0 }, Minus(Stats(v[1]), far));
        }


        [Fact]
        public void TaskWeightsGrowWithTheNeedsAndUnusableTasksGetTheSentinel()
        {
            Level level = Load();
            Freeze(level);
            TaskSet needs = Needs(level);
            Task eat = Tasks(needs)[0], sleep = Tasks(needs)[1];
            Task pray = Tasks((TaskSet)level.visitorPrefab.GetComponent<Visitor>().Get("_wants"))[0];
            // Maxima and modifiers of 100 with a fixed random offset of 3, so the weights come out
            // exact.
            TaskWeights weights = new TaskWeights
            {
                maxHealth = 100, maxStamina = 100, maxHunger = 100, health = 50, stamina = 70, hunger = 20,
                healthWeightModifier = 100, staminaWeightModifier = 100, hungerWeightModifier = 100,
                minRandomOffset = 3, maxRandomOffset = 3,
            };

            // Eat: 1 + 0.5 * 100 * 0.5 + 1 * 100 * 0.8 + 3; Sleep: 1 + 1 * 100 * 0.3 + 3.
            Assert.Equal(109f, eat.CalculateTaskWeight(weights), 3);
            Assert.Equal(34f, sleep.CalculateTaskWeight(weights), 3);
            Assert.Equal(109f, needs.GetTask(out Task best, weights), 3);
            Assert.Same(eat, best);
            // No altar is placed, so Pray has nothing to use and gets the sentinel.
            Assert.Equal(Unavailable, pray.CalculateTaskWeight(weights));

            // One broken vending machine leaves eating to the other; both broken block it.
            Interactable vending = Placed("VendingMachine"), spare = level.Place(level.vendingMachine, 7, 3);
            Engine.Step(Frame);
            spare.Break();
            Assert.Equal(109f, eat.CalculateTaskWeight(weights), 3);
            vending.Break();
            Assert.Equal(Unavailable, eat.CalculateTaskWeight(weights));
            Assert.Equal(34f, needs.GetTask(out best, weights), 3);
            Assert.Same(sleep, best);

            // The only bed reserved: no free slot, no need left.
            Placed("Bed").BindActor(Visitors(level)[0]);
            Assert.Equal(Unavailable, sleep.CalculateTaskWeight(weights));
            Assert.Equal(Unavailable, needs.GetTask(out best, weights));
            Assert.Null(best);
        }

        [Fact]
        public void WantsAreDrawnInProportionToTheirWeightAmongTheFeasible()
        {
            Level level = Load();
            Freeze(level);
            Interactable altar = level.Place(level.altar, 4, 7);
            Engine.Step(Frame);
            // Each want is an asset given a chosen set and weight, so the draw depends only on
            // these three.
            Task Want(string name, InteractableRuntimeSet set, float weight) =>
                Asset<Task>(name).Set("set", set).Set("_defaultWeight", Float(weight));
            Task gamble = Want("Gamble", Asset<InteractableRuntimeSet>("Roulettes"), 100f);
            Task pray = Want("Pray", level.altars, 1f), snack = Want("Snack", level.foodMachines, 3f);
            TaskSet wants = Asset<TaskSet>("Wants").Set("tasks", new[] { gamble, pray, snack });

            // Gamble has no roulette, so pray at weight 1 and snack at 3 share the 4000 draws,
            // pray expected at a quarter, 1000, within 880..1120.
            Task[] drawn = Enumerable.Range(0, 4000).Select(_ => wants.GetRandomTask()).ToArray();
            Assert.DoesNotContain(gamble, drawn);
            Assert.InRange(drawn.Count(t => t == pray), 880, 1120);
            Assert.Equal(4000, drawn.Count(t => t == pray || t == snack));

            // Reserving the only food machine makes snack infeasible, so every draw is pray;
            // breaking the altar leaves nothing to draw, and null comes back.
            Placed("VendingMachine").BindActor(Visitors(level)[0]);
            Assert.All(Enumerable.Range(0, 20), _ => Assert.Same(pray, wants.GetRandomTask()));
            altar.Break();
            Assert.Null(wants.GetRandomTask());
        }

        [Fact]
        public void GetInteractablePrefersNearFreeMachinesAndPenalisesRecentUse()
        {
            Level level = Load();
            Freeze(level);
            Visitor visitor = Visitors(level)[0];
            Interactable near = Placed("VendingMachine"), far = level.Place(level.vendingMachine, 6, 6);
            Engine.Step(Frame);
            InteractableRuntimeSet Of(params Interactable[] items)
            {
                InteractableRuntimeSet set = Asset<InteractableRuntimeSet>("Food");
                set.Items.AddRange(items);
                return set;
            }
            Vector3 at = near.interactionAnchor + Vector3.left;
            InteractableRuntimeSet food = Of(near, far).Set("suspendAfterUse", 1f);

            // 1 and 3 away; a pick costs 10 for the next second.
            Assert.Same(near, food.GetInteractable(at, 1f, -5f));
            Assert.Same(far, food.GetInteractable(at, 1f, -5f));
            // Both machines now carry a pick penalty, so near wins again on distance; after 1.1 s
            // the penalties have lapsed and near wins as before.
            Assert.Same(near, food.GetInteractable(at, 1f, -5f));
            Run(1.1f);
            Assert.Same(near, food.GetInteractable(at, 1f, -5f));

            // With near in use and no pick penalties in the new sets, a busy penalty of 5
            // outweighs near's 2 units of distance advantage, while 1 does not.
            near.BindActor(visitor);
            near.Interact(visitor);
            Assert.Same(far, Of(near, far).GetInteractable(at, 1f, -5f));
            Assert.Same(near, Of(near, far).GetInteractable(at, 1f, -1f));

            // An unusable machine scores -10000 but is still handed out when it is the only one.
            far.Break();
            Assert.Same(far, Of(far).GetInteractable(at, 1f, -5f));
        }

        [Fact]
        public void AMachineDropsAQueueHeadThatIsGoneOrTurnedAwaySoTheNextIsServed()
        {
            Level level = Load();
            Freeze(level);
            Visitor[] v = Visitors(level);
            Interactable vending = Placed("VendingMachine");
            ActorQueue queue = (ActorQueue)vending.Get("queue");
            // One slot is handed out per visitor before the frame.
            foreach (Visitor visitor in v)
                vending.GetPositionInQueue();
            Engine.Step(Frame);
            foreach (Visitor visitor in v)
            {
                vending.EnterQueue(visitor);
                // Each is marked as arrived, as if standing at its slot.
                visitor.Set("_hasArrived", true);
            }

            // Within a frame the machine drops the destroyed head, so v[1] heads a queue of 2 and
            // is sent to the anchor.
            Object.DestroyImmediate(v[0].gameObject);
            Engine.Step(Frame);
            Assert.Same(v[1], queue.Head);
            Assert.Equal(2, queue.cnt);
            Assert.Equal(vending.interactionAnchor, Destination(v[1]));

            // Unplaced, the machine refuses v[1] and pops it, so v[2] heads a queue of 1.
            vending.IsPlaced = false;
            vending.BindActor(v[1]);
            Assert.False(vending.Interact(v[1]));
            Assert.Same(v[2], queue.Head);
            Assert.Equal(1, queue.cnt);
        }

        [Fact]
        public void TheQueueHandsOutSlotsAndMovesUpOnPop()
        {
            Level level = Load();
            Freeze(level);
            Visitor[] v = Visitors(level);
            Vector3 anchor = new Vector3(2f, 0f, 3f);
            ActorQueue queue = new ActorQueue(anchor);

            // Each read of Position hands out the next slot one unit to the right: anchor, +1, +2.
            Assert.Equal(new[] { anchor, anchor + Vector3.right, anchor + 2f * Vector3.right }, new[] { queue.Position, queue.Position, queue.Position });
            foreach (Visitor visitor in v)
                queue.Push(visitor);
            Assert.All(v, x => Assert.True(x.InQueue));

            Assert.Same(v[0], queue.Pop());
            Assert.False(v[0].InQueue);
            Assert.Same(v[1], queue.Head);
            // After the pop, each remaining visitor's destination moves up one slot.
            Assert.Equal(new[] { anchor, anchor + Vector3.right }, new[] { Destination(v[1]), Destination(v[2]) });
            // Pop gives no slot back; Flush starts over.
            Assert.Equal(anchor + 3f * Vector3.right, queue.Position);

            queue.Flush();
            Assert.Equal(0, queue.Count);
            Assert.Null(queue.Pop());
            Assert.Equal(anchor, queue.Position);
        }

        /// <summary>
        /// Results 1, 2, 3 (numbers), "a", "b", "c" or false, true, false against a stored 2, "b" or
        /// true: T where the condition is met.
        /// </summary>
        [Theory]
        [InlineData(ConditionTypes.Float, Cmp.Equal, "FTF")]
        [InlineData(ConditionTypes.Float, Cmp.NotEqual, "TFT")]
        [InlineData(ConditionTypes.Float, Cmp.Less, "TFF")]
        [InlineData(ConditionTypes.Float, Cmp.LessOrEqual, "TTF")]
        [InlineData(ConditionTypes.Float, Cmp.Greater, "FFT")]
        [InlineData(ConditionTypes.Float, Cmp.GreaterOrEqual, "FTT")]
        [InlineData(ConditionTypes.Int, Cmp.Equal, "FTF")]
        [InlineData(ConditionTypes.Int, Cmp.NotEqual, "TFT")]
        [InlineData(ConditionTypes.Int, Cmp.Less, "TFF")]
        [InlineData(ConditionTypes.Int, Cmp.LessOrEqual, "TTF")]
        [InlineData(ConditionTypes.Int, Cmp.Greater, "FFT")]
        [InlineData(ConditionTypes.Int, Cmp.GreaterOrEqual, "FTT")]
        [InlineData(ConditionTypes.Bool, Cmp.Equal, "FTF")]
        [InlineData(ConditionTypes.Bool, Cmp.NotEqual, "TFT")]
        [InlineData(ConditionTypes.Bool, Cmp.Greater, "FTF")]
        [InlineData(ConditionTypes.String, Cmp.Equal, "FTF")]
        [InlineData(ConditionTypes.String, Cmp.NotEqual, "TFT")]
        [InlineData(ConditionTypes.String, Cmp.Less, "FTF")]
        [InlineData((ConditionTypes)7, Cmp.Equal, "FFF")]
        public void AConditionComparesTheMethodsResultWithItsValue(ConditionTypes type, Cmp comparison, string expected)
        {
            // Only the field of the condition's own type holds 2, so a mix-up shows.
            Condition condition = new Condition()
                .Set("conditionType", (int)type).Set("comparisionType", (int)comparison)
                .Set("floatValue", type == ConditionTypes.Float ? 2f : 0f)
                .Set("intValue", type == ConditionTypes.Int ? 2 : 0)
                .Set("boolValue", true).Set("stringValue", "b").Set("functionName", type.ToString());
            // Probe n holds n as float and int, the nth letter of "_abc" and true only for n = 2,
            // so the middle probe equals the stored values.
            Probe[] probes = Enumerable.Range(1, 3).Select(n => new Probe { f = n, i = n, s = "_abc"[n].ToString(), b = n == 2 }).ToArray();

            // An undefined type 7 meets no condition, giving FFF.
            Assert.Equal(expected, string.Concat(probes.Select(p => condition.IsMet(p) ? "T" : "F")));
        }

        [Fact]
        public void StatsClampToZeroAndTheirMaximumAndRaiseEventsOnRealChanges()
        {
            // Start 50 with no offset, a maximum of 100 and a tick of -30.
            Stat stat = new Stat { onStatChange = new UnityEvent(), onStatZero = new UnityEvent() }
                .Set("_startValue", Int(50)).Set("_minStartOffset", Int(0)).Set("_maxStartOffset", Int(0))
                .Set("_maxValue", Int(100)).Set("_tickRate", Int(-30));
            int changes = 0, zeros = 0;
            stat.onStatChange.AddListener(() => changes++);
            stat.onStatZero.AddListener(() => zeros++);
            stat.Init();

            // 50 + 80 clamps to 100 with one change event, +5 at the maximum raises nothing, ticks
            // go 100 to 70, then 10 to 0 with one zero event, a tick at 0 raises nothing, and +20
            // gives 20.
            var steps = new (Action step, int value, int changes, int zeros)[]
            {
                (() => stat.ApplyChange(80), 100, 1, 0),
                (() => stat.ApplyChange(5), 100, 1, 0),
                (stat.Tick, 70, 2, 0),
                (() => stat.ApplyChange(-60), 10, 3, 0),
                (stat.Tick, 0, 4, 1),
                (stat.Tick, 0, 4, 1),
                (() => stat.ApplyChange(20), 20, 5, 1),
            };
            foreach (var s in steps)
            {
                s.step();
                Assert.Equal((s.value, s.changes, s.zeros), (stat.currentValue, changes, zeros));
            }
        }
    }
}
