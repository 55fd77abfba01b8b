using System;
using System.Linq;
using Selmelix.Interactables;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The engine is static: each test starts and ends with a cleared scene.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected EngineTest()
        {
            Engine.Reset();
        }

        public void Dispose()
        {
            Engine.Reset();
        }

        protected static void Run(float seconds, float frameTime = 1f / 30f)
        {
            for (float t = 0f; t < seconds; t += frameTime)
                Engine.Step(frameTime);
        }

        /// <summary>Holds a key for one frame and releases it in the next.</summary>
        protected static void Press(KeyCode key, float frameTime = 1f / 30f)
        {
            Input.Hold(key);
            Engine.Step(frameTime);
            Input.Release(key);
            Engine.Step(frameTime);
        }

        /// <summary>A machine of the scene by its prefab's name.</summary>
        protected static Interactable Placed(string name)
        {
            return Interactable.s_Interactables.First(m => m.name == name + "(Clone)");
        }

        /// <summary>What the console shows while the frames run.</summary>
        protected static string Logged(Action frames)
        {
            var console = Console.Out;
            var log = new System.IO.StringWriter();
            Console.SetOut(log);
            frames();
            Console.SetOut(console);
            return log.ToString();
        }

        protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
        {
            Assert.True(Vector3.Distance(expected, actual) < tolerance, $"expected {expected}, got {actual}");
        }
    }
}
