using UnityEngine;
using Selmelix.Variables;
using Selmelix.UI;

/// <summary>
/// Debug keys. Only one action runs per frame, in the order money, rating, camera, unlock.
/// </summary>
public class Cheating : MonoBehaviour
{
    [Header("Global References")]
    public CurrencyVariable rating;

    public CurrencyVariable money;

    [Header("Setting")]
    public KeyCode moneyKey;

    public KeyCode ratingKey;

    public KeyCode unlockAllBuildables;

    public KeyCode toggleCamera;

    [Header("Scene References")]
    public GameObject UI;

    public Camera flycamera;

    public Camera ingamecamera;

    public UIBuildModeList buildModeList;

    /// <summary>
    /// Switch between flymode and normal mode
    /// </summary>
    private bool flymode = false;

    private void Start()
    {
    }

    private void Update()
    {
        if (Input.GetKeyDown(moneyKey))
        {
            MoneyAdd();
        }
        else if (Input.GetKeyDown(ratingKey))
        {
            MaxRating();
        }
        else if (Input.GetKeyDown(toggleCamera))
        {
            ToggleUI();
        }
        else if (Input.GetKeyDown(unlockAllBuildables))
        {
            UnlockAllBuildables();
        }
    }

    /// <summary>
    /// Unlocks all buildables in the build mode list
    /// </summary>
    public void UnlockAllBuildables()
    {
        // The parent panel is activated for UnlockAll and then ends as it was before.
        bool wasActive = buildModeList.transform.parent.gameObject.activeSelf;
        buildModeList.transform.parent.gameObject.SetActive(true); //Need to activate the gameObject before unlocking all elements, otherwise, it would cause exceptions
        buildModeList.UnlockAll();
        buildModeList.transform.parent.gameObject.SetActive(wasActive);
    }

    /// <summary>
    /// Toggles between flycam and ingame cam
    /// </summary>
    public void ToggleUI()
    {
        flymode = !flymode;

        if (flymode)
        {
            ingamecamera.enabled = false;

            flycamera.enabled = true;
            // This makes the fly camera Camera.current right away, without waiting for the next
            // render.
            Camera.SetupCurrent(flycamera);
            //Make the transition smooth
            flycamera.transform.SetPositionAndRotation(ingamecamera.transform.position, ingamecamera.transform.rotation);

            UI.SetActive(false);
        }
        else
        {
            ingamecamera.enabled = true;

            flycamera.enabled = false;
            Camera.SetupCurrent(ingamecamera);

            UI.SetActive(true);
        }
    }

    /// <summary>
    /// Add Money to player
    /// </summary>
    public void MoneyAdd()
    {
        // The position argument is passed to the currency change. The origin is used because no
        // world event goes with it.
        money.ApplyChange(100000, Vector3.zero);
    }

    /// <summary>
    /// Add max rating to player
    /// </summary>
    public void MaxRating()
    {
        rating.ApplyChange(1000, Vector3.zero);
    }
}
