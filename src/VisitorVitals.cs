/*
 * A component whose Start and Update are empty, so it has no behaviour.
 */
using Selmelix.Variables;
using UnityEngine;

public class VisitorVitals : MonoBehaviour
{
    private void Start()
    {
    }

    private void Update()
    {
    }
}
