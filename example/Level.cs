/*
 * Builds a whole playable level from code and returns it with every part wired. Load creates the
 * Prefabs root first, then the shared assets, the grid, the machine and actor templates, the
 * managers, the camera and the UI, and only then activates the scene roots. The order matters:
 * assets come before templates because templates store the sets and currencies, templates come
 * before managers and UI because those point at them, and activation comes after all the fields
 * are set. After activation, Load places four starting machines on room tiles and spawns three
 * pilgrims and a handyman. CreateGrid and ActivateGrid are public and static, and take everything
 * they use as parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmelix.Actors;
using Selmelix.AI;
using Selmelix.AI.StateMachines;
using Selmelix.Construction;
using Selmelix.Events;
using Selmelix.Fx;
using Selmelix.Grid;
using Selmelix.Input;
using Selmelix.Interactables;
using Selmelix.PlayerTask;
using Selmelix.Sets;
using Selmelix.UI;
using FenvaVia;
using Selmelix.Utilities;
using Selmelix.Variables;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using static Example.Loader;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// The game scene as a saved level holds it, built the way Unity loads it: prefabs under an
    /// inactive Prefabs object, scene objects inactive while their fields are set, then activated.
    /// </summary>
    public class Level
    {
        /// <summary>
        /// With RoomFirst 3 and RoomLast 8, the room is a 6 by 6 block of 36 tiles inside the 12 by
        /// 12 grid. That leaves a three-tile band of Wall tiles on each side: rows and columns 0 to
        /// 2 and 9 to 11.
        /// </summary>
        public const int Rows = 12, Columns = 12;
        /// <summary>The dug room: rows and columns 3 to 8.</summary>
        public const int RoomFirst = 3, RoomLast = 8;

        /// <summary>
        /// Root of every template made here. Templates are parented under it and only copies are
        /// instantiated. Load never activates it.
        /// </summary>
        public GameObject prefabs;
        /// <summary>
        /// Every tile's RegisterTile is given this set, whether the tile is Room or Wall, and each
        /// actor's roomTiles field points at it as well.
        /// </summary>
        public TileRuntimeSet roomTiles;
        public GridContainer grid;
        /// <summary>
        /// Money starts at 1000 and rating at 0. Machines, actors, construction, the visitor
        /// spawner, progression and cheats all share these two objects.
        /// </summary>
        public CurrencyVariable money, rating;
        /// <summary>
        /// InputHandler receives both, UI first. UIPanel reads uiContexts, while both construction
        /// tools, ConstructionManager and the camera scripts read worldContexts.
        /// </summary>
        public ActiveContextsRuntimeSet uiContexts, worldContexts;
        /// <summary>
        /// Every machine gets this set as brokenInteractables, and it is the set that the
        /// handyman's only task, Repair, draws from.
        /// </summary>
        public InteractableRuntimeSet brokenMachines;
        /// <summary>
        /// Filled through each machine's RegisterBuildable and handed to Progression.
        /// </summary>
        public BuildableRuntimeSet buildables;

        /// <summary>
        /// Together with cameraRig, flyCamera, ui, eventSystem and game, these are the roots that
        /// Load switches on in one pass.
        /// </summary>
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

        public VisitorRuntimeSet visitors;
        public StaffRuntimeSet staff;
        /// <summary>
        /// Each machine template registers into one of these through RegisterInteractable. Both the
        /// entrance and the staff entrance use entrances, which is the set VisitorSpawner is given.
        /// </summary>
        public InteractableRuntimeSet foodMachines, beds, generators, entrances, altars;
        public VisitorArchType pilgrims;
        public VisitorType pilgrim;

        /// <summary>
        /// Templates under prefabs. Place and Spawn make copies of them, and the build list offers
        /// them to the player.
        /// </summary>
        public GameObject vendingMachine, bed, generator, entrance, staffEntrance, altar;
        public GameObject visitorPrefab, handymanPrefab;

        public SelectionHandling selection;
        public UIBuildModeList buildList;
        public MenuButton menuButton;
        public Progression progression;
        public Tutorial tutorial;
        public Text tutorialText, taskHeader;
        /// <summary>
        /// mainMenu is the only root that Load does not activate. escapeMenu and pauseOverlay live
        /// under ui and are switched off explicitly.
        /// </summary>
        public GameObject game, mainMenu, escapeMenu, pauseOverlay;
        public Cheating cheating;
        public Camera flyCamera;
        public TimeManager timeManager;
        public SceneLoader sceneLoader;
        /// <summary>
        /// Starts at 50 on the 0 to 100 scale that CreateBar gives the fill, so the bar begins half
        /// full.
        /// </summary>
        public FloatVariable barValue;

        /// <summary>Builds and activates the level.</summary>
        public static Level Load()
        {
            Level level = new Level();
            // Created first because Currency, the machine and actor templates, and the grid's
            // floor and wall pieces are all parented under it.
            level.prefabs = Create("Prefabs");
            // Must run before CreateGrid, which hands roomTiles to every tile. It must also run
            // before the templates, which store the sets, currencies and the pilgrim types.
            level.CreateAssets();
            // The lambda marks rows and columns 3 to 8 inclusive as Room. For example, (3,8) is
            // Room, while (2,5) and (9,9) are Wall.
            level.grid = CreateGrid(level.prefabs.transform, level.roomTiles, Rows, Columns,
                (row, column) => row >= RoomFirst && row <= RoomLast && column >= RoomFirst && column <= RoomLast);
            level.CreateMachines();
            // CreateActors must precede CreateManagers, whose VisitorSpawner stores visitorPrefab.
            level.CreateActors();
            // Managers must exist before the UI: CreateSelectionViews adds to managers, and the
            // build menu uses construction and interactableConstruction.
            level.CreateManagers();
            // mainCamera must exist before CreateUI, where Cheating stores it as ingamecamera.
            level.CreateCamera();
            level.CreateUI();

            // The grid is switched on and its tiles are laid out before managers, camera and UI
            // become active.
            ActivateGrid(level.grid);
            // flyCamera's object is activated, but its Camera component stays disabled from
            // CreateGameControls. mainMenu is left out of this list.
            foreach (GameObject go in new[] { level.managers, level.selectionBox, level.placementIndicator, level.cameraRig,
                level.flyCamera.gameObject, level.ui, level.eventSystem.gameObject, level.game })
                go.SetActive(true);

            // All four positions lie inside the 3 to 8 room. The entrance is at (3,5) on the
            // room's first row, the vending machine at (6,4), the bed at (6,7) and the generator
            // at (8,5) on the last row.
            level.Place(level.entrance, RoomFirst, 5);
            level.Place(level.vendingMachine, 6, 4);
            level.Place(level.bed, 6, 7);
            level.Place(level.generator, 8, 5);
            // The pilgrims stand on (4,4), (4,6) and (5,8), and the handyman stands on (8,8), the
            // room's far corner.
            foreach (Vector2Int tile in new[] { new Vector2Int(4, 4), new Vector2Int(4, 6), new Vector2Int(5, 8) })
                level.Spawn(level.visitorPrefab, tile);
            level.Spawn(level.handymanPrefab, new Vector2Int(RoomLast, RoomLast));
            return level;
        }

        /// <summary>Places a machine on a tile as a saved level holds it: on the tile, its footprint occupied.</summary>
        public Interactable Place(GameObject prefab, int row, int column)
        {
            // Only the copy is changed below; the template under Prefabs keeps its fields and is
            // never attached to a tile.
            GameObject go = Object.Instantiate(prefab);
            Interactable machine = go.GetComponent<Interactable>();
            Tile tile = grid.GetTile(new Vector2Int(row, column));
            tile.PlaceObject(go);
            // The footprint rectangle runs from the anchor minus UpperLeftCornerArray to the
            // anchor plus LowerRightCornerArray. Every tile in it points at the same instance, so
            // a machine covering several tiles marks all of them as occupied.
            foreach (Tile t in grid.GetTilesInRectangle(tile.GridPosition - machine.UpperLeftCornerArray, tile.GridPosition + machine.LowerRightCornerArray))
                t.SetObjectReference(go);
            // Set last, once the anchor tile and the whole footprint hold the instance.
            machine.IsPlaced = true;
            return machine;
        }

        /// <summary>
        /// Instantiates at the tile's world position with no rotation. Unlike Place, no tile
        /// records the object. T may be a GameObject or a component; for a component, Unity returns
        /// the matching component on the copy.
        /// </summary>
        public T Spawn<T>(T prefab, Vector2Int tile) where T : Object
        {
            return Object.Instantiate(prefab, grid.GetTile(tile).transform.position, Quaternion.identity);
        }

        /// <summary>
        /// pilgrims is created before pilgrim, whose archType field points at it.
        /// </summary>
        private void CreateAssets()
        {
            roomTiles = Asset<TileRuntimeSet>("Room Tiles");
            // Currency parents its popup template under prefabs, so Load must create prefabs
            // before CreateAssets runs.
            money = Currency("Money", 1000);
            rating = Currency("Rating", 0);
            uiContexts = Asset<ActiveContextsRuntimeSet>("UI Contexts");
            worldContexts = Asset<ActiveContextsRuntimeSet>("World Contexts");
            brokenMachines = Asset<InteractableRuntimeSet>("Broken Machines");
            buildables = Asset<BuildableRuntimeSet>("Buildables");
            visitors = Asset<VisitorRuntimeSet>("Visitors");
            staff = Asset<StaffRuntimeSet>("Staff");
            foodMachines = Asset<InteractableRuntimeSet>("Food Machines");
            beds = Asset<InteractableRuntimeSet>("Beds");
            generators = Asset<InteractableRuntimeSet>("Generators");
            entrances = Asset<InteractableRuntimeSet>("Entrances");
            altars = Asset<InteractableRuntimeSet>("Altars");
            pilgrims = Asset<VisitorArchType>("Pilgrims");
            pilgrim = Asset<VisitorType>("Pilgrim").Set("archType", pilgrims);
        }

        /// <summary>
        /// Creates a popup template with an Amount Text child to use as particleOnChange. Both
        /// _value and startValue get the given number, and each currency gets its own pair of
        /// events named after it, for example Money Changed and Money Zero.
        /// </summary>
        private CurrencyVariable Currency(string name, int value)
        {
            GameObject popup = Create(name + "Popup", prefabs.transform);
            Create("Amount", popup.transform, typeof(Text));
            return Asset<CurrencyVariable>(name).Set("_value", value).Set("startValue", value)
                .Set("valueChangeEvent", Asset<GameEvent>(name + " Changed")).Set("valueZeroEvent", Asset<GameEvent>(name + " Zero"))
                .Set("positiveColorValue", Color.green).Set("negativeColorValue", Color.red)
                .Set("particleOnChange", popup);
        }

        /// <summary>
        /// A machine prefab with the machine state machine: Free takes the head of the queue, InUse
        /// runs the interaction and completes it.
        /// </summary>
        private Interactable MachinePrefab(string name, InteractableRuntimeSet set, int cost, int power, bool requiresPower, int[] dimensions)
        {
            // Every machine carries both register components: one puts it into its category set,
            // the other into buildables.
            GameObject go = Create(name, prefabs.transform, typeof(Interactable), typeof(RegisterInteractable),
                typeof(RegisterBuildable), typeof(BoxCollider));
            // A box 2 units tall centred at height 1, so it spans from the machine's origin up to
            // height 2.
            go.GetComponent<BoxCollider>().Set("m_Center", new Vector3(0f, 1f, 0f)).Set("m_Size", new Vector3(1f, 2f, 1f));
            go.GetComponent<RegisterInteractable>().Set("_set", set);
            go.GetComponent<RegisterBuildable>().Set("_set", buildables);

            Interactable machine = go.GetComponent<Interactable>();
            // Both icons sit at height 2.5, just above the 2-unit collider. They start inactive
            // below.
            GameObject powerIcon = Create("PowerIcon", go.transform, typeof(Hovering)).At(0f, 2.5f, 0f);
            GameObject repairIcon = Create("RepairIcon", go.transform, typeof(Hovering)).At(0f, 2.5f, 0f);
            // Both icons share the same motion: vertical speed 2, vertical amount 0.25 and
            // rotation speed 90.
            foreach (Hovering hovering in new[] { powerIcon.GetComponent<Hovering>(), repairIcon.GetComponent<Hovering>() })
                hovering.Set("verticalMovementSpeed", Float(2f)).Set("verticalAmount", Float(0.25f)).Set("rotationMovementSpeed", Float(90f));
            powerIcon.SetActive(false);
            repairIcon.SetActive(false);

            machine.Dimensions = dimensions;
            // The smoke template sits under prefabs, not under the machine, so it stays out of
            // each placed copy's hierarchy.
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
            return machine;
        }

        private void CreateMachines()
        {
            // Arguments are the category set, cost, power use, whether power is required, and a
            // four-number Dimensions array. Only the vending machine (cost 100, power 2) and the
            // bed (150, power 1) require power, and only the bed's Dimensions are not all zero.
            vendingMachine = MachinePrefab("VendingMachine", foodMachines, 100, 2, true, new[] { 0, 0, 0, 0 })
                .Set("hungerOnStart", Int(10)).Set("hungerOnExit", Int(40)).Set("healthOnExit", Int(20))
                .Set("costOnUsage", Int(15)).Set("ratingOnUsage", Int(10)).gameObject;
            bed = MachinePrefab("Bed", beds, 150, 1, true, new[] { 0, 1, 0, 0 })
                .Set("staminaOnExit", Int(60)).Set("costOnUsage", Int(20)).Set("ratingOnUsage", Int(10)).gameObject;
            // Neither entrance can break. The Entrance component and its Door child are added only
            // to the main entrance, so the staff entrance has no door.
            entrance = MachinePrefab("Entrance", entrances, 200, 0, false, new[] { 0, 0, 0, 0 }).Set("_canBeBroken", false).gameObject;
            Entrance door = entrance.AddComponent<Entrance>().Set("timeToRotate", 1f).Set("timeToStartClose", 2f);
            door.rotatingObject = Create("Door", entrance.transform);
            // The door starts turned 180 degrees about the vertical axis. Entrance rotates it over
            // 1 second and starts closing after 2.
            door.rotatingObject.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            staffEntrance = MachinePrefab("StaffEntrance", entrances, 250, 0, false, new[] { 0, 0, 0, 0 }).Set("_canBeBroken", false).gameObject;

            altar = MachinePrefab("Altar", altars, 300, 0, false, new[] { 0, 0, 0, 0 })
                .Set("healthOnExit", Int(10)).Set("ratingOnUsage", Int(25)).gameObject;
            // A 5 by 2 by 5 trigger box on the altar. Its StatAoE has health 2, stamina 1 and
            // pilgrims as visitorArchType.
            GameObject aura = Create("Aura", altar.transform, typeof(BoxCollider), typeof(StatAoE));
            aura.GetComponent<BoxCollider>().Set("m_Size", new Vector3(5f, 2f, 5f)).Set("m_IsTrigger", true);
            aura.GetComponent<StatAoE>().Set("healthAoE", Int(2)).Set("staminaAoE", Int(1)).Set("visitorArchType", pilgrims);

            // The coil goes through MachinePrefab like the others, so it joins generators and
            // buildables and gets the machine state machine before the Generator and LineRenderer
            // are added.
            Interactable coil = MachinePrefab("GeneratorCoil", generators, 400, 0, false, new[] { 0, 0, 0, 0 });
            generator = coil.gameObject;
            coil.Set("_breakChanceIncrease", 0.1f);
            Generator power = generator.AddComponent<Generator>();
            generator.AddComponent<LineRenderer>();
            // The explosion child starts inactive. It carries health -30 and stamina -10, and
            // Generator holds it as m_explosion.
            GameObject explosion = Create("Explosion", generator.transform, typeof(StatExplosion));
            explosion.SetActive(false);
            explosion.GetComponent<StatExplosion>().Set("healthAoE", Int(-30)).Set("staminaAoE", Int(-10));
            power.m_explosion = explosion.GetComponent<StatExplosion>();
            // The range disc and explosion effect are separate templates under prefabs. The four
            // materials are plain cyan for powered and plain gray for unpowered.
            power.rangePrefab = Create("RangeDisc", prefabs.transform, typeof(MeshFilter), typeof(MeshRenderer));
            power.explosionPrefab = Create("ExplosionFx", prefabs.transform);
            power.poweredMaterial = PlainMaterial("Powered", Color.cyan);
            power.unpoweredMaterial = PlainMaterial("Unpowered", Color.gray);
            power.rangePoweredMaterial = PlainMaterial("RangePowered", Color.cyan);
            power.rangeUnpoweredMaterial = PlainMaterial("RangeUnpowered", Color.gray);
            // Range 6, break timer 10, and an explosion chance of 0.25 per powered object.
            power.Set("m_range", 6f).Set("m_breakTimer", 10f).Set("m_explosionChancePerPoweredObject", 0.25f);
        }

        /// <summary>
        /// Builds a Task that targets machines in set, with a default weight of 1, distance
        /// modifier 1, in-use penalty -5, and the given health, stamina and hunger weight
        /// modifiers. Eat uses health 0.5 and hunger 1, Sleep uses stamina 1, and Pray and Repair
        /// use all zeros.
        /// </summary>
        private static Task Need(string name, InteractableRuntimeSet set, float health, float stamina, float hunger)
        {
            return Asset<Task>(name).Set("set", set).Set("_defaultWeight", Float(1f))
                .Set("_healthWeightModifier", Float(health)).Set("_staminaWeightModifier", Float(stamina))
                .Set("_hungerWeightModifier", Float(hunger)).Set("distanceModifier", Float(1f)).Set("inUsePenalty", Float(-5f));
        }

        /// <summary>
        /// Sets a stat's start value and per-tick change. The -5 to 5 start offsets and the maximum
        /// of 100 are the same for every stat built here.
        /// </summary>
        private static Stat Stat(Stat stat, int start, int tick)
        {
            return stat.Set("_startValue", Int(start)).Set("_minStartOffset", Int(-5)).Set("_maxStartOffset", Int(5))
                .Set("_maxValue", Int(100)).Set("_tickRate", Int(tick));
        }

        /// <summary>
        /// An actor prefab with its agent, animator, collider, world canvas and state machine. Visitors
        /// also leave when their time is up.
        /// </summary>
        private T ActorPrefab<T>(string name, TaskSet needs, TaskSet wants) where T : Actor
        {
            // This flag decides which register component is added, which set it fills, whether
            // every state also gets the leave transition, and whether the Leave and Home states
            // exist.
            bool visitor = typeof(T) == typeof(Visitor);
            GameObject go = Create(name, prefabs.transform, typeof(T), typeof(NavMeshAgent), typeof(Animator), typeof(BoxCollider));
            // The cast to object gives both branches of the conditional one type, since the two
            // set types share none here.
            go.AddComponent(visitor ? typeof(RegisterVisitor) : typeof(RegisterStaff)).Set("_set", visitor ? (object)visitors : staff);
            // The agent has a stopping distance of 0.3 and is disabled on the template.
            go.GetComponent<NavMeshAgent>().Set("m_StoppingDistance", 0.3f).enabled = false;
            // A 0.6 by 1.8 by 0.6 box centred at 0.9, so it spans from the feet to a height of
            // 1.8.
            go.GetComponent<BoxCollider>().Set("m_Center", new Vector3(0f, 0.9f, 0f)).Set("m_Size", new Vector3(0.6f, 1.8f, 0.6f));

            GameObject canvas = Create("WorldCanvas", go.transform);
            Image bar = Create("RadialBar", canvas.transform, typeof(Image)).GetComponent<Image>();
            // The world canvas and its radial bar start inactive.
            canvas.SetActive(false);

            T actor = go.GetComponent<T>();
            actor.Set("_needs", needs).Set("_wants", wants)
                .Set("wantsThreshold", Float(20f)).Set("distanceModifier", Float(1f)).Set("inUsePenalty", Float(-5f))
                .Set("galacticRatingReference", rating).Set("ratingChangeOnDeath", -20)
                .Set("visitorWorldCanvas", canvas).Set("radialProgressionBar", bar)
                .Set("deathParticle", Create("DeathParticle", prefabs.transform))
                .Set("roomTiles", roomTiles).Set("randomPosSuspendTime", 8f);

            // Leaving puts this single Transition at the front of each of the first five states'
            // lists when the actor is a visitor. Staff states keep only the transitions they are
            // given.
            Transition leave = To(5, null, Is("IsReadyToLeave"));
            Transition[] Leaving(params Transition[] transitions) => visitor ? new[] { leave }.Concat(transitions).ToArray() : transitions;
            // The first five states exist for every actor. Leave and Home are added only for
            // visitors, giving them seven states.
            var states = new List<State>
            {
                State("Idle", null, new UnityAction[] { actor.Idle, actor.DecreaseIdleTime },
                    Leaving(To(1, null, Is("HasTask")), To(4, null, Is("CanGoToRandomPos")))),
                State("Walk", new UnityAction[] { actor.SetTaskAsDestination }, new UnityAction[] { actor.UpdateNavMeshAgent },
                    Leaving(To(2, null, Is("HasArrivedAtTask")))),
                State("Queue", new UnityAction[] { actor.EnterQueue }, new UnityAction[] { actor.UpdateQueuePosition },
                    Leaving(To(3, null, Is("IsInQueue", false)), To(0, null, Is("HasTask", false)))),
                State("Interact", new UnityAction[] { actor.InteractWithGoal }, null,
                    Leaving(To(0, null, Is("HasTask", false)))),
                State("Wander", new UnityAction[] { actor.RandomPoint }, new UnityAction[] { actor.UpdateNavMeshAgent },
                    Leaving(To(0, null, Is("HasArrivedAtTask")))),
            };
            if (visitor)
            {
                states.Add(State("Leave", new UnityAction[] { actor.GoHome }, new UnityAction[] { actor.UpdateNavMeshAgent },
                    To(6, null, Is("HasArrivedAtTask"))));
                // Home gets Dissapear and has no transitions.
                states.Add(State("Home", new UnityAction[] { actor.Dissapear }, null));
            }
            actor.Set("_stateMachine", Machine(states.ToArray()));
            return actor;
        }

        private void CreateActors()
        {
            // Pilgrim needs are Eat from foodMachines and Sleep from beds. Their only want is Pray
            // at altars.
            TaskSet needs = Asset<TaskSet>("Pilgrim Needs").Set("tasks", new[]
            {
                Need("Eat", foodMachines, 0.5f, 0f, 1f),
                Need("Sleep", beds, 0f, 1f, 0f),
            });
            TaskSet wants = Asset<TaskSet>("Pilgrim Wants").Set("tasks", new[] { Need("Pray", altars, 0f, 0f, 0f) });

            Visitor visitor = ActorPrefab<Visitor>("Pilgrim", needs, wants);
            visitorPrefab = visitor.gameObject;
            // Hunger and sleep icons are children of the pilgrim template and start inactive.
            GameObject hungerIcon = Create("HungerIcon", visitorPrefab.transform);
            GameObject sleepIcon = Create("SleepIcon", visitorPrefab.transform);
            hungerIcon.SetActive(false);
            sleepIcon.SetActive(false);
            visitor.Set("_archType", pilgrims).Set("_visitorType", pilgrim)
                .Set("_minRandomWeightOffset", Float(-5f)).Set("_maxRandomWeightOffset", Float(5f))
                .Set("hungerIcon", hungerIcon).Set("sleepIcon", sleepIcon);
            // Pilgrim stats start at health 80, stamina 70, hunger 60 and time 90. Hunger changes
            // by -2 per tick and the others by -1.
            Stat(visitor.health, 80, -1);
            Stat(visitor.stamina, 70, -1);
            Stat(visitor.hunger, 60, -2);
            Stat(visitor.time, 90, -1);
            // Recorded as a persistent listener on the template's health.onStatZero, so it is part
            // of the serialized event. UnityEditor is editor-only, so this code runs only in the
            // editor.
            UnityEditor.Events.UnityEventTools.AddPersistentListener(visitor.health.onStatZero, visitor.Die);

            // The handyman uses one TaskSet for both needs and wants. Its only task, Repair, draws
            // from brokenMachines.
            TaskSet repairs = Asset<TaskSet>("Handyman Tasks").Set("tasks", new[] { Need("Repair", brokenMachines, 0f, 0f, 0f) });
            // The handyman is charged 5 per second, taken from money.
            handymanPrefab = ActorPrefab<Staff>("Handyman", repairs, repairs).Set("currencyCostPerSecond", 5).Set("currency", money).gameObject;
        }

        private void CreateManagers()
        {
            managers = Create("Managers", null, typeof(InputHandler), typeof(ConstructionManager),
                typeof(WallConstruction), typeof(InteractableConstruction), typeof(VisitorSpawner));
            // Spawn interval thresholds: 15 at rating 0, 10 at rating 50 and 6 at rating 150. The
            // list is ordered by ascending rating.
            managers.GetComponent<VisitorSpawner>().Set("rating", rating).Set("entrances", entrances).Set("visitorPrefab", visitorPrefab)
                .Set("ratingStuff", new[]
                {
                    new RatingStuff { ratingValue = 0f, spawnInterval = 15f },
                    new RatingStuff { ratingValue = 50f, spawnInterval = 10f },
                    new RatingStuff { ratingValue = 150f, spawnInterval = 6f },
                });
            managers.GetComponent<InputHandler>().Set("activeContexts", new[] { uiContexts, worldContexts });

            // Construction starts in None mode.
            construction = managers.GetComponent<ConstructionManager>()
                .Set("inputSet", worldContexts).Set("_playerMoney", money).Set("_mode", ConstructionModes.None);

            // A root-level box whose renderer starts disabled. WallConstruction uses its transform
            // as _selectionBox, and mining costs 10 per tile.
            selectionBox = Create("SelectionBox", null, typeof(MeshFilter), typeof(MeshRenderer));
            selectionBox.GetComponent<MeshRenderer>().enabled = false;
            wallConstruction = managers.GetComponent<WallConstruction>()
                .Set("inputSet", worldContexts).Set("_selectionBox", selectionBox.transform)
                .Set("tileMineCost", Asset<IntVariable>("Tile Mine Cost").Set("_value", 10));
            // Both construction tools start disabled, and nothing in this code enables them. The
            // wall button and the build button call SwitchModeToWall and SwitchModeToInteractables
            // on ConstructionManager.
            wallConstruction.enabled = false;

            // Plain green and red materials for placements that are valid and invalid.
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
            // The fly camera carries the same tag but starts with its Camera disabled.
            cameraObject.tag = "MainCamera";
            cameraObject.transform.localRotation = Quaternion.Euler(65f, 0f, 0f);
            mainCamera = cameraObject.GetComponent<Camera>();
            // Zoom speed 0.5 and target field of view 47.5.
            cameraObject.GetComponent<Zoom>().Set("zoomSpeed", 0.5f).Set("targetFOV", 47.5f);

            // The camera moves at speed 10 and takes world input, as does CameraZoom.
            cameraRig.GetComponent<CameraMovement>().Set("inputSet", worldContexts).Set("_camera", mainCamera).Set("_movementSpeed", 10f);
            cameraRig.GetComponent<CameraZoom>().Set("inputSet", worldContexts);
        }

        private void CreateUI()
        {
            ui = Create("UI", null, typeof(UIPanel));
            uiPanel = ui.GetComponent<UIPanel>().Set("inputSet", uiContexts);
            eventSystem = Create("EventSystem", null, typeof(EventSystem)).GetComponent<EventSystem>();
            // The selection views need managers. The build menu must come before
            // CreateGameControls, which gives buildList to Cheating.
            CreateSelectionViews();
            CreateBuildMenu();
            CreateProgression();
            CreateGameControls();
            CreateBar();
        }

        /// <summary>A bar that follows a variable: a filled image running through a gradient, and a slider.</summary>
        private void CreateBar()
        {
            barValue = Asset<FloatVariable>("Bar Value").Set("_value", 50f);
            GameObject bar = Create("Bar", ui.transform, typeof(Image), typeof(ImageFillSetter), typeof(ColorChangeOverTime));
            ImageFillSetter fill = bar.GetComponent<ImageFillSetter>();
            fill.Image = bar.GetComponent<Image>();
            // With UseConstant false, the reference reads barValue. The same asset drives the
            // slider below, so both show one value.
            fill.Variable = new FloatReference { UseConstant = false, Variable = barValue };
            fill.Min = Float(0f);
            fill.Max = Float(100f);
            ColorChangeOverTime colors = bar.GetComponent<ColorChangeOverTime>();
            colors.image = fill.Image;
            // The fill colour runs from white to red with a switch frequency of 2.
            colors.fadingColor.colorKeys = new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.red, 1f) };
            colors.switchFrequency = 2f;
            SliderSetter slider = Create("BarSlider", ui.transform, typeof(Slider), typeof(SliderSetter)).GetComponent<SliderSetter>();
            slider.Slider = slider.GetComponent<Slider>();
            slider.Variable = barValue;
        }

        /// <summary>
        /// Adds each action as a persistent listener in the order given. With no actions, the
        /// button gets no listeners.
        /// </summary>
        private Button UIButton(string name, Transform parent, params UnityAction[] onClick)
        {
            Button button = Element<Button>(name, parent);
            foreach (UnityAction call in onClick)
                UnityEditor.Events.UnityEventTools.AddPersistentListener(button.onClick, call);
            return button;
        }

        /// <summary>
        /// The build menu: a button that pops it in and out and picks the Interactable tool, and the
        /// list of buildables, of which the generator, staff entrance and altar start locked.
        /// </summary>
        private void CreateBuildMenu()
        {
            // The entry template under prefabs holds a Button and the Text and Image fields that
            // BuildableReferences exposes. Its Locked child is stored as lockedOverlay.
            GameObject entry = Create("BuildEntry", prefabs.transform, typeof(BuildableReferences), typeof(Button));
            BuildableReferences references = entry.GetComponent<BuildableReferences>();
            references.nameText = Element<Text>("Name", entry.transform);
            references.descriptionText = Element<Text>("Description", entry.transform);
            references.moneyValue = Element<Text>("Money", entry.transform);
            references.powerValue = Element<Text>("Power", entry.transform);
            references.icon = Element<Image>("Icon", entry.transform);
            references.lockedOverlay = Create("Locked", entry.transform);

            Transform menu = Create("BuildMenu", ui.transform).transform;
            GameObject panel = Create("BuildPanel", menu, typeof(MenuPop), typeof(UIBuildModeList), typeof(Scalable));
            panel.GetComponent<Scalable>().menuPop = panel.GetComponent<MenuPop>();
            // name comes from the template object. Because Sprite has no public constructor, the
            // icon is created through Activator with non-public constructors allowed, so each
            // entry holds a Sprite object.
            BuildableInfo Info(GameObject prefab, string description, bool locked) => new BuildableInfo
            {
                name = prefab.name, description = description, prefab = prefab, locked = locked,
                icon = (Sprite)Activator.CreateInstance(typeof(Sprite), true),
            };
            // The three locked entries sit at positions 3, 4 and 5 of this array: generator, staff
            // entrance and altar. These are the same numbers CreateProgression passes to
            // EnableBuildable.
            buildList = panel.GetComponent<UIBuildModeList>()
                .Set("entryPrefab", references)
                .Set("interactableConstruction", interactableConstruction)
                .Set("buildables", new[]
                {
                    Info(entrance, "Lets pilgrims in.", false),
                    Info(vendingMachine, "Feeds visitors.", false),
                    Info(bed, "Lets visitors sleep.", false),
                    Info(generator, "Powers machines in its range.", true),
                    Info(staffEntrance, "Brings a handyman.", true),
                    Info(altar, "A place to pray.", true),
                });

            // MenuButton gets the panel's MenuPop. Its Button is added afterwards, and a click
            // calls SwitchModeToInteractables.
            menuButton = Create("BuildButton", ui.transform, typeof(MenuButton)).GetComponent<MenuButton>();
            menuButton.menuPop = panel.GetComponent<MenuPop>();
            menuButton.gameObject.AddComponent<Button>();
            UnityEditor.Events.UnityEventTools.AddPersistentListener(menuButton.GetComponent<Button>().onClick, construction.SwitchModeToInteractables);
            UIButton("WallButton", ui.transform, construction.SwitchModeToWall);
        }

        private PlayerTask Goal(Transform list, EventType type, bool shown)
        {
            // The EventType name is used for both the object and its label. The checkmark starts
            // hidden, and shown decides whether the whole row starts visible. onEnter and
            // onCompletion are new events for CreateProgression to wire.
            GameObject element = Create(type.ToString(), list);
            Element<Text>("Text", element.transform).text = type.ToString();
            Create("Checkmark", element.transform).SetActive(false);
            element.SetActive(shown);
            return new PlayerTask { whichEvent = type, taskElementGameobject = element, onEnter = Event(), onCompletion = Event() };
        }

        /// <summary>The task list with its events wired to the tutorial and the build menu, and the tutorial pop-up.</summary>
        private void CreateProgression()
        {
            Transform popUp = Create("TutorialPopUp", ui.transform).transform;
            tutorialText = Element<Text>("Text", popUp);
            tutorial = Create("Tutorial", ui.transform, typeof(Tutorial)).GetComponent<Tutorial>()
                .Set("textField", tutorialText);
            tutorial.t = popUp.gameObject;
            // The tutorial pop-up is given 6 seconds as disableAfterSeconds.
            tutorial.disableAfterSeconds = 6f;

            Transform list = Create("Tasks", ui.transform).transform;
            // Four goals start shown: entrance, basic needs, generator and concurrent visitors.
            // The handyman goal, both rating goals and the altar goal start hidden.
            PlayerTask entranceGoal = Goal(list, EventType.BuildEntrance, true);
            PlayerTask needsGoal = Goal(list, EventType.BuildBasicNeeds, true);
            PlayerTask generatorGoal = Goal(list, EventType.BuildGenerator, true);
            PlayerTask handymanGoal = Goal(list, EventType.HireHandyman, false);
            PlayerTask gamblerGoal = Goal(list, EventType.RatingForGambler, false);
            PlayerTask scientistGoal = Goal(list, EventType.RatingForScientists, false);
            PlayerTask visitorsGoal = Goal(list, EventType.ConcurrentVisitors, true);
            PlayerTask altarGoal = Goal(list, EventType.BuildAltar, false);

            // taskHeader is assigned inside the argument, so the Header Text is created under the
            // task list as Progression is given it.
            progression = Create("Progression", ui.transform, typeof(Progression)).GetComponent<Progression>()
                .Set("taskHeaderText", taskHeader = Element<Text>("Header", list))
                .Set("money", money).Set("rating", rating).Set("builables", buildables).Set("visitors", visitors)
                .Set("buildableUI", buildList);
            progression.secondsToTaskHide = Float(3f);
            // The order here is the order of the Goal calls above. The Wire calls below refer to
            // the goal variables, not to positions in this array.
            progression.tasks = new[] { entranceGoal, needsGoal, generatorGoal, handymanGoal, gamblerGoal, scientistGoal, visitorsGoal, altarGoal };

            // AddIntPersistentListener stores the integer with the listener, so each call passes
            // its own fixed argument.
            void Wire(UnityEvent unityEvent, UnityAction<int> call, int argument) =>
                UnityEditor.Events.UnityEventTools.AddIntPersistentListener(unityEvent, call, argument);
            // Tutorial texts used: 0 after the entrance, 1 after the generator, 2 when the
            // handyman goal is entered, and 4 and 5 after the two rating goals. No wiring here
            // passes 3.
            Wire(entranceGoal.onCompletion, tutorial.ShowText, 0);
            // Finishing basic needs unlocks the generator at position 3. Entering the handyman
            // goal unlocks 4, the staff entrance, and entering the altar goal unlocks 5, the
            // altar.
            Wire(needsGoal.onCompletion, progression.EnableBuildable, 3);
            Wire(generatorGoal.onCompletion, tutorial.ShowText, 1);
            Wire(handymanGoal.onEnter, tutorial.ShowText, 2);
            Wire(handymanGoal.onEnter, progression.EnableBuildable, 4);
            Wire(gamblerGoal.onCompletion, tutorial.ShowText, 4);
            Wire(scientistGoal.onCompletion, tutorial.ShowText, 5);
            Wire(altarGoal.onEnter, progression.EnableBuildable, 5);
        }

        /// <summary>Cheats, the escape menu, time controls, the scene loader and its main menu.</summary>
        private void CreateGameControls()
        {
            // A root-level camera tagged MainCamera. Its Camera is disabled, so the rig's camera
            // is the one enabled after Load.
            flyCamera = Create("FlyCamera", null, typeof(Camera)).GetComponent<Camera>();
            flyCamera.tag = "MainCamera";
            flyCamera.enabled = false;
            game = Create("Game", null, typeof(Cheating), typeof(Escape), typeof(TimeManager), typeof(SceneLoader));

            cheating = game.GetComponent<Cheating>();
            cheating.rating = rating;
            cheating.money = money;
            // F1 and F2 go with the money and rating fields, F3 with the camera swap between
            // flycamera and ingamecamera, and F4 with unlocking buildables.
            cheating.moneyKey = KeyCode.F1;
            cheating.ratingKey = KeyCode.F2;
            cheating.toggleCamera = KeyCode.F3;
            cheating.unlockAllBuildables = KeyCode.F4;
            cheating.UI = ui;
            cheating.flycamera = flyCamera;
            cheating.ingamecamera = mainCamera;
            cheating.buildModeList = buildList;

            timeManager = game.GetComponent<TimeManager>();
            // The pause overlay sits under ui and starts inactive. TimeManager holds it, and the
            // Pause, Play and Fast buttons call its Pause, Resume and Fast.
            pauseOverlay = Create("PauseOverlay", ui.transform);
            pauseOverlay.SetActive(false);
            timeManager.pauseOverlay = pauseOverlay;
            UIButton("PauseButton", ui.transform, timeManager.Pause);
            UIButton("PlayButton", ui.transform, timeManager.Resume);
            UIButton("FastButton", ui.transform, timeManager.Fast);

            sceneLoader = game.GetComponent<SceneLoader>();
            // A root with no parent, outside ui. Load never activates it, and SceneLoader holds it
            // as mainmenuUI, with ui as ingameUI.
            mainMenu = Create("MainMenu");
            UIButton("NewGameButton", mainMenu.transform, sceneLoader.StartNewGame);
            UIButton("ExitButton", mainMenu.transform, sceneLoader.ExitGame);
            sceneLoader.Set("ingameUI", ui).Set("mainmenuUI", mainMenu);

            // The escape menu sits under ui and starts inactive. Escape is given the Escape key
            // and this menu, and its one button calls LoadMainMenu.
            escapeMenu = Create("EscapeMenu", ui.transform);
            UIButton("MainMenuButton", escapeMenu.transform, sceneLoader.LoadMainMenu);
            escapeMenu.SetActive(false);
            game.GetComponent<Escape>().Set("escapeKey", KeyCode.Escape).Set("escapeMenu", escapeMenu);
        }

        private static T Element<T>(string name, Transform parent) where T : Component
        {
            return Create(name, parent, typeof(T)).GetComponent<T>();
        }

        /// <summary>SelectionHandling on Managers with its visitor and building views.</summary>
        private void CreateSelectionViews()
        {
            // Added to managers, so CreateManagers must have run first. The visitor and building
            // views sit under ui and start inactive.
            selection = managers.AddComponent<SelectionHandling>();
            Transform visitorView = Create("VisitorView", ui.transform).transform;
            Transform buildingView = Create("BuildingView", ui.transform).transform;
            selection.selectedVisitorView = visitorView.gameObject;
            selection.selectedInteractableView = buildingView.gameObject;
            selection.visitorNameText = Element<Text>("Name", visitorView);
            selection.visitorTimeText = Element<Text>("Time", visitorView);
            selection.visitorTypeText = Element<Text>("Type", visitorView);
            selection.visitorHungerBarBg = Element<Image>("HungerBarBg", visitorView);
            // Each bar is a child of its background image. The visitor bar gradient runs from red
            // to green.
            selection.visitorHungerBar = Element<Image>("HungerBar", selection.visitorHungerBarBg.transform);
            selection.visitorSleepBarBg = Element<Image>("SleepBarBg", visitorView);
            selection.visitorSleepBar = Element<Image>("SleepBar", selection.visitorSleepBarBg.transform);
            selection.buildableNameText = Element<Text>("Name", buildingView);
            selection.buildableBrokenText = Element<Text>("Broken", buildingView);
            selection.buildablePowerText = Element<Text>("Power", buildingView);
            selection.buildableSellButton = Element<Button>("SellButton", buildingView);
            selection.visitorBarGradient.colorKeys = new[] { new GradientColorKey(Color.red, 0f), new GradientColorKey(Color.green, 1f) };
            // Both views are offset 40 units upward on y.
            selection.visitorViewPositionOffset = new Vector3(0f, 40f, 0f);
            selection.buildableViewPositionOffset = new Vector3(0f, 40f, 0f);
            visitorView.gameObject.SetActive(false);
            buildingView.gameObject.SetActive(false);
        }

        /// <summary>
        /// A grid of inactive tiles with their containers, Wall unless isRoom says Room, and its
        /// prefabs (floor and one wall piece per WallType) under prefabRoot.
        /// </summary>
        public static GridContainer CreateGrid(Transform prefabRoot, TileRuntimeSet roomTiles, int rows, int columns, Func<int, int, bool> isRoom)
        {
            // The array length is the count of WallType values, and slot i is named after
            // (WallType)i. Slots therefore match enum values only when those values run from 0
            // without gaps.
            WallPrefabSet wallSet = Asset<WallPrefabSet>("Wall Set");
            wallSet.prefabs = new GameObject[Enum.GetValues(typeof(WallType)).Length];
            for (int i = 0; i < wallSet.prefabs.Length; i++)
                wallSet.prefabs[i] = Create("Wall_" + (WallType)i, prefabRoot, typeof(MeshFilter), typeof(MeshRenderer));

            GridContainer grid = Create("Grid", null, typeof(GridContainer)).GetComponent<GridContainer>();
            grid.floorPrefab = Create("Floor", prefabRoot, typeof(MeshFilter), typeof(MeshRenderer));
            grid.wallPrefabs = wallSet;
            grid.Rows = rows;
            grid.Columns = columns;
            // Tiles are stored row-major at row * columns + column. In a 12-column grid, tile
            // (3,5) sits at index 41.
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
                    // Container holds the Wall, Floor and Objects children. The tile keeps a
                    // reference to each of them.
                    tile.m_container = Create("Container", go.transform);
                    tile.m_wallContainer = Create("Wall", tile.m_container.transform);
                    tile.m_floorContainer = Create("Floor", tile.m_container.transform);
                    tile.m_objectContainer = Create("Objects", tile.m_container.transform);
                    go.GetComponent<RegisterTile>().Set("_set", roomTiles);
                    // The tile's position comes from GridContainer for its (row, column).
                    go.transform.position = grid.GetLocalPositionFromTileIndex(tile.GridPosition);
                    grid.Tiles[row * columns + column] = tile;
                }
            }

            // A second pass, because a tile's later neighbours in the array do not exist yet while
            // the first loop is still running.
            foreach (Tile tile in grid.Tiles)
                tile.AdjacentTiles = grid.GetAdjacentTiles(tile);

            return grid;
        }

        /// <summary>Activates the grid and lays each tile's floor, wall piece and buildable state.</summary>
        public static void ActivateGrid(GridContainer grid)
        {
            // The grid is activated first. Then, for each tile, the buildable state is updated
            // before the floor is replaced and the model is rebuilt.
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
