/*
 * Tracks scaled and unscaled seconds since Start and formats seconds as minutes and seconds. It
 * also switches the global time scale between paused, normal and five-times speed, showing the
 * pause overlay only when paused.
 */
using UnityEngine;

namespace Selmelix.Utilities
{
    public class TimeManager : MonoBehaviour
    {
        [Header("Scene Refences")]
        public GameObject pauseOverlay;

        [Header("Stats")]
        public float timePassed;
        public float timePassedUnscaled;

        private float timeStartedScaled;
        private float timeStartedUnscaled;

        private void Start()
        {
            timeStartedScaled = Time.time;
            timeStartedUnscaled = Time.unscaledTime;
        }

        private void Update()
        {
            // Stops growing while paused, since Time.time follows timeScale; the unscaled value
            // keeps counting.
            timePassed = Time.time - timeStartedScaled;
            timePassedUnscaled = Time.unscaledTime - timeStartedUnscaled;
        }

        /// <summary> Format given time to be friendly for humans. (Converts from seconds [float] to minute-seconds [string]) </summary>
        public string formatTime(float t)
        {
            // For 125.7 seconds this gives 2 minutes and 5 seconds, so "2m 5s"; under a minute
            // only seconds appear, as in "45s".
            int minutesPassed = (int)(t / 60);
            int secondsPassed = (int)(t % 60);
            string timeString = minutesPassed > 0 ? minutesPassed.ToString() + "m " : string.Empty;
            timeString += secondsPassed + "s";
            return timeString;
        }

        public void Pause()
        {
            Time.timeScale = 0.0f;
            pauseOverlay.SetActive(true);
        }

        public void Resume()
        {
            Time.timeScale = 1.0f;
            pauseOverlay.SetActive(false);
        }

        public void Fast()
        {
            Time.timeScale = 5.0f;
            pauseOverlay.SetActive(false);
        }
    }
}
