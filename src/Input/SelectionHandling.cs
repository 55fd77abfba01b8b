/*
 * Selects the visitor or interactable under the mouse on a left click and fills a floating info
 * panel for it each frame. LateUpdate first hides panels whose selection is gone, then handles a
 * click, then refreshes the shown panel and places it above the selected object on screen. A
 * selected interactable also gets the sell button wired to it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Selmelix.Actors;
using Selmelix.Grid;
using Selmelix.Interactables;

namespace Selmelix.Input {
    public class SelectionHandling : MonoBehaviour {
	    [Header("Scene References")]
		public GameObject selectedVisitorView;
	    public GameObject selectedInteractableView;

		[Space(10)]
        public Text 		visitorNameText;
		public Text 		visitorTimeText;
        public Text 		visitorTypeText;
		public Image 		visitorHungerBar;
		public Image 		visitorSleepBar;
        public Image 		visitorHungerBarBg;
        public Image 		visitorSleepBarBg;

		[Space(10)]
        public Text 		buildableNameText;
        public Text 		buildableBrokenText;
		public Text			buildablePowerText;
		public Button 		buildableSellButton;

		[Header("Settings")]
        public Gradient 	visitorBarGradient;
        public Vector3  	visitorViewPositionOffset;
        public Vector3  	buildableViewPositionOffset;

		[Header("Current Selected")]
		public GameObject	selectedObject;
		public Visitor 		selectedVisitor;
		public Interactable selectedInteractable;

		private void Start()
		{
			
		}

		private void LateUpdate()
		{
			// A destroyed object compares as false in Unity, so this hides a panel once its
			// selection is destroyed.
			if (!selectedVisitor) selectedVisitorView.SetActive(false);
            if (!selectedObject) selectedInteractableView.SetActive(false);

			if (UnityEngine.Input.GetMouseButtonDown(0))
			{
			    // Clicks on UI are skipped, so pressing a panel button doesn't change the
			    // selection.
			    if (EventSystem.current.IsPointerOverGameObject()) return;

				selectedVisitorView.SetActive(false);
				selectedInteractableView.SetActive(false);
				selectedObject = PlayerCursor.MouseToGameObject();

				if (!selectedObject)
				{
					selectedInteractable = null;
					selectedVisitor = null;
					return;
				}

				// An object with both components is treated as a visitor, since that branch is
				// checked first.
				selectedVisitor = selectedObject.GetComponent<Visitor>();
                selectedInteractable = selectedObject.GetComponent<Interactable>();

				if (selectedVisitor)
				{
					selectedVisitorView.SetActive(true);
				}
				else if (selectedInteractable)
				{
					selectedInteractableView.SetActive(true);

                    // Listeners are cleared before adding, so the sell button only acts on the
                    // latest selection; the lambda reads the field at click time.
                    buildableSellButton.onClick.RemoveAllListeners();
                    buildableSellButton.onClick.AddListener(() => {
                        selectedInteractable.Sell();
                        selectedInteractable = null;
                        selectedInteractableView.SetActive(false);
                        buildableSellButton.onClick.RemoveAllListeners();
                    });
                }
			}


			if (selectedVisitor)
			{
				visitorNameText.text = selectedVisitor.GetName();
				visitorTimeText.text = selectedVisitor.time.currentValue.ToString() + " seconds";
                // Drops the last seven characters of the object name, the length of the "(Clone)"
                // suffix Unity gives instantiated objects.
                visitorTypeText.text = selectedVisitor.name.Substring(0, selectedVisitor.name.Length-7);

				// The float casts give a fractional fill, so 30 of 60 gives 0.5, and that same
				// fraction picks the bar's background colour from the gradient.
				var hungerBar = (float)selectedVisitor.hunger.currentValue / (float)selectedVisitor.hunger.maxValue;
				var sleepBar = (float)selectedVisitor.stamina.currentValue / (float)selectedVisitor.stamina.maxValue;

				visitorHungerBar.fillAmount = hungerBar;
				visitorSleepBar.fillAmount = sleepBar;

				visitorHungerBarBg.color = visitorBarGradient.Evaluate(hungerBar);
				visitorSleepBarBg.color = visitorBarGradient.Evaluate(sleepBar);

				// The panel follows the point one unit above the visitor, converted to screen
				// pixels and shifted by the offset.
				selectedVisitorView.transform.position = 
                    Camera.main.WorldToScreenPoint(selectedVisitor.transform.position + Vector3.up) + 
                    visitorViewPositionOffset;
			}
            else if(selectedInteractable)
            {
                    buildableNameText.text = selectedInteractable.name.Substring(0, selectedInteractable.name.Length - 7);

                   

                var needsPowered = selectedInteractable.RequiresPower;
                var isPowered = selectedInteractable.IsPowered;
                    var isIntact = !selectedInteractable.isBroken;
                    buildableBrokenText.text = isIntact ? "Perfect" : "Needs Repair";
                    buildableBrokenText.color = isIntact ? Color.green : Color.red;

                // Objects that need no power show a white "Not Required" instead of a powered
                // state.
                if (needsPowered)
                {
                    buildablePowerText.text = isPowered ? "Powered" : "Not Powered";
                    buildablePowerText.color = isPowered ? Color.green : Color.red;
                }
                else
                {
                    buildablePowerText.text = "Not Required";
                    buildablePowerText.color = Color.white;
                }

                selectedInteractableView.transform.position =
            Camera.main.WorldToScreenPoint(selectedObject.transform.position + Vector3.up) +
            buildableViewPositionOffset;

            }
		}
	}
}
