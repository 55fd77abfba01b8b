/*
 * Each frame, sets an Image's fill to where Variable lies between Min and Max.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Selmelix.Variables
{
    public class ImageFillSetter : MonoBehaviour
    {
        [Tooltip("Value to use as the current ")]
        public FloatReference Variable;
        [Tooltip("Min value that Variable to have no fill on Image.")]
        public FloatReference Min;
        [Tooltip("Max value that Variable can be to fill Image.")]
        public FloatReference Max;
        [Tooltip("Image to set the fill amount on.")]
        public Image Image;

        void Update()
        {
            // Min 0, Max 50, Variable 25 gives 0.5; values outside the range give 0 or 1.
            Image.fillAmount = Mathf.Clamp01(Mathf.InverseLerp(Min, Max, Variable));

        }

    }
}
