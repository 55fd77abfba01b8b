using UnityEngine;

namespace FenvaVia
{
    /// <summary>
    /// Slides the menu open by menuWidth along x on PopIn and back on PopOut, a step each frame.
    /// </summary>
    public class MenuPop : MonoBehaviour
    {
        public float menuWidth;
        public float speed = 1000f;

        private Vector3 closedPosition;
        private Vector3 targetPosition;

        void Awake()
        {
            closedPosition = transform.localPosition;
            targetPosition = closedPosition;
        }

        public void PopIn()
        {
            targetPosition = closedPosition + Vector3.right * menuWidth;
        }

        public void PopOut()
        {
            targetPosition = closedPosition;
        }

        void Update()
        {
            transform.localPosition = Vector3.MoveTowards(transform.localPosition, targetPosition, speed * Time.unscaledDeltaTime);
        }
    }
}
