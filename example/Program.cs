using System;
using System.Globalization;
using System.Linq;
using Selmelix.Actors;
using Selmelix.Interactables;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The start: plays Unity's part. It loads the level, runs the player loop for a number of
    /// seconds of game time (the first argument, 60 by default) and prints what a player would see.
    /// </summary>
    public static class Program
    {
        private const float FrameTime = 1f / 30f;

        public static void Main(string[] args)
        {
            float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 60f;
            UnityEngine.Random.InitState(7);
            Level level = Level.Load();

            for (int frame = 1; frame * FrameTime <= seconds; frame++)
            {
                Engine.Step(FrameTime);
                if (frame % 150 == 0)
                    Report(level);
                if (frame == 600)
                    BuildAltar(level);
            }
        }

        /// <summary>
        /// The player opens the build menu, picks the altar, points at a free room tile and clicks.
        /// </summary>
        private static void BuildAltar(Level level)
        {
            level.eventSystem.PointAt(level.menuButton.gameObject);
            level.eventSystem.Click();
            level.eventSystem.PointAt(level.buildList.transform.GetChild(5).gameObject);
            level.eventSystem.Click();
            level.eventSystem.PointAt(null);
            Input.mousePosition = level.mainCamera.WorldToScreenPoint(level.grid.GetTile(new Vector2Int(4, 7)).transform.position);
            Engine.Step(FrameTime);
            Input.Hold(KeyCode.Mouse0);
            Engine.Step(FrameTime);
            Input.Release(KeyCode.Mouse0);
            Engine.Step(FrameTime);
            Console.WriteLine($"    the player builds an altar: {(level.altars.Items.Count > 0 ? "placed" : "not placed")}");
        }

        private static void Report(Level level)
        {
            Console.WriteLine($"--- t={Time.time:F0}s  money {level.money.value}  rating {level.rating.value}  " +
                $"room tiles {level.roomTiles.Items.Count}  camera {level.cameraRig.transform.position} fov {level.mainCamera.fieldOfView:F1}");
            Console.WriteLine($"  {level.taskHeader.text}  tutorial: " +
                (level.tutorial.t.activeSelf ? "\"" + level.tutorialText.text.Split('\n')[0] + "\"" : "hidden"));
            foreach (Visitor v in level.visitors.Items)
            {
                Console.WriteLine($"  {v.GetName(),-14} {v.stateMachine.GetCurrentStateName(),-8} hunger {v.hunger.currentValue,3}  " +
                    $"stamina {v.stamina.currentValue,3}  health {v.health.currentValue,3}  time {v.time.currentValue,3}");
            }
            foreach (Staff s in level.staff.Items)
                Console.WriteLine($"  {s.GetName(),-14} {s.stateMachine.GetCurrentStateName(),-8} (handyman)");
            foreach (Interactable m in Interactable.s_Interactables.Where(m => m.IsPlaced))
            {
                string power = m.RequiresPower ? (m.IsPowered ? "powered" : "unpowered") : "needs no power";
                Console.WriteLine($"  {m.name,-22} {(m.isBroken ? "BROKEN" : "working")}, {power}");
            }
        }
    }
}
