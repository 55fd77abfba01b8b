/*
 * Holds references to the UI parts of one buildable entry: cost, power and name texts,
 * description, icon and locked overlay.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Selmelix.UI
{
    public class BuildableReferences : MonoBehaviour
    {
        [Header("Self References")]
        public Text moneyValue;
        public Text powerValue;
        public Text nameText;
        public Text descriptionText;
        public Image icon;
        public GameObject lockedOverlay;
    }
}
