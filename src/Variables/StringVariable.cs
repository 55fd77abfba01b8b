/*
 * Stores one string in a ScriptableObject asset; the Value property reads and writes the
 * serialized field, which starts empty.
 */
using UnityEngine;

namespace Selmelix.Variables
{
    [CreateAssetMenu(menuName = "Variables/String Variable")]
    public class StringVariable : ScriptableObject
    {
        [SerializeField]
        private string value = string.Empty;

        public string Value
        {
            get
            {
                return value;
            }

            set
            {
                this.value = value;
            }
        }
    }

}
