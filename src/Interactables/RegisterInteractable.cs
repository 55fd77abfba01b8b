/*
 * Binds the generic runtime-set registration base to interactables; an Interactable must be on the
 * object.
 */
using Selmelix.Sets;
using UnityEngine;

namespace Selmelix.Interactables
{
    [RequireComponent(typeof(Interactable))]
    public class RegisterInteractable : RegisterToRuntimeSet<InteractableRuntimeSet, Interactable>
    {
    }
}
