/*
 * Lets the player move a preview of a chosen interactable across the tile grid and place it where
 * its footprint is free room floor and the player can pay. SetObjectBeingPlaced spawns the preview
 * with scripts and colliders off. Update moves the preview to the tile under the cursor and, while
 * m_isDirty is set, rechecks validity and refreshes both indicators. HandleInput turns mouse and
 * R/T events into placing, cancelling and rotating. A placement charges the wallet, marks every
 * footprint tile and switches the object's components back on.
 */
using System;
using Selmelix.Grid;
using Selmelix.Input;
using Selmelix.Interactables;
using Selmelix.Sets;
using Selmelix.Variables;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

namespace Selmelix.Construction
{
    /// <summary>
    /// ConstructionManager requires this component as well, so each pulls the other onto the
    /// object.
    /// </summary>
    [RequireComponent(typeof(ConstructionManager))]
    public class InteractableConstruction : MonoBehaviour, IHasInputContext
    {
        [Header("References")]
        [SerializeField] private CurrencyVariable m_money;
        [SerializeField] private ActiveContextsRuntimeSet m_inputSet;
        [SerializeField] private GameObject interactionAnchorPrefab;
        [SerializeField] private GameObject validPlacement;
        
        [Header("Assets")]
        [SerializeField] private AudioClip m_placementClip;
        [SerializeField] private AudioClip m_cantPlaceClip;
        [SerializeField] private Material validPlacementMat;
        [SerializeField] private Material invalidPlacementMat;
        
        [Header("Other")]
        // Selected object
        public GameObject InteractableBeingBuilt;
        [HideInInspector, SerializeField] private ConstructionManager m_contstructionManager;
        
        /// <summary>
        /// Set by Update whenever the preview has an Interactable; OnMouseUp places only while it
        /// is set, and EndDrag clears it.
        /// </summary>
        private bool m_isDragging;
        /// <summary>
        /// Last non-null tile under the cursor; it is kept when the cursor leaves the grid, so the
        /// preview stays where it was.
        /// </summary>
        private Tile m_lastSelectedTile;
        /// <summary>
        /// Result of the last footprint check; UpdatePlacementValidity leaves it unchanged when
        /// passed null.
        /// </summary>
        private bool m_isPlacementValid;
        private GameObject interactionAnchorIndicator;
        /// <summary>
        /// Asks the next Update to recompute validity and the indicators, after which it is
        /// cleared.
        /// </summary>
        private bool m_isDirty;
        
        public InputContext InputContext { get; private set; }

        private void OnValidate()
        {
            m_contstructionManager = GetComponent<ConstructionManager>();
        }

        void Awake()
        {
            if (!m_contstructionManager)
            {
                m_contstructionManager = GetComponent<ConstructionManager>();
            }
            
            InputContext = new InputContext(this, m_inputSet);
            InputContext.RegisterKey(KeyCode.Mouse0);
            InputContext.RegisterKey(KeyCode.Mouse1);
            InputContext.RegisterKey(KeyCode.R);
            InputContext.RegisterKey(KeyCode.T);
        }

        private void Start()
        {
            // One anchor marker is created here and reused, shown and hidden by
            // UpdateInteractionAnchor.
            interactionAnchorIndicator =
                Instantiate(interactionAnchorPrefab, Vector3.zero, Quaternion.identity);
            interactionAnchorIndicator.SetActive(false);
        }

        private void OnEnable()
        {
            InputContext.Activate();
        }

        private void OnDisable()
        {
            InputContext.Deactivate();
            // Passing null hides both indicators, and the preview is destroyed so it does not
            // remain while the component is off.
            UpdatePlacementValidity(null);
            UpdateValidPlacementIndicator(null);
            UpdateInteractionAnchor(null);
            DeselectInteractableBeingBuilt();
        }

        void Update()
        {
            Tile mousedOverTile = PlayerCursor.MouseToTile();
            Interactable interactable = null;
            
            if (InteractableBeingBuilt)
            {
                interactable = InteractableBeingBuilt.GetComponent<Interactable>();
            }
            else
            {
                // With nothing selected the flag is raised every frame, so the indicators are
                // hidden again each frame.
                m_isDirty = true;
            }
            
            if (interactable)
            {
                // Validity is recomputed only when the cursor reaches a new tile, not every frame.
                if (mousedOverTile && mousedOverTile != m_lastSelectedTile)
                {
                    m_lastSelectedTile = mousedOverTile;
                    m_isDirty = true;
                }
                
                if (mousedOverTile)
                {
                    // m_lastSelectedTile equals mousedOverTile here, since it was just updated.
                    InteractableBeingBuilt.transform.position = m_lastSelectedTile.transform.position;
                }

                m_isDragging = true;
            }

            if (m_isDirty)
            {
                m_isDirty = false;
                
                // Validity runs first because UpdateValidPlacementIndicator reads
                // m_isPlacementValid to choose its material.
                UpdatePlacementValidity(interactable);
                UpdateValidPlacementIndicator(interactable);
                UpdateInteractionAnchor(interactable);
            }
        }

        private void UpdateInteractionAnchor(Interactable interactable)
        {
            if (!interactable)
            {
                interactionAnchorIndicator.SetActive(false);
                return;
            }
            
            interactionAnchorIndicator.SetActive(true);

            interactionAnchorIndicator.transform.position = interactable.interactionAnchor + Vector3.up * 0.5f; // Slightly offset upwards, so the indicator does not intersect with the machine faces
        }
        
        private void UpdateValidPlacementIndicator(Interactable interactable)
        {
            if (!interactable)
            {
                validPlacement.SetActive(false);
                return;
            }
            
            validPlacement.SetActive(true);
            
            // Indices 0 and 2 set the width and 1 and 3 the depth, each plus one. Example: [1, 0,
            // 2, 1] gives width 4, depth 2, widthOffset -1 and depthOffset 1, so the indicator is
            // scaled 4 by 2 and moved by (0.5, 0, -0.5) from the preview.
            int width = interactable.Dimensions[0] + interactable.Dimensions[2] + 1;
            int depth = interactable.Dimensions[1] + interactable.Dimensions[3] + 1;

            int widthOffset = interactable.Dimensions[0] - interactable.Dimensions[2]; // negative will go left, positive will go right
            int depthOffset = interactable.Dimensions[3] - interactable.Dimensions[1]; // negative will go up, positive will go down
            
            
            validPlacement.transform.localScale = new Vector3(width, 1f, depth);
            // The offset is halved because scaling grows the indicator equally on both sides of
            // its centre.
            validPlacement.transform.position = interactable.transform.position - new Vector3(widthOffset/2.0f, 0.0f, depthOffset/2.0f);
            
            if (m_isPlacementValid)
            {
                validPlacement.GetComponent<Renderer>().material = validPlacementMat;
            }
            else
            {
                validPlacement.GetComponent<Renderer>().material = invalidPlacementMat;
            }
        }

        private void UpdatePlacementValidity(Interactable interactable)
        {
            if (interactable)
            {
                // The rectangle runs from the anchor tile's grid position minus the upper-left
                // corner to plus the lower-right corner, the same one OnMouseUp marks on
                // placement.
                var tiles = m_lastSelectedTile.manager.GetTilesInRectangle(
                        m_lastSelectedTile.GridPosition - interactable.UpperLeftCornerArray,
                        m_lastSelectedTile.GridPosition + interactable.LowerRightCornerArray);

                m_isPlacementValid = true;
                // Stops at the first bad tile: a null entry, an occupied tile or any type other
                // than Room makes placement invalid, and an empty rectangle stays valid.
                for (int i = 0; i < tiles.Length && m_isPlacementValid; i++)
                {
                    if (!tiles[i] || tiles[i].IsOccupied || tiles[i].Type != TileType.Room)
                    {
                        m_isPlacementValid = false;
                    }
                }
            }

            if (m_isPlacementValid)
            {
                validPlacement.GetComponent<Renderer>().material = validPlacementMat;
            }
            else
            {
                validPlacement.GetComponent<Renderer>().material = invalidPlacementMat;
            }
        }

        void OnMouseUp()
        {
            // finish drag and place building
            if (!InteractableBeingBuilt || !m_isDragging || !m_lastSelectedTile || EventSystem.current.IsPointerOverGameObject())
                return;

            // The early return above, for example a release over a UI element, leaves m_isDragging
            // set; an invalid placement goes straight to EndDrag.
            if (m_isPlacementValid)
            {
                var interactableBeingBuilt = InteractableBeingBuilt.GetComponent<Interactable>();
                // Both playerWallet and m_money must cover the cost before anything is charged.
                if (m_contstructionManager.playerWallet.value >= interactableBeingBuilt.buildingCost)
                {         
                    if (interactableBeingBuilt)
                    {
                        if (m_money.value - interactableBeingBuilt.buildingCost < 0)
                        {
                            return;
                        }
                    }

                    // The charge is passed the preview's position, which Update has moved onto the
                    // anchor tile.
                    m_contstructionManager.playerWallet.ApplyChange(-interactableBeingBuilt.buildingCost,
                        InteractableBeingBuilt.transform.position);
                    AudioSource.PlayClipAtPoint(m_placementClip, m_lastSelectedTile.transform.position);
                    m_lastSelectedTile.PlaceObject(InteractableBeingBuilt);

                    var tiles = m_lastSelectedTile.manager.GetTilesInRectangle(
                        m_lastSelectedTile.GridPosition - interactableBeingBuilt.UpperLeftCornerArray,
                        m_lastSelectedTile.GridPosition + interactableBeingBuilt.LowerRightCornerArray);

                    // Every tile in the footprint gets the object reference, not just the anchor
                    // tile passed to PlaceObject.
                    foreach (var t in tiles)
                    {
                        t.SetObjectReference(InteractableBeingBuilt);
                    }

                    // Scripts and colliders come back on only now, before the object is flagged
                    // IsPlaced and released from this component.
                    SetEnableAllComponents(true);
                    interactableBeingBuilt.IsPlaced = true;

                    // Cleared without destroying, since the placed object stays in the scene; the
                    // dirty flag makes the next Update hide the indicators.
                    InteractableBeingBuilt = null;
                    m_isDirty = true;
                }
                else
                {
                    AudioSource.PlayClipAtPoint(m_cantPlaceClip, m_lastSelectedTile.transform.position);
                }
            }

            EndDrag();
        }

        private void EndDrag()
        {
            m_isDragging = false;
        }

        private void SetEnableAllComponents(bool enabled)
        {
            // Renderers and MeshFilters are not Behaviours, so the mesh stays visible while
            // scripts are off.
            foreach (var component in InteractableBeingBuilt.GetComponents<Behaviour>())
            {
                if (component.GetType() != typeof(Transform) && component.GetType() != typeof(MeshRenderer) && component.GetType() != typeof(MeshFilter))
                {
                    component.enabled = enabled;    
                }
            }
                
            foreach (var component in InteractableBeingBuilt.GetComponentsInChildren<Behaviour>())
            {
                if (component.GetType() != typeof(Transform) && component.GetType() != typeof(MeshRenderer) && component.GetType() != typeof(MeshFilter))
                {
                    component.enabled = enabled;    
                }
            }
            
            // Colliders are Components but not Behaviours, so they need their own loops to be
            // switched.
            foreach (var component in InteractableBeingBuilt.GetComponents<Collider>())
            {
                component.enabled = enabled;
            }
            
            foreach (var component in InteractableBeingBuilt.GetComponentsInChildren<Collider>())
            {
                component.enabled = enabled;
            }
        }
        
        // Sets up the object for dragging and placement
        public void SetObjectBeingPlaced(GameObject go)
        {
            // Works only while this component is active and enabled; otherwise the request is
            // logged and ignored.
            if (!isActiveAndEnabled)
            {
                Debug.Log("Returning");
                return;
            }
            
            if (InteractableBeingBuilt)
            {
                // A previous preview is destroyed first, so only one exists at a time.
                DeselectInteractableBeingBuilt();    
            }
            
            InteractableBeingBuilt = Instantiate(go);
            SetEnableAllComponents(false);
            // Left false until a tile has been seen, because UpdatePlacementValidity reads
            // m_lastSelectedTile; Update raises it once the cursor reaches a tile.
            m_isDirty = m_lastSelectedTile != null;
        }

        public void RotateObjectBeingPlaced(float degrees)
        {
            if (!InteractableBeingBuilt)
            {
                return;
            }

            var interactable = InteractableBeingBuilt.GetComponent<Interactable>();
            if (interactable)
            {
                // The anchor turns with the model so the anchor indicator follows the rotation,
                // which is about the Y axis only.
                interactable.RotateAnchorAroundPivot(degrees);
            }
            
            InteractableBeingBuilt.transform.Rotate(0, degrees, 0);
        }

        public void DeselectInteractableBeingBuilt()
        {
            // Destroy takes effect at the end of the frame, but the field is cleared at once so
            // other code sees nothing selected.
            Destroy(InteractableBeingBuilt);
            InteractableBeingBuilt = null;
        }

        public void HandleInput(KeyEvent[] keys)
        {
            foreach (var key in keys)
            {
                // Only Up events act, except GhostUp on the left button, which cancels the
                // placement while a drag is underway.
                if (key.keyCode == KeyCode.Mouse0)
                {
                    if (key.state == KeyEvent.State.Up)
                    {
                        OnMouseUp();
                    }
                    else if (m_isDragging && key.state == KeyEvent.State.GhostUp)
                    {
                        DeselectInteractableBeingBuilt();
                        EndDrag();
                    }
                }
                else if (key.keyCode == KeyCode.Mouse1)
                {
                    if (key.state == KeyEvent.State.Up)
                    {
                        DeselectInteractableBeingBuilt();
                    }
                }
                else if(key.keyCode == KeyCode.R)
                {
                    if (key.state == KeyEvent.State.Up)
                    {
                        RotateObjectBeingPlaced(-90);
                        // Dirty so the rotated footprint is checked again on the next Update; R
                        // turns -90 degrees and T +90, with the pattern rotated the same way.
                        m_isDirty = true;

                        //Update the interactable construction pattern accordingly
                        if (InteractableBeingBuilt)
                        {
                            InteractableBeingBuilt.GetComponent<Interactable>().RotatePatternLeft();
                        }
                    }
                }
                else if(key.keyCode == KeyCode.T)
                {
                    if (key.state == KeyEvent.State.Up)
                    {
                        RotateObjectBeingPlaced(90);
                        m_isDirty = true;
                        
                        //Update the interactable construction pattern accordingly
                        if (InteractableBeingBuilt)
                        {
                            InteractableBeingBuilt.GetComponent<Interactable>().RotatePatternRight();
                        }
                    }
                }
            }
        }
    }
}
