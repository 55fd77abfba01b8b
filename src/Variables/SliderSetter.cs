/*
 * Copies a FloatVariable's value into a Slider every frame, in edit mode too, and skips the copy
 * while either reference is unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Selmelix.Variables
{

    [ExecuteInEditMode]
    public class SliderSetter : MonoBehaviour
    {
        public Slider Slider;

        public FloatVariable Variable;

        // Update is called once per frame
        void Update()
        {
            if ((Slider != null) && (Variable != null))
            {
                Slider.value = Variable.value;
            }
        }
    }
}
