using UnityEngine;

namespace Selmelix.Grid
{
    // rotate clockwise by +1
    // rotate counterclockwise by -1
    public enum Orientation
    {
        /// <summary>
        /// Adding 1 modulo 4 turns clockwise; Left + 1 wraps back to Up.
        /// </summary>
        Up,    // 0
        Right, // 1
        Down,  // 2
        Left   // 3
    }
}
