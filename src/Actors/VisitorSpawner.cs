using Selmelix.Interactables;
using Selmelix.Utilities;
using Selmelix.Variables;
using UnityEngine;

namespace Selmelix.Actors
{
    /// <summary>
    /// Lets a visitor in through a placed entrance each spawn interval. The interval is that of the
    /// last row whose ratingValue the rating has reached, so rows go in ascending ratingValue.
    /// </summary>
    public class VisitorSpawner : MonoBehaviour
    {
        [SerializeField]
        private CurrencyVariable rating;

        [SerializeField]
        private RatingStuff[] ratingStuff;

        [SerializeField]
        private InteractableRuntimeSet entrances;

        [SerializeField]
        private GameObject visitorPrefab;

        private float timer;

        private void Update()
        {
            timer += Time.deltaTime;

            float spawnInterval = float.MaxValue;
            foreach (RatingStuff row in ratingStuff)
            {
                if (rating.value >= row.ratingValue)
                    spawnInterval = row.spawnInterval;
            }

            if (timer < spawnInterval)
                return;

            foreach (Interactable interactable in entrances.Items)
            {
                Entrance entrance = interactable.GetComponent<Entrance>();
                if (interactable.IsPlaced && entrance)
                {
                    entrance.OpenForVisitor();
                    Instantiate(visitorPrefab, interactable.transform.position, Quaternion.identity);
                    timer = 0f;
                    return;
                }
            }
        }
    }
}
