using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Selmelix.Actors;

namespace Selmelix.Interactables
{
    /// <summary>
    /// Spins a door between 180 and 0 degrees about Y, opening for visitors and closing after a
    /// delay.
    /// </summary>
    public class Entrance : MonoBehaviour
    {
        [Header("Object References")]
        public GameObject rotatingObject;

        [Header("Settings")]
        [SerializeField]
        float timeToRotate;
        [SerializeField]
        float timeToStartClose;

        [Header("Assets")]
        public AudioClip rotatingClip;

        bool opened;
        // The door's angle, shared by opening and closing so each goes on from where it is.
        Vector3 rot = new Vector3(0f, 180f, 0f);
        Quaternion originRot;
        GameObject floor;

        private void Start()
        {
            if (!rotatingObject)
                rotatingObject = this.gameObject;

            opened = false;
            // Stored at start but not read.
            originRot = rotatingObject.transform.localRotation;

           

        }

        private void OnEnable()
        {
        }

        private void OnDisable()
        {
        }

        public void OpenForVisitor()
        {
            // A newer visitor's cycle replaces the running one.
            StopAllCoroutines();
            StartCoroutine(OpenAndClose());
        }

        IEnumerator OpenAndClose()
        {
            // Close starts after timeToStartClose even if the opening is still running; both may
            // then write the rotation.
            StartCoroutine(Opening());
            yield return new WaitForSeconds(timeToStartClose);
            StartCoroutine(Closing());
        }

        [ContextMenu("Toggle")]
        public void Toggle()
        {
            if (opened)
                StartCoroutine(Closing());
            else
                StartCoroutine(Opening());

            // Sound plays on manual toggles only, not on visitor openings.
            AudioSource.PlayClipAtPoint(rotatingClip, transform.position);
        }

        IEnumerator Opening()
        {
            // Opening steps from the door's angle, 180 when closed, down to 0 at 180/timeToRotate
            // degrees per second; a timeToRotate of 2 takes two seconds.
            while (rot.y > 0f)
            {
                // The last step can overshoot below 0 and stays as it lands.
                rot.y -= 180f / timeToRotate * Time.deltaTime;
                rotatingObject.transform.localRotation = Quaternion.Euler(rot);
                yield return new WaitForEndOfFrame();
            }

            opened = true;
        }

        IEnumerator Closing()
        {
            // Closing steps from the door's angle up to 180.
            while (rot.y < 180f)
            {
                rot.y += 180f/timeToRotate*Time.deltaTime;
                rotatingObject.transform.localRotation = Quaternion.Euler(rot);
                yield return new WaitForEndOfFrame();
            }
            opened = false;
        }
    }
}
