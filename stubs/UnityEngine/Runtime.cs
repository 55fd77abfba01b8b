// Stand-in for the Unity engine: Time, Debug, Application and SceneManager.
using System;

namespace UnityEngine
{
    /// <summary>
    /// The frame clocks. Scaled time runs at timeScale; unscaled time always runs.
    /// </summary>
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float delta)
        {
            unscaledDeltaTime = delta;
            unscaledTime += delta;
            deltaTime = delta * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            deltaTime = time = unscaledDeltaTime = unscaledTime = 0f;
            timeScale = 1f;
        }
    }

    /// <summary>
    /// Prints log lines; drawing does nothing.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }
    }

    /// <summary>
    /// Quit records that the game asked to quit.
    /// </summary>
    public static class Application
    {
        /// <summary>Host control: set once the game has called Quit.</summary>
        public static bool quitRequested { get; internal set; }

        public static void Quit()
        {
            quitRequested = true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// There are no scene files: LoadScene records the requested build index.
    /// </summary>
    public static class SceneManager
    {
        /// <summary>Host control: the build index last asked for, -1 before any.</summary>
        public static int requestedBuildIndex { get; internal set; } = -1;

        public static void LoadScene(int sceneBuildIndex)
        {
            requestedBuildIndex = sceneBuildIndex;
        }
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>Assertions; the game imports the namespace and calls none.</summary>
    public static class Assert
    {
        public static void IsTrue(bool condition)
        {
            if (!condition)
                Debug.LogError("Assertion failed");
        }
    }
}
