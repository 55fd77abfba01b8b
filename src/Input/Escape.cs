/*
 * Shows or hides a menu object each time the configured key goes down, flipping its current active
 * state.
 */
using UnityEngine;
using Selmelix.Grid;

namespace Selmelix.Input
{

    public class Escape : MonoBehaviour
    {

        [SerializeField] private KeyCode escapeKey;
        [SerializeField] private GameObject escapeMenu;

        void Start()
        {

        }


        void Update()
        {

            if (UnityEngine.Input.GetKeyDown(escapeKey))
            {

                escapeMenu.SetActive(!escapeMenu.activeSelf);
            }
        }
    }
}
