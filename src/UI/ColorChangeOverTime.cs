/*
 * Cycles an image's color back and forth along a gradient.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Selmelix.UI
{
    public class ColorChangeOverTime : MonoBehaviour
    {
        public Image image;
        public Gradient fadingColor;
        public float switchFrequency = 1f;

        private void Update()
        {
            // Time is divided by switchFrequency; with 2, a sweep from 0 to 1 takes 2 seconds.
            image.color = fadingColor.Evaluate(Mathf.PingPong(Time.time * (1 / switchFrequency), 1));
        }

    }
}
