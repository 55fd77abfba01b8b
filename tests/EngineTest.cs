using System;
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
    }
}
