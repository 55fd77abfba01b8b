/*
 * An immutable key and state pair: Down when first pressed, Pressed while held, Up on release, and
 * GhostUp for a release another context already received.
 */
using UnityEngine;

namespace Selmelix.Input {
    public class KeyEvent {
        public KeyEvent (KeyCode keyCode, State state) {
            this.keyCode = keyCode;
            this.state = state;
        }

        public State state { get; private set; }
        public KeyCode keyCode { get; private set; }

        public enum State {
            Down,
            Pressed,
            Up,
            GhostUp,
        }
    }
}
