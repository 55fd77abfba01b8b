/*
 * Makes an object bob up and down and spin about its local Y axis, driven by elapsed game time and
 * measured from the local position it had in Start.
 */
using Selmelix.Variables;
using UnityEngine;

namespace Selmelix.Fx
{
    public class Hovering : MonoBehaviour
    {
        #region Inspector
        [Header("Object References")]
        [SerializeField] private GameObject hoveringObject = default;

        [Header("Hovering Settings")]
        [SerializeField] private FloatReference verticalMovementSpeed = default;
        [SerializeField] private FloatReference verticalAmount = default;
        [SerializeField] private FloatReference rotationMovementSpeed = default;
        #endregion

        Vector3 originPos;
        float step;
        float verticalAmountHalf;

        void Start()
        {
            if (!hoveringObject) hoveringObject = gameObject;
            originPos = hoveringObject.transform.localPosition;
            step = 0;
            verticalAmountHalf = verticalAmount / 2;
        }

        void Update()
        {
            step = Time.time;

            Vector3 rot = new Vector3(0, step * rotationMovementSpeed, 0);
            // The offset runs from -1.5 to +0.5 times verticalAmount: with verticalAmount 2, the
            // object moves between 3 below and 1 above its start. The rotation is step times
            // speed, in degrees.
            Vector3 pos = new Vector3(0, -verticalAmountHalf + Mathf.Cos(step * verticalMovementSpeed) * verticalAmount, 0);
            hoveringObject.transform.localRotation = Quaternion.Euler(rot);
            hoveringObject.transform.localPosition = originPos + pos;
        }
    }
}
