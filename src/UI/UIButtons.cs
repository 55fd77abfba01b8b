/*
 * Declares the UI button kinds, button transition styles, and the UI modes.
 */
using UnityEngine;

namespace Selmelix.UI
{
    public enum UIButtonTypes
    {
        Icon,
        Text
    }

    public enum UIButtonTransition
    {
        SpriteState,
        ColorBlock
    }

    public enum Mode
    {
        Plan,
        Build,
        Hire,
        None
    }
}
