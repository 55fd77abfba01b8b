/*
 * Lets an object handle an array of key events passed in.
 */
using UnityEngine;

namespace Selmelix.Input
{
    public interface IHasInputContext
    {
        void HandleInput(KeyEvent[] keys);
    }
}
