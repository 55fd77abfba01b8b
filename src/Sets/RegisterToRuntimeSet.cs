using UnityEngine;

namespace Selmelix.Sets
{
    /// <summary>
    /// Adds the T component of its object to the set while enabled and removes it when disabled.
    /// </summary>
    public abstract class RegisterToRuntimeSet<TSet, T> : MonoBehaviour where TSet : RuntimeSet<T>
    {
        [SerializeField] private TSet _set;

        protected virtual void OnEnable()
        {
            Register();
        }

        protected virtual void OnDisable()
        {
            Unregister();
        }

        public void Register()
        {
            _set.Add(GetComponent<T>());
        }

        public void Unregister()
        {
            _set.Remove(GetComponent<T>());
        }
    }
}
