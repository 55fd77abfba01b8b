/*
 * Drives the game's UI through the player loop, using a simulated pointer, simulated keys and the
 * UI event system. The areas covered are selection views, selling, the build menu, task
 * progression, tutorial messages, cheat keys, the escape menu, time controls, scene buttons and
 * several small animated components. Most tests load the level, step frames with Engine.Step, Run
 * or RunTo, and then read UI state. The helpers at the end turn world targets into screen clicks
 * and point the event system at UI objects. The Tutorial.death flag and the random seed are set
 * before each test so results do not depend on earlier tests.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using FenvaVia;
using Selmelix.Actors;
using Selmelix.Fx;
using Selmelix.Grid;
using Selmelix.Input;
using Selmelix.Interactables;
using Selmelix.PlayerTask;
using Selmelix.UI;
using Selmelix.Utilities;
using Selmelix.Variables;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Example.Loader;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>
    /// The selection views, build menu, progression, tutorial, cheats and menus, played through the
    /// player loop with the simulated pointer and keys.
    /// </summary>
    public class UITests : EngineTest, System.IDisposable
    {
        /// <summary>
        /// The default frame time, 1/30 s, which matches the base class helpers.
        /// </summary>
        private const float Frame = 1f / 30f;
        /// <summary>
        /// The selection views are expected at the screen projection of the point one unit above
        /// the target, moved up by this many pixels.
        /// </summary>
        private static readonly Vector3 ViewOffset = new Vector3(0f, 40f, 0f);

        public UITests()
        {
            // Tutorial.death is static. A test that kills a visitor would otherwise stop the death
            // message from appearing in later tests.
            Tutorial.death = false;
            // A fixed seed makes anything Unity's Random drives repeat the same way in every run.
            Random.InitState(7);
        }

        /// <summary>
        /// Because the class lists System.IDisposable again, disposal through the interface reaches
        /// this method, which clears the flag and then runs the base reset.
        /// </summary>
        void System.IDisposable.Dispose()
        {
            Tutorial.death = false;
            Dispose();
        }

        // --- 12. Selection

        [Fact]
        public void ClickOnVisitorShowsItsViewFollowingIt()
        {
            Level level = Level.Load();
            SelectionHandling selection = level.selection;
            Engine.Step(Frame);
            Visitor visitor = level.visitors.Items[0];

            ClickOn(level, visitor);

            Assert.Same(visitor, selection.selectedVisitor);
            Assert.True(selection.selectedVisitorView.activeSelf);
            Assert.False(selection.selectedInteractableView.activeSelf);
            Assert.Equal(visitor.GetName(), selection.visitorNameText.text);
            Assert.Equal(visitor.time.currentValue + " seconds", selection.visitorTimeText.text);
            Assert.Equal("Pilgrim", selection.visitorTypeText.text);
            // Bar fills are stat values divided by 100; for example, a hunger of 50 gives a fill
            // of 0.5 and a background halfway from red to green.
            float hunger = visitor.hunger.currentValue / 100f, sleep = visitor.stamina.currentValue / 100f;
            Assert.Equal(hunger, selection.visitorHungerBar.fillAmount, 4);
            Assert.Equal(sleep, selection.visitorSleepBar.fillAmount, 4);
            Assert.Equal(Color.Lerp(Color.red, Color.green, hunger), selection.visitorHungerBarBg.color);
            Assert.Equal(Color.Lerp(Color.red, Color.green, sleep), selection.visitorSleepBarBg.color);

            Vector3 shown = selection.selectedVisitorView.transform.position;
            visitor.transform.position += new Vector3(2f, 0f, 1f);
            Engine.Step(Frame);
            // After the visitor moves, one frame is enough for the view to follow its new
            // projected position.
            Vector3 expected = level.mainCamera.WorldToScreenPoint(visitor.transform.position + Vector3.up) + ViewOffset;
            Near(expected, selection.selectedVisitorView.transform.position, 0.01f);
            Assert.NotEqual(shown, expected);
        }

        [Fact]
        public void ClickOnMachineShowsBuildingViewUiClicksKeepItAndEmptyClickClosesIt()
        {
            Level level = Level.Load();
            SelectionHandling selection = level.selection;
            Engine.Step(Frame);
            Interactable vending = Placed("VendingMachine"), entrance = Placed("Entrance");

            ClickOn(level, vending);
            Assert.Same(vending, selection.selectedInteractable);
            Assert.Null(selection.selectedVisitor);
            Assert.True(selection.selectedInteractableView.activeSelf);
            Assert.False(selection.selectedVisitorView.activeSelf);
            // With the generator coil intact and the machine unbroken, the texts read "Perfect"
            // and "Powered", both in green.
            Assert.Equal(("VendingMachine", "Perfect", "Powered"), BuildingTexts(selection));
            Assert.Equal((Color.green, Color.green), (selection.buildableBrokenText.color, selection.buildablePowerText.color));
            Near(level.mainCamera.WorldToScreenPoint(vending.transform.position + Vector3.up) + ViewOffset,
                selection.selectedInteractableView.transform.position, 0.01f);

            // Breaking the generator coil is what turns the vending machine's power text to "Not
            // Powered"; breaking the machine itself gives "Needs Repair".
            Placed("GeneratorCoil").Break();
            vending.Break();
            Engine.Step(Frame);
            Assert.Equal(("VendingMachine", "Needs Repair", "Not Powered"), BuildingTexts(selection));
            Assert.Equal((Color.red, Color.red), (selection.buildableBrokenText.color, selection.buildablePowerText.color));

            // While the pointer is over a UI element, a world click is ignored and the current
            // selection stays.
            level.eventSystem.PointAt(level.menuButton.gameObject);
            ClickOn(level, entrance);
            Assert.Same(vending, selection.selectedInteractable);
            Assert.True(selection.selectedInteractableView.activeSelf);
            // Clearing the pointer lets the next world click select the entrance.
            level.eventSystem.PointAt(null);

            ClickOn(level, entrance);
            // The entrance needs no power, so its power text reads "Not Required" in white.
            Assert.Equal(("Entrance", "Perfect", "Not Required"), BuildingTexts(selection));
            Assert.Equal(Color.white, selection.buildablePowerText.color);

            // A click at this screen point hits nothing selectable, which clears the selection and
            // hides both views.
            LeftClick(new Vector3(960f, 1075f, 0f));
            Assert.Null(selection.selectedObject);
            Assert.Null(selection.selectedInteractable);
            Assert.False(selection.selectedInteractableView.activeSelf);
            Assert.False(selection.selectedVisitorView.activeSelf);
        }

        [Fact]
        public void SellButtonSellsTheSelectedMachineOnce()
        {
            Level level = Level.Load();
            SelectionHandling selection = level.selection;
            Engine.Step(Frame);
            Interactable vending = Placed("VendingMachine");
            ClickOn(level, vending);
            int money = level.money.value;

            // Selling the vending machine adds 100, the cost its build menu entry shows, and
            // clears the selection.
            ClickUI(level, selection.buildableSellButton.gameObject);
            Assert.Equal(money + 100, level.money.value);
            Assert.Null(selection.selectedInteractable);
            Assert.False(selection.selectedInteractableView.activeSelf);

            // The machine is gone after the next frame, and a second invoke of the sell button
            // with nothing selected leaves the money unchanged.
            Engine.Step(Frame);
            Assert.False(vending);
            selection.buildableSellButton.onClick.Invoke();
            Assert.Equal(money + 100, level.money.value);
        }

        [Fact]
        public void SellButtonSellsOnlyTheLatestSelection()
        {
            Level level = Level.Load();
            Engine.Step(Frame);
            Interactable vending = Placed("VendingMachine"), bed = Placed("Bed");
            ClickOn(level, vending);
            // The second click replaces the first selection, so only the bed is sold: +150, its
            // listed cost.
            ClickOn(level, bed);
            int money = level.money.value;

            ClickUI(level, level.selection.buildableSellButton.gameObject);
            Engine.Step(Frame);

            Assert.Equal(money + 150, level.money.value);
            Assert.False(bed);
            Assert.True(vending);
        }

        // --- 13. Build menu

        [Fact]
        public void BuildMenuEntriesShowBuildablesAndStartPlacingAnUnlockedOne()
        {
            Level level = Level.Load();
            // The entry data is read straight from the list's buildables field so descriptions and
            // icons can be compared.
            var infos = (BuildableInfo[])level.buildList.Get("buildables");
            string[] names = { "Entrance", "VendingMachine", "Bed", "GeneratorCoil", "StaffEntrance", "Altar" };
            int[] costs = { 200, 100, 150, 400, 250, 300 }, power = { 0, 2, 1, 0, 0, 0 };

            Assert.Equal(names.Length, level.buildList.transform.childCount);
            for (int i = 0; i < names.Length; i++)
            {
                BuildableReferences entry = Entry(level, i);
                // Entries appear in the list's child order, and those from index 3 on start with
                // their locked overlay shown.
                Assert.Equal((names[i], infos[i].description, costs[i].ToString(), power[i].ToString(), i >= 3),
                    (entry.nameText.text, entry.descriptionText.text, entry.moneyValue.text, entry.powerValue.text, entry.lockedOverlay.activeSelf));
                Assert.Same(infos[i].icon, entry.icon.sprite);
            }

            ClickUI(level, level.menuButton.gameObject);
            // The menu must be opened first; clicking unlocked entry 1 then starts placing a
            // VendingMachine clone.
            ClickUI(level, Entry(level, 1).gameObject);
            Assert.Equal("VendingMachine(Clone)", level.interactableConstruction.InteractableBeingBuilt.name);
        }

        [Fact]
        public void LockedEntryDoesNothingUntilUnlocked()
        {
            Level level = Level.Load();
            ClickUI(level, level.menuButton.gameObject);

            // A click on a locked entry starts no construction.
            ClickUI(level, Entry(level, 4).gameObject);
            Assert.Null(level.interactableConstruction.InteractableBeingBuilt);

            // UnlockButton affects only the given index: entry 4 opens while entry 5 stays locked.
            level.buildList.UnlockButton(4);
            Assert.False(Entry(level, 4).lockedOverlay.activeSelf);
            Assert.True(Entry(level, 5).lockedOverlay.activeSelf);
            ClickUI(level, Entry(level, 4).gameObject);
            Assert.Equal("StaffEntrance(Clone)", level.interactableConstruction.InteractableBeingBuilt.name);

            level.buildList.UnlockAll();
            Assert.All(Enumerable.Range(0, 6), i => Assert.False(Entry(level, i).lockedOverlay.activeSelf));
            ClickUI(level, Entry(level, 5).gameObject);
            Assert.Equal("Altar(Clone)", level.interactableConstruction.InteractableBeingBuilt.name);
        }

        // --- 14. Progression

        [Fact]
        public void ProgressionCompletesBuiltTasksUnlocksAndHidesThem()
        {
            Level level = Level.Load();
            PlayerTask[] tasks = level.progression.tasks;
            int completions = 0;
            tasks[0].onCompletion.AddListener(() => completions++);

            // The machines placed in the level complete the first three of eight tasks within the
            // first frames, so the header reads 3/8.
            Run(0.1f);
            Assert.Equal("Tasks (3/8)", level.taskHeader.text);
            for (int i = 0; i < 3; i++)
            {
                Assert.True(tasks[i].isCompleted);
                Assert.True(Checkmark(tasks[i]).activeSelf);
                Assert.True(tasks[i].taskElementGameobject.activeSelf);
            }
            // Task 3 starts hidden, while task 7 is visible but not yet checked.
            Assert.False(tasks[3].taskElementGameobject.activeSelf);
            Assert.True(tasks[7].taskElementGameobject.activeSelf);
            Assert.False(Checkmark(tasks[7]).activeSelf);
            // After loading, entry 4 is the only one still locked.
            Assert.Equal(new[] { false, false, false, false, true, false },
                Enumerable.Range(0, 6).Select(i => Entry(level, i).lockedOverlay.activeSelf));

            // A completed task stays listed until some time after 2.9 s and is hidden by 3.2 s;
            // its completion event fires only once, and the header count does not change.
            RunTo(2.9f);
            Assert.True(tasks[0].taskElementGameobject.activeSelf);
            RunTo(3.2f);
            Assert.All(tasks.Take(3), t => Assert.False(t.taskElementGameobject.activeSelf));
            Assert.True(tasks[7].taskElementGameobject.activeSelf);
            Assert.Equal(1, completions);
            Assert.Equal("Tasks (3/8)", level.taskHeader.text);
        }

        /// <summary>
        /// Each case gives the task's event type, whether it starts hidden, an action that must not
        /// complete it, an action that reveals it (null for visible tasks) and the completing
        /// action. For example, the gambler task is revealed at a rating of 150 and completed at
        /// 151.
        /// </summary>
        public static IEnumerable<object[]> TaskConditions()
        {
            object[] Case(EventType type, bool hidden, System.Action<Level> before, System.Action<Level> reveal, System.Action<Level> complete)
                => new object[] { type, hidden, before, reveal, complete };

            yield return Case(EventType.BuildEntrance, false, l => Put(l, l.staffEntrance), null, l => Put(l, l.entrance));
            yield return Case(EventType.BuildBasicNeeds, false, l => Put(l, l.vendingMachine), null, l => Put(l, l.bed));
            yield return Case(EventType.BuildGenerator, false, l => Put(l, l.altar), null, l => Put(l, l.generator));
            // The handyman task appears once any machine is broken and is completed by placing a
            // staff entrance.
            yield return Case(EventType.HireHandyman, true, l => Put(l, l.vendingMachine),
                l => Object.FindObjectOfType<Interactable>().Break(), l => Put(l, l.staffEntrance));
            yield return Case(EventType.RatingForGambler, true, l => Rate(l, 50), l => Rate(l, 150), l => Rate(l, 151));
            yield return Case(EventType.RatingForScientists, true, l => Rate(l, 150), l => Rate(l, 200), l => Rate(l, 201));
            yield return Case(EventType.BuildAltar, true, l => Crowd(l, 2), l => Crowd(l, 3), l => Put(l, l.altar));
            yield return Case(EventType.ConcurrentVisitors, false, l => Crowd(l, 19), null, l => Crowd(l, 20));
        }

        [Theory]
        [MemberData(nameof(TaskConditions))]
        public void TaskRevealsAndCompletesOnItsCondition(EventType type, bool hidden,
            System.Action<Level> before, System.Action<Level> reveal, System.Action<Level> complete)
        {
            // Placed machines and visitors are removed first, so only the case's own actions can
            // meet a condition.
            Level level = EmptyLevel();
            PlayerTask task = level.progression.tasks.Single(t => t.whichEvent == type);
            int entered = 0, completed = 0;
            task.onEnter.AddListener(() => entered++);
            task.onCompletion.AddListener(() => completed++);

            before(level);
            Run(0.1f);
            Assert.Equal(!hidden, task.taskElementGameobject.activeSelf);
            Assert.False(task.isCompleted);

            if (reveal != null)
            {
                reveal(level);
                Run(0.1f);
                Assert.True(task.taskElementGameobject.activeSelf);
                Assert.False(task.isCompleted);
            }

            complete(level);
            Run(0.1f);
            Assert.True(task.isCompleted);
            Assert.True(Checkmark(task).activeSelf);
            // onEnter fires once, and only for tasks that start hidden, when they are revealed;
            // onCompletion fires exactly once.
            Assert.Equal((hidden ? 1 : 0, 1), (entered, completed));
        }

        // --- 15. Tutorial

        [Fact]
        public void TutorialShowsTextThenHidesItAfterItsDelay()
        {
            Level level = Level.Load();
            level.tutorial.disableAfterSeconds = 2f;

            // The opening message is up after the first frames.
            Run(0.1f);
            Assert.True(level.tutorial.t.activeSelf);
            Assert.StartsWith("Visitors give you positive rating", level.tutorialText.text);

            // A newer message stays its full time after the older one's is over.
            RunTo(1f);
            level.tutorial.ShowText(0);
            // Shown again at 1 s with a 2 s delay, the message should end near 3 s, so it is still
            // up at 2.95 s and gone by 3.1 s.
            RunTo(2.95f);
            Assert.True(level.tutorial.t.activeSelf);
            RunTo(3.1f);
            Assert.False(level.tutorial.t.activeSelf);
        }

        [Fact]
        public void DeathShowsTheDeathMessageOnlyOnce()
        {
            Level level = Level.Load();
            level.tutorial.disableAfterSeconds = 1f;
            Engine.Step(Frame);

            // The first death shows the skull message right away.
            level.visitors.Items[0].Die();
            Engine.Step(Frame);
            Assert.True(level.tutorial.t.activeSelf);
            Assert.StartsWith("The skull symbols", level.tutorialText.text);

            RunTo(1.5f);
            Assert.False(level.tutorial.t.activeSelf);
            // After the message has timed out, a second death must not show it again.
            level.visitors.Items[0].Die();
            Run(0.5f);
            Assert.False(level.tutorial.t.activeSelf);
        }

        // --- 16. Cheats

        [Fact]
        public void CheatKeysAddMoneyAndRatingToggleTheFlyCameraAndUnlock()
        {
            Level level = Level.Load();
            Engine.Step(Frame);
            int money = level.money.value, rating = level.rating.value;

            // Each Press holds the key for one frame: F1 adds 100000 money and F2 adds 1000
            // rating.
            Press(KeyCode.F1);
            Assert.Equal(money + 100000, level.money.value);
            Press(KeyCode.F2);
            Assert.Equal(rating + 1000, level.rating.value);

            RunTo(2.1f);
            // F3 switches to the fly camera at the main camera's position and rotation and hides
            // the UI; a second press reverses all of it.
            Press(KeyCode.F3);
            Assert.True(level.flyCamera.enabled);
            Assert.False(level.mainCamera.enabled);
            Assert.Same(level.flyCamera, Camera.current);
            Near(level.mainCamera.transform.position, level.flyCamera.transform.position, 0.01f);
            Assert.True(Quaternion.Angle(level.mainCamera.transform.rotation, level.flyCamera.transform.rotation) < 0.1f);
            Assert.False(level.ui.activeSelf);

            Press(KeyCode.F3);
            Assert.False(level.flyCamera.enabled);
            Assert.True(level.mainCamera.enabled);
            Assert.Same(level.mainCamera, Camera.current);
            Assert.True(level.ui.activeSelf);

            // F4 unlocks every build entry and leaves the build panel's parent active.
            Press(KeyCode.F4);
            Assert.All(Enumerable.Range(0, 6), i => Assert.False(Entry(level, i).lockedOverlay.activeSelf));
            Assert.True(level.buildList.transform.parent.gameObject.activeSelf);
        }

        // --- 17. Escape

        [Fact]
        public void EscapeKeyTogglesTheEscapeMenu()
        {
            Level level = Level.Load();

            // Each Escape press flips the escape menu's visibility.
            Press(KeyCode.Escape);
            Assert.True(level.escapeMenu.activeSelf);
            Press(KeyCode.Escape);
            Assert.False(level.escapeMenu.activeSelf);
        }

        // --- 18. Time

        [Fact]
        public void TimeButtonsPauseResumeAndSpeedUp()
        {
            Level level = Level.Load();
            TimeManager time = level.timeManager;
            Engine.Step(Frame);
            float started = Time.time, startedUnscaled = Time.unscaledTime;

            // Pause sets the time scale to 0 and shows the overlay. Over one second, Time.time
            // stays still while unscaled time keeps counting.
            ClickUI(level, level.ui.transform.Find("PauseButton").gameObject);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(level.pauseOverlay.activeSelf);
            float paused = Time.time;
            Run(1f);
            Assert.Equal(paused, Time.time);
            // timePassed follows scaled time and timePassedUnscaled follows real time.
            Assert.Equal(paused - started, time.timePassed, 4);
            Assert.Equal(Time.unscaledTime - startedUnscaled, time.timePassedUnscaled, 4);
            Assert.True(time.timePassedUnscaled > 1f);

            // Fast sets the scale to 5, so a 0.5 s step moves Time.time forward by 0.5 × 5 = 2.5
            // s.
            ClickUI(level, level.ui.transform.Find("FastButton").gameObject);
            Assert.Equal(5f, Time.timeScale);
            Assert.False(level.pauseOverlay.activeSelf);
            Engine.Step(0.5f);
            Assert.Equal(paused + 2.5f, Time.time, 4);

            ClickUI(level, level.ui.transform.Find("PauseButton").gameObject);
            ClickUI(level, level.ui.transform.Find("PlayButton").gameObject);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(level.pauseOverlay.activeSelf);

            // 125.7 s is 2 × 60 + 5 with the fraction dropped, giving "2m 5s"; under a minute,
            // only seconds are shown.
            Assert.Equal("2m 5s", time.formatTime(125.7f));
            Assert.Equal("42s", time.formatTime(42f));
        }

        // --- 19. Scenes

        [Fact]
        public void SceneButtonsSwitchTheUiRootsLoadScenesAndQuit()
        {
            Level level = Level.Load();
            Engine.Step(Frame);
            Press(KeyCode.Escape);

            // The main menu button shows the main menu, hides the game UI and requests build index
            // 0. New game does the reverse and requests index 1.
            ClickUI(level, level.escapeMenu.transform.Find("MainMenuButton").gameObject);
            Assert.Equal((true, false, 0), (level.mainMenu.activeSelf, level.ui.activeSelf, SceneManager.requestedBuildIndex));

            ClickUI(level, level.mainMenu.transform.Find("ExitButton").gameObject);
            Assert.True(Application.quitRequested);

            ClickUI(level, level.mainMenu.transform.Find("NewGameButton").gameObject);
            Assert.Equal((false, true, 1), (level.mainMenu.activeSelf, level.ui.activeSelf, SceneManager.requestedBuildIndex));
        }

        // --- 20. Menus and bars

        [Fact]
        public void MenuButtonPopsThePanelInAndOutByTheWidthOfItsChildren()
        {
            Level level = Level.Load();
            MenuPop pop = level.menuButton.menuPop;
            Vector3 closed = pop.transform.localPosition;
            // The width is the panel's six children at 100 each, plus 40.
            Assert.Equal(6 * 100f + 40f, pop.menuWidth);

            ClickUI(level, level.menuButton.gameObject);
            Run(1f);
            // Once open, the panel sits 640 units to the right of its closed position; a second
            // click slides it back.
            Near(closed + new Vector3(640f, 0f, 0f), pop.transform.localPosition, 0.01f);
            ClickUI(level, level.menuButton.gameObject);
            Run(1f);
            Near(closed, pop.transform.localPosition, 0.01f);

            // A MenuPop with no children gets a width of 0 when activated, replacing the preset
            // 99, so the width is recomputed rather than kept.
            GameObject empty = Create("EmptyMenu", null, typeof(MenuPop), typeof(Scalable));
            empty.GetComponent<Scalable>().menuPop = empty.GetComponent<MenuPop>();
            empty.GetComponent<MenuPop>().menuWidth = 99f;
            empty.SetActive(true);
            Assert.Equal(0f, empty.GetComponent<MenuPop>().menuWidth);
        }

        [Fact]
        public void BarsFollowTimeAndTheirVariable()
        {
            GameObject go = Create("Bar", null, typeof(Image), typeof(Slider), typeof(ColorChangeOverTime),
                typeof(ImageFillSetter), typeof(SliderSetter));
            Image image = go.GetComponent<Image>();
            FloatVariable health = Asset<FloatVariable>("Health").Set("_value", 50f);
            ColorChangeOverTime colour = go.GetComponent<ColorChangeOverTime>();
            colour.image = image;
            colour.switchFrequency = 2f;
            // The colour fades along a black-to-white gradient, so the red channel alone shows
            // where the fade is.
            colour.fadingColor.colorKeys = new[] { new GradientColorKey(Color.black, 0f), new GradientColorKey(Color.white, 1f) };
            ImageFillSetter fill = go.GetComponent<ImageFillSetter>();
            fill.Image = image;
            fill.Min = Float(0f);
            fill.Max = Float(200f);
            fill.Variable = new FloatReference { UseConstant = false, Variable = health };
            SliderSetter slider = go.GetComponent<SliderSetter>();
            slider.Slider = go.GetComponent<Slider>();
            slider.Variable = health;
            go.SetActive(true);

            Engine.Step(1.5f);
            // The fill is (50 - 0) / (200 - 0) = 0.25, and the slider shows the raw value, 50.
            Assert.Equal((0.75f, 0.25f, 50f), (image.color.r, image.fillAmount, slider.Slider.value));

            health.Set("_value", 300f);
            Engine.Step(2f);
            // A value of 300 lies above the maximum of 200, so the fill clamps at 1 while the
            // slider shows 300.
            Assert.Equal((0.25f, 1f, 300f), (image.color.r, image.fillAmount, slider.Slider.value));
        }

        // --- 21. Entrance

        [Fact]
        public void EntranceOpensForAVisitorClosesLaterAndToggles()
        {
            GameObject go = Create("Entrance", null, typeof(Entrance));
            // The door takes 1 s to rotate and begins closing 2 s after it opens.
            Entrance entrance = go.GetComponent<Entrance>().Set("timeToRotate", 1f).Set("timeToStartClose", 2f);
            entrance.rotatingObject = Create("Door", go.transform);
            go.SetActive(true);
            Engine.Step(0.125f);

            entrance.OpenForVisitor();
            // Frames are 0.125 s here; each checkpoint compares the door's full local rotation
            // with a rotation about y only.
            RunTo(0.5f, 0.125f);
            DoorAt(entrance, 90f);
            RunTo(1.5f, 0.125f);
            DoorAt(entrance, 0f);
            RunTo(3.5f, 0.125f);
            DoorAt(entrance, 180f);

            // Toggle moves the door between the closed and open angles without waiting for a
            // visitor.
            entrance.Toggle();
            RunTo(5f, 0.125f);
            DoorAt(entrance, 0f);
            entrance.Toggle();
            RunTo(6.5f, 0.125f);
            DoorAt(entrance, 180f);
        }

        // --- 22. Hovering

        [Fact]
        public void HoveringBobsAndSpinsAboutItsStart()
        {
            // The crystal starts at (1, 2, 3); its position and rotation are checked against that
            // start.
            GameObject go = Create("Crystal", null, typeof(Hovering)).At(1f, 2f, 3f);
            go.GetComponent<Hovering>().Set("verticalMovementSpeed", Float(Mathf.PI))
                .Set("verticalAmount", Float(2f)).Set("rotationMovementSpeed", Float(90f));
            go.SetActive(true);

            Engine.Step(0.5f);
            Near(new Vector3(1f, 1f, 3f), go.transform.localPosition, 0.01f);
            // Spinning at 90 degrees per second gives 45 degrees after 0.5 s and 90 degrees after
            // 1 s.
            Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 45f, 0f), go.transform.localRotation) < 0.1f);
            Engine.Step(0.5f);
            Near(new Vector3(1f, -1f, 3f), go.transform.localPosition, 0.01f);
            Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 90f, 0f), go.transform.localRotation) < 0.1f);
        }

        // --- Helpers

        private static void RunTo(float time, float frameTime = Frame)
        {
            // Steps frames until scaled time reaches the target, so it can overshoot by up to one
            // frame and does nothing if the time has already passed.
            while (Time.time < time)
                Engine.Step(frameTime);
        }

        private static void LeftClick(Vector3 screenPoint)
        {
            // The pointer is moved before the button goes down, so both frames of the press use
            // this position.
            Input.mousePosition = screenPoint;
            Press(KeyCode.Mouse0);
        }

        private static void ClickOn(Level level, Component target)
        {
            // Aims one unit above the target's pivot, the same point the selection views are
            // expected to follow.
            LeftClick(level.mainCamera.WorldToScreenPoint(target.transform.position + Vector3.up));
        }

        private static void ClickUI(Level level, GameObject target)
        {
            // The pointer is cleared after the click so later world clicks are not taken as clicks
            // on this UI object.
            level.eventSystem.PointAt(target);
            level.eventSystem.Click();
            level.eventSystem.PointAt(null);
        }

        private static (string, string, string) BuildingTexts(SelectionHandling s)
        {
            return (s.buildableNameText.text, s.buildableBrokenText.text, s.buildablePowerText.text);
        }

        private static BuildableReferences Entry(Level level, int i)
        {
            // The entry index is the child order under the build list.
            return level.buildList.transform.GetChild(i).GetComponent<BuildableReferences>();
        }

        private static GameObject Checkmark(PlayerTask task)
        {
            // The checkmark is looked up by the name of its child under the task's UI element.
            return task.taskElementGameobject.transform.Find("Checkmark").gameObject;
        }

        /// <summary>The level without its placed machines and visitors.</summary>
        private static Level EmptyLevel()
        {
            // Both collections are copied to arrays first, so destroying objects does not touch
            // the sequence being looped over.
            Level level = Level.Load();
            foreach (Interactable machine in Interactable.s_Interactables.ToArray())
                Object.DestroyImmediate(machine.gameObject);
            foreach (Visitor visitor in level.visitors.Items.ToArray())
                Object.DestroyImmediate(visitor.gameObject);
            return level;
        }

        private static void Put(Level level, GameObject prefab)
        {
            // Places the prefab on the first unoccupied room tile; First throws if no such tile is
            // left.
            Tile free = level.grid.Tiles.First(t => t.Type == TileType.Room && !t.IsOccupied);
            level.Place(prefab, free.GridPosition.x, free.GridPosition.y);
        }

        private static void Rate(Level level, int value)
        {
            // Applies the difference so the rating lands exactly on the value: from 120, asking
            // for 150 applies +30. A zero location means no popup is shown.
            level.rating.ApplyChange(value - level.rating.value, Vector3.zero);
        }

        private static void Crowd(Level level, int count)
        {
            // Spawns visitors at (5, 5) until the count is reached and does nothing if it is
            // already met.
            while (level.visitors.Items.Count < count)
                level.Spawn(level.visitorPrefab, new Vector2Int(5, 5));
        }

        private static void DoorAt(Entrance entrance, float y)
        {
            // Within half a degree of the rotation by y about the vertical axis.
            float angle = Quaternion.Angle(Quaternion.Euler(0f, y, 0f), entrance.rotatingObject.transform.localRotation);
            Assert.True(angle < 0.5f, $"door {angle} degrees from {y}");
        }
    }
}
