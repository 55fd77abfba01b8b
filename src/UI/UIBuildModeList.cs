using Selmelix.Construction;
using Selmelix.Interactables;
using UnityEngine;
using UnityEngine.UI;

namespace Selmelix.UI
{
    /// <summary>
    /// The build menu: one entry per buildable, created under this object in Awake. Clicking an
    /// unlocked entry starts placing its prefab.
    /// </summary>
    public class UIBuildModeList : MonoBehaviour
    {
        [SerializeField] private BuildableInfo[] buildables;
        [SerializeField] private BuildableReferences entryPrefab;
        [SerializeField] private InteractableConstruction interactableConstruction;

        private BuildableReferences[] entries;

        private void Awake()
        {
            entries = new BuildableReferences[buildables.Length];

            for (int i = 0; i < buildables.Length; i++)
            {
                BuildableInfo info = buildables[i];
                BuildableReferences entry = Instantiate(entryPrefab, transform);
                Interactable interactable = info.prefab.GetComponent<Interactable>();

                entry.nameText.text = info.name;
                entry.descriptionText.text = info.description;
                entry.icon.sprite = info.icon;
                entry.moneyValue.text = interactable.buildingCost.ToString();
                entry.powerValue.text = interactable.powerUsage.ToString();
                entry.lockedOverlay.SetActive(info.locked);

                int index = i;
                entry.GetComponent<Button>().onClick.AddListener(() => SelectBuildable(index));
                entries[i] = entry;
            }
        }

        private void SelectBuildable(int i)
        {
            if (!buildables[i].locked)
                interactableConstruction.SetObjectBeingPlaced(buildables[i].prefab);
        }

        public void UnlockButton(int i)
        {
            buildables[i].locked = false;
            entries[i].lockedOverlay.SetActive(false);
        }

        public void UnlockAll()
        {
            for (int i = 0; i < buildables.Length; i++)
                UnlockButton(i);
        }
    }
}
