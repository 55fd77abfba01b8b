/*
 * Lists the kinds of player task events, such as building, hiring and rating goals.
 */
using UnityEngine;

namespace Selmelix.PlayerTask
{
    public enum EventType
    {
        BuildEntrance,
        BuildBasicNeeds,
        BuildGenerator,
        HireHandyman,
        RatingForGambler,
        RatingForScientists,
        ConcurrentVisitors,
        BuildAltar
    }
}
