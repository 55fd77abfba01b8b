/*
 * Zooms a child camera by mapping a 0..1 scroll value to field of view, polling the mouse wheel
 * each frame; its HandleInput does nothing with the context's events.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Selmelix.Input
{
    public class CameraZoom : MonoBehaviour, IHasInputContext {
        [SerializeField] private float scrollSpeed = 4f;
        [SerializeField] private float maxFOV = 100;
        [SerializeField] private float minFOV = 30;

        [SerializeField] private ActiveContextsRuntimeSet inputSet;

        [HideInInspector] [SerializeField] private Camera _camera;

        private float scroll = .75f;

        private void OnValidate()
        {
            _camera = GetComponentInChildren<Camera>();
        }

	    private void Awake()
	    {
            if (!_camera) _camera = GetComponentInChildren<Camera>();

            inputContext = new InputContext(this, inputSet);
	        inputContext.RegisterKey(KeyCode.Mouse2);
        }

        private void Update()
        {
            // The wheel only counts when Left Control is held or the pointer is not over UI, so
            // scrolling a panel doesn't also zoom.
            if (UnityEngine.Input.GetKey(KeyCode.LeftControl) || !EventSystem.current.IsPointerOverGameObject())
            {
                scroll = Mathf.Clamp(scroll + UnityEngine.Input.mouseScrollDelta.y * Time.unscaledDeltaTime * scrollSpeed, 0f, 1f);
            }

			// 0 gives maxFOV and 1 gives minFOV; the starting 0.75 gives 100 + (30 - 100) * 0.75 =
			// 47.5 degrees with the default settings.
			_camera.fieldOfView = Mathf.Lerp(maxFOV, minFOV, scroll);
        }

        public InputContext inputContext { get; private set; }

        public void HandleInput(KeyEvent[] keys) { }
    }
}
