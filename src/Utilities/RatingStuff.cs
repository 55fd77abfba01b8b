/*
 * Serializable pair holding a rating value and a spawn interval.
 */
using UnityEngine;

namespace Selmelix.Utilities{
    [System.Serializable]
    public struct RatingStuff
    {
        public float ratingValue;
        public float spawnInterval;
    }

}
