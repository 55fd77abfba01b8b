using UnityEngine;

namespace Selmelix.Variables
{
    /// <summary>
    /// Int value stored as an asset so several objects can share it.
    /// </summary>
    [CreateAssetMenu(menuName = "Variables/Int Variable")]
    public class IntVariable : ScriptableObject
    {
        public int value { get { return _value; } }

        [SerializeField]
        private int _value;
    }
}
