/*
 * Gives a UI panel an input context that claims the left and right mouse buttons only while the
 * pointer is over the panel.
 */
using UnityEngine;
using Selmelix.Input;
using UnityEngine.EventSystems;

namespace Selmelix.Utilities
{
    public class UIPanel : MonoBehaviour, IHasInputContext, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        ActiveContextsRuntimeSet inputSet;

        public InputContext inputContext { get; private set; }

        void Awake()
        {
            // Built in Awake, so the context exists before any pointer event calls Activate or
            // Deactivate on it.
            inputContext = new InputContext(this, inputSet);
            inputContext.RegisterKey(KeyCode.Mouse0);
            inputContext.RegisterKey(KeyCode.Mouse1);
        }

        public void HandleInput(KeyEvent[] keys)
        {

        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            inputContext.Activate();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            inputContext.Deactivate();
        }
    }

}
