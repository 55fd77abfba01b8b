/*
 * Data for one task: completion flag, the event type checked, its UI element, and callbacks for
 * start and completion.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Selmelix.PlayerTask
{
    [Serializable]
    public class PlayerTask
    {
        public bool isCompleted;
        public EventType whichEvent;
        public GameObject taskElementGameobject;
        public UnityEvent onEnter;
        public UnityEvent onCompletion;
    }
}
