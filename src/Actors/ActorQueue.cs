/*
 * Keeps the actors waiting at one interactable in first-in, first-out order, with slots laid out
 * one metre apart along world +X from the anchor. Pop releases the head and sends every remaining
 * actor to its slot again, so the new head walks to the anchor and the rest move up. Flush
 * completes every queued actor's task and resets the queue.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Selmelix.Actors
{
    public class ActorQueue
    {
        private Queue<Actor> queue = new Queue<Actor>();
        private Actor _tail;
        private Vector3 interactionAnchor;
        private int _cnt;

        public ActorQueue(Vector3 position)
        {
            interactionAnchor = position;
        }

        public int Count => queue.Count;

        public Actor Tail => _tail;

        public Actor Head
        {
            get
            {
                if (queue.Count == 0)
                    return null;

                return queue.Peek();
            }
        }

        /// <summary>
        /// Each read hands out the next slot and advances cnt. The first read gives the anchor, and
        /// the third gives the anchor plus 2 on X.
        /// </summary>
        public Vector3 Position
        {
            get
            {
                cnt++;
                return interactionAnchor + Vector3.right * (cnt - 1);
            }
        }

        public int cnt
        {
            get
            {
                return _cnt;
            }
            // Negative values are clamped to zero.
            set
            {
                _cnt = value;
                if (_cnt < 0) _cnt = 0;
            }
        }

        /// <summary>
        /// Does not move the actor; it only records it as the new tail.
        /// </summary>
        public void Push(Actor actor)
        {
            queue.Enqueue(actor);
            actor.InQueue = true;
            _tail = actor;
        }

        public Actor Pop()
        {
            if (queue.Count == 0)
                return null;

            Actor actor = queue.Dequeue();

            actor.ReleaseFromQueue();

            // The tail is cleared only when the last actor leaves.
            if (actor == _tail)
                _tail = null;

            MoveQueue();

            return actor;
        }

        private void MoveQueue()
        {
            if (queue.Count == 0)
                return;

            int position = 0;

            foreach (Actor actor in queue)
            {
                if (position == 0)
                    actor.SetDestination(interactionAnchor);
                else
                    actor.SetDestination(interactionAnchor + Vector3.right * position);
                position++;
            }
        }

        public void Flush()
        {
            foreach (Actor actor in queue)
            {
                actor.CompleteTask();
            }
            queue.Clear();
            _tail = null;
            cnt = 0;
        }
    }
}
