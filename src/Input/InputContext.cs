/*
 * Holds one receiver's key bindings and a queue of its key events. The input handler calls
 * HandleKey for bound keys, then DispatchKeys hands the queue over and clears it, so each event
 * reaches the receiver once; Activate and Deactivate add the context to and remove it from the set
 * the handler walks.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Selmelix.Input {
    public class InputContext {
        public InputContext (IHasInputContext target, ActiveContextsRuntimeSet set) {
            inputReceiver = target;
            inputMap = new Dictionary<KeyCode, KeyCode> ();
            this.set = set;
        }

        /// <summary>
        /// Maps a physical key to the key the receiver sees; RegisterKey maps a key to itself, and
        /// rebinding W to UpArrow leaves {UpArrow: W}, so pressing UpArrow reaches HandleInput as
        /// W.
        /// </summary>
        public Dictionary<KeyCode, KeyCode> inputMap { get; private set; }

        public bool isActive { get; private set; }

        private IHasInputContext inputReceiver;
        private ActiveContextsRuntimeSet set;
        private List<KeyEvent> firedKeys = new List<KeyEvent> ();

        public void HandleKey (KeyCode key, KeyEvent.State state) {
            // The dictionary indexer throws for an unbound key, so callers check ContainsKey
            // first, as the input handler does.
            firedKeys.Add (new KeyEvent (inputMap[key], state));
        }

        public void DispatchKeys () {
            inputReceiver.HandleInput (firedKeys.ToArray ());
            firedKeys.Clear ();
        }

        public void Activate () {
            set.Add (this);
            isActive = true;
        }

        public void Deactivate () {
            set.Remove (this);
            isActive = false;
        }

        public void RegisterKey (KeyCode key) {
            inputMap.Add (key, key);
        }

        /// <summary>
        /// Returns false and leaves the map unchanged when from is unbound or to is already bound;
        /// the error is logged for a taken target even when from is unbound.
        /// </summary>
        public bool RebindKey (KeyCode from, KeyCode to) {
            if (inputMap.ContainsKey (to)) {
                Debug.LogError ($"Key {from} is being rebound to {to}, but this key already exists in this context!");
            }

            if (!inputMap.ContainsKey (from)) {
                return false;
            }

            if (inputMap.ContainsKey (to)) {
                return false;
            }

            var value = inputMap[from];

            inputMap.Remove (from);
            inputMap.Add (to, value);

            return true;
        }
    }
}
