/*
 * Shows one of six fixed tutorial messages in the popup object t and hides it again after
 * disableAfterSeconds. Callers pass a message index to ShowText, and the static death flag makes
 * FixedUpdate show the death message once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Selmelix.UI
{
  public class Tutorial : MonoBehaviour
  {
    [SerializeField]
    Text textField;

    public float disableAfterSeconds = 0.0f;

    [SerializeField]
    List<string> popUpMessages = new List<string>();


    /// <summary>
    /// Static, so code can raise it without a reference to this component, and one value is shared
    /// by every Tutorial.
    /// </summary>
    public static bool death = false;
    /// <summary>
    /// Keeps the death message to a single showing, since death is never cleared here.
    /// </summary>
    bool deathDisplayed = false;

    public GameObject t;

    void Start()
    {
      // Appended in order, so indices 0 to 5 follow these lines, and FixedUpdate relies on index 3
      // being the death message.
      popUpMessages.Add("You build an entrance! Now PILGRIMS will start arriving.\nPilgrims need to eat and sleep.\n\nWhen their basic needs are met, they will want an ALTAR to pray at.\n");
      popUpMessages.Add("Visitors give you positive rating when they eat or sleep.\nThe more rating you get, the more visitors will arrive.\n\nMore diverse types of visitors will also arrive.");
      popUpMessages.Add("Oh no, see that wrench sign over your objects? \nThat means it is broken!\n\nHire a handyman to fix it! ");
      popUpMessages.Add("The skull symbols shows that one of your visitors has died!\nThis happens if they cannot get to eat or sleep in time. \n\n");
      popUpMessages.Add("Congrats, you now have 3 stars! Now GAMBLERS will start arriving.\nThey will want a ROULETTE to play with.\n\n");
      popUpMessages.Add("Congrats, you now have 4 stars! Now SCIENTISTS will start arriving. \nThey will want a RESEARCH TABLE to experiment with.  \n\n");

      t.SetActive(false);
    }

    public void ShowText(int index)
    {
      t.SetActive(true);
      // An index outside the list throws here, after t has already been shown.
      textField.text = popUpMessages[index];
      // Cancels any earlier hide timer, so a message shown while another is up stays for its full
      // time.
      StopAllCoroutines();
      StartCoroutine(DisableAfterSeconds());
    }

    public System.Collections.IEnumerator DisableAfterSeconds()
    {
      yield return new WaitForSeconds(disableAfterSeconds);
      t.SetActive(false);
    }

    void FixedUpdate()
    {
      if (!deathDisplayed && death == true)
      {
        ShowText(3);
        deathDisplayed = true;
      }
    }
  }
}
