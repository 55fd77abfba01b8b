using UnityEngine;

/// <summary>
/// Moves the main camera's field of view from its value at Start toward targetFOV as zoomStep rises
/// from 0 to 1.
/// </summary>
public class Zoom : MonoBehaviour
{

    public float zoomSpeed;
    public float targetFOV;
    public float zoomStep;
    public float startFOV;
    // Start is called before the first frame update
    void Start()
    {
        startFOV = Camera.main.fieldOfView;
    }

    // Update is called once per frame
    void Update()
    {
        // With zoomSpeed 0.5, the zoom completes after about two seconds; setting zoomStep back
        // below 1 starts it again.
        if (zoomStep < 1f)
        {
            zoomStep += zoomSpeed * Time.deltaTime;
            var newFOV = Mathf.Lerp(startFOV, targetFOV, zoomStep);
            Camera.main.fieldOfView = newFOV;
        }
    }
}
