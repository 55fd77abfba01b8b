/*
 * Polls every key each frame and routes each pressed, held or released key to the active contexts
 * that bind it, then has every context in every set dispatch its queue. All routing finishes
 * before any dispatch, so a receiver gets the frame's events in one batch, and a context with no
 * events gets an empty array.
 */
using System.Linq;
using UnityEngine;

namespace Selmelix.Input {
    public class InputHandler : MonoBehaviour {
        [SerializeField] private ActiveContextsRuntimeSet[] activeContexts;

        // The enum has duplicate values; each key is polled once. Found once, not every frame.
        private static readonly KeyCode[] keyCodes = ((KeyCode[]) System.Enum.GetValues (typeof (KeyCode))).Distinct ().ToArray ();

        private void Update () {
            for (var i = 0; i < keyCodes.Length; i++) {
                var key = keyCodes[i];

                KeyEvent.State? state = null;

                // Down wins over Up and Up over Pressed, so a key yields at most one event per
                // frame.
                if (UnityEngine.Input.GetKeyDown (key)) {
                    state = KeyEvent.State.Down;
                } else if (UnityEngine.Input.GetKeyUp (key)) {
                    state = KeyEvent.State.Up;
                } else if (UnityEngine.Input.GetKey (key)) {
                    state = KeyEvent.State.Pressed;
                }

                if (state == null) continue;

                HandleKey (key, state.Value);
            }

            for (int i = 0; i < activeContexts.Length; i++) {
                for (int j = 0; j < activeContexts[i].Items.Count; j++) {
                    activeContexts[i].Items[j].DispatchKeys ();
                }
            }
        }

        private bool HandleKey (KeyCode key, KeyEvent.State state) {
            for (var i = 0; i < activeContexts.Length; i++) {
                // Contexts are tried from the last index down; Down and Pressed go only to the
                // first one that binds the key, while Up goes to that one and GhostUp to every
                // later holder, so each of them learns of the release.
                for (int j = activeContexts[i].Items.Count - 1; j >= 0; j--) {
                    if (activeContexts[i].Items[j].inputMap.ContainsKey (key)) {
                        activeContexts[i].Items[j].HandleKey (key, state);

                        if (state == KeyEvent.State.Up) {
                            state = KeyEvent.State.GhostUp;
                        }

                        if (state == KeyEvent.State.Pressed || state == KeyEvent.State.Down) {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
