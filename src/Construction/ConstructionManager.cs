/*
 * Switches the building tool between walls, interactables and none by enabling at most one of the
 * two construction components on the same object. Mode changes come either from the B, M and N
 * keys or from the public methods meant for UI buttons, and both paths go through SwitchModeTo.
 * The keys are read through an input context that is created in Awake and active while this
 * component is enabled. The component also exposes the player's money to the construction
 * components.
 */
using Selmelix.Input;
using Selmelix.Variables;
using UnityEngine;

namespace Selmelix.Construction
{
    [RequireComponent(typeof(WallConstruction))]
    [RequireComponent(typeof(InteractableConstruction))]
    public class ConstructionManager : MonoBehaviour, IHasInputContext
    {
        [SerializeField] private ActiveContextsRuntimeSet inputSet;
        [SerializeField] private CurrencyVariable _playerMoney;
        [SerializeField] private ConstructionModes _mode;
        /// <summary>
        /// Serialized but hidden, so OnValidate can fill these in the editor and Awake only looks
        /// them up when they are still empty.
        /// </summary>
        [HideInInspector, SerializeField] private WallConstruction _wallConstruction;
        [HideInInspector, SerializeField] private InteractableConstruction _interactableConstruction;
        
        public InputContext inputContext { get; private set; }
        public CurrencyVariable playerWallet => _playerMoney;


        private void OnValidate()
        {
            _wallConstruction = GetComponent<WallConstruction>();
            _interactableConstruction = GetComponent<InteractableConstruction>();
        }
        
        private void Awake()
        {
            if (!_wallConstruction)
            {
                _wallConstruction = GetComponent<WallConstruction>();
            }
            
            if (!_interactableConstruction)
            {
                _interactableConstruction = GetComponent<InteractableConstruction>();
            }

            // The serialized mode's flags are applied here, whatever the inspector left enabled.
            _interactableConstruction.enabled = _mode == ConstructionModes.Interactable;
            _wallConstruction.enabled = _mode == ConstructionModes.Wall;
            
            // Created in Awake because OnEnable, which runs after it, activates the context.
            inputContext = new InputContext(this, inputSet);
            inputContext.RegisterKey(KeyCode.B);
            inputContext.RegisterKey(KeyCode.M);
            inputContext.RegisterKey(KeyCode.N);
        }

        private void OnEnable()
        {
            inputContext.Activate();
            // With the current mode passed, SwitchModeTo returns at once, so the flags set in
            // Awake or by the last switch stay as they are.
            SwitchModeTo(_mode);
        }

        private void OnDisable()
        {
            inputContext.Deactivate();
        }

        public void SwitchModeTo(ConstructionModes mode)
        {
            // Choosing the mode already active does nothing, so repeated key presses or button
            // clicks change nothing.
            if (_mode == mode)
            {
                return;
            }
            
            _mode = mode;
            // Wall enables only the wall component, Interactable only the interactable one, None
            // disables both.
            _interactableConstruction.enabled = _mode == ConstructionModes.Interactable;
            _wallConstruction.enabled = _mode == ConstructionModes.Wall;
        }

        public void HandleInput(KeyEvent[] keys)
        {
            // Events are handled in order, so when B and M arrive together the later one decides
            // the mode; the event state is not checked, so any event for these keys switches.
            foreach (var key in keys)
            {

                switch (key.keyCode)
                {
                    case KeyCode.B:
                        SwitchModeTo(ConstructionModes.Wall);
                        break;
                    case KeyCode.N:
                        SwitchModeTo(ConstructionModes.None);
                        break;
                    case KeyCode.M:
                        SwitchModeTo(ConstructionModes.Interactable);
                        break;
                }
            }
        }

        // these methods are meant to be set in the Editor for UIButtons
        public void SwitchModeToNone()
        {
            SwitchModeTo(ConstructionModes.None);
        }

        public void SwitchModeToWall()
        {
            SwitchModeTo(ConstructionModes.Wall);
        }

        public void SwitchModeToInteractables()
        {
            SwitchModeTo(ConstructionModes.Interactable);
        }
    }
}
