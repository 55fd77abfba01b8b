using UnityEngine;

namespace Selmelix.Variables
{
    /// <summary>
    /// Float value stored as an asset so several objects can share it.
    /// </summary>
    [CreateAssetMenu(menuName = "Variables/Float Variable")]
    public class FloatVariable : ScriptableObject
    {
        public float value { get { return _value; } }

        [SerializeField]
        private float _value;
    }
}
