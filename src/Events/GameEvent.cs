using UnityEngine;
using UnityEngine.Events;

namespace Selmelix.Events
{
    /// <summary>
    /// Event asset: Raise invokes everything listening to onRaise.
    /// </summary>
    [CreateAssetMenu(menuName = "Events/Game Event")]
    public class GameEvent : ScriptableObject
    {
        public UnityEvent onRaise;

        public void Raise()
        {
            onRaise.Invoke();
        }
    }
}
