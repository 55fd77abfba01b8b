/*
 * Switches between the main menu and the game by toggling two UI objects and loading the scene at
 * build index 0 or 1; ExitGame quits the built player, which the editor ignores.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Selmelix.Utilities
{
    public class SceneLoader : MonoBehaviour
    {
        [SerializeField] private GameObject ingameUI;
        [SerializeField] private GameObject mainmenuUI;

        public void LoadMainMenu()
        {
            mainmenuUI.SetActive(true);
            ingameUI.SetActive(false);

            SceneManager.LoadScene(0);
        }

        public void StartNewGame()
        {

            mainmenuUI.SetActive(false);
            ingameUI.SetActive(true);
            SceneManager.LoadScene(1);


        }

        public void ExitGame()
        {
            Application.Quit();
        }
    }
}
