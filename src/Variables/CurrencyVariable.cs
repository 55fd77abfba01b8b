/*
 * Holds an integer currency as a ScriptableObject asset, changed only through the ApplyChange
 * overloads, which both route to Change. Change adds the amount, clamps the total at zero, raises
 * the change event for any nonzero amount, may spawn a popup showing the amount, and raises the
 * zero event whenever the total ends at zero. When resetOnLoad is set, the total goes back to
 * startValue whenever the asset is enabled, disabled or destroyed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Selmelix.Variables
{
    [CreateAssetMenu(menuName = "Variables/Currency Variable")]
    public class CurrencyVariable : ScriptableObject
    {
        /// <summary>
        /// Read-only view; callers change the total only through ApplyChange.
        /// </summary>
        public int value { get { return _value; } }

        [SerializeField]
        public Events.GameEvent valueChangeEvent;
        [SerializeField]
        public Events.GameEvent valueZeroEvent;
        [SerializeField]
        private int _value;
        [SerializeField]
        private int startValue = 1_000;
        [SerializeField]
        private bool resetOnLoad;
        [SerializeField]
        private Color positiveColorValue;
        [SerializeField]
        private Color negativeColorValue;
        [Header("Assets")]
        [SerializeField]
        private GameObject particleOnChange;

        /// <summary>
        /// With resetOnLoad set, each of these three callbacks puts the total back to startValue.
        /// </summary>
        private void OnEnable()
        {
            if (resetOnLoad)
            {
                _value = startValue;
            }
        }

        private void OnDisable()
        {
            if (resetOnLoad)
            {
                _value = startValue;
            }
        }

        private void OnDestroy()
        {
            if (resetOnLoad)
            {
                _value = startValue;
            }
        }

        public void ApplyChange(int amount, Vector3 location)
        {
            Change(amount, location);
        }

        /// <summary>
        /// Reads the amount from the IntVariable's value at the time of the call.
        /// </summary>
        public void ApplyChange(IntVariable amount, Vector3 location)
        {
            Change(amount.value, location);
        }

        private void Change(int amount, Vector3 location)
        {
            _value += amount;

            // Clamp at zero: with 300 held, a change of -500 gives -200, stored as 0.
            if (_value < 0)
            {
                _value = 0;
            }

            // Raised for any nonzero amount, even when clamping leaves the total unchanged, such
            // as -100 applied to 0.
            if (amount != 0 && valueChangeEvent)
            {
                valueChangeEvent.Raise();

                // Vector3.zero means "no world position", so no popup is spawned for this change.
                // spawn particle
                if (particleOnChange && location != Vector3.zero)
                {
                    // The popup appears 2 units above the given location.
                    var particle = GameObject.Instantiate(particleOnChange, location + Vector3.up * 2f, Quaternion.identity);
                    var text = particle.GetComponentInChildren<Text>();
                    var image = particle.GetComponentInChildren<Image>();

                    if (text)
                    {
                        // Shows the magnitude only; the sign is shown by the positive or negative
                        // color.
                        text.text = Mathf.Abs(amount).ToString();

                        if (amount > 0)
                        {
                            text.color = positiveColorValue;
                        }
                        else
                        {
                            text.color = negativeColorValue;
                        }
                    }

                    if (image)
                    {
                        if (amount > 0)
                        {
                            image.color = positiveColorValue;
                        }
                        else
                        {
                            image.color = negativeColorValue;
                        }
                    }


                }
            }

            // Checked after every change, so a zero total raises this again on each call,
            // including a change of 0.
            if (value == 0 && valueZeroEvent)
            {
                valueZeroEvent.Raise();
            }

            // Debug line: green for gains, red for losses and for a zero amount.
            if (amount > 0)
            {
                Debug.DrawLine(location, location + Vector3.up, Color.green, 1f);
            }
            else
            {
                Debug.DrawLine(location, location + Vector3.up, Color.red, 1f);
            }
        }
    }
}
