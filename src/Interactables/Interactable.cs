using UnityEngine;
using System;
using Selmelix.Variables;
using System.Collections.Generic;
using Selmelix.Actors;
using Selmelix.AI.StateMachines;

namespace Selmelix.Interactables
{
    /// <summary>
    /// Skript used on interacable builables (vending machines, beds, playground, etc.)
    /// </summary>
    [System.Serializable]
    [SelectionBase]
    public class Interactable : MonoBehaviour
    {
        /// <summary>
        /// Filled from the same GameObject in OnValidate and again in Awake if still null, so it
        /// need not be assigned by hand.
        /// </summary>
        [HideInInspector, SerializeField]
        private Animator _animator;

        [SerializeField]
        private StateMachine _stateMachine;

        [SerializeField]
        private bool _updateStateMachine = true;

        [SerializeField]
        private float _interactionDurtation = 0.5f;

        [Header("Interaction")]
        [SerializeField, Tooltip("Location that an actor has to go to for the interaction.")]
        private Vector3 _interactionAnchor;

        /// <summary>
        /// Every Interactable adds itself in Awake and removes itself in OnDestroy, so the list
        /// holds only live instances.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        public static List<Interactable> s_Interactables = new List<Interactable>();

        [SerializeField]
        private bool _isBroken;

        [SerializeField]
        private float _breakChance;

        /// <summary>
        /// Added to the break chance after each use that did not break the machine, so machines
        /// grow less reliable until they break, which resets the chance to zero.
        /// </summary>
        [SerializeField]
        private float _breakChanceIncrease = 0.01f;

        [SerializeField]
        private bool _canBeBroken = true;

        [Header("Settings")]
        [SerializeField]
        private int _buildingCost = 2;

        [SerializeField]
        private int _powerUsage = 2;

        [SerializeField]
        private bool m_requiresPower;

        [SerializeField]
        private bool m_isPlaced;

        [Header("Prefab References")]
        [SerializeField]
        private GameObject statusPowerIcon;

        [SerializeField]
        private GameObject statusRepairIcon;

        public GameObject breakingDownPrefab;

        [Header("Interactable Size")]
        [SerializeField, Tooltip("Element 0 = top; Element 1 = right;\r\nElement 2 = bottom; Element 3 = left;\r\nValues >=0.\r\nSize should always be 4.")]
        public int[] Dimensions = new int[4];

        [Header("Other")]
        [SerializeField]
        private bool debugLog = false;

        [SerializeField]
        private bool m_debugDraw;

        [Header("Interaction Changes")]
        [SerializeField]
        private IntReference healthOnStart;

        [SerializeField]
        private IntReference staminaOnStart;

        [SerializeField]
        private IntReference hungerOnStart;

        [SerializeField]
        private IntReference healthOnExit;

        [SerializeField]
        private IntReference staminaOnExit;

        [SerializeField]
        private IntReference hungerOnExit;

        [SerializeField]
        private IntReference costOnUsage;

        [SerializeField]
        private IntReference ratingOnUsage;

        [Header("Global References")]
        [SerializeField]
        private CurrencyVariable money;

        [SerializeField]
        private CurrencyVariable rating;

        [SerializeField]
        private InteractableRuntimeSet brokenInteractables;

        //PRIVATE
        private ActorQueue queue;

        private Actor _actorOnWay;

        private float _interactionTime;

        private bool _interactionCompleted;

        private Actor _user;

        //PUBLIC
        public int buildingCost => _buildingCost;

        public int powerUsage => _powerUsage;

        /// <summary>
        /// World-space anchor; the stored offset is local to the position but is rotated separately
        /// by RotateAnchorAroundPivot.
        /// </summary>
        public Vector3 interactionAnchor => _interactionAnchor + transform.position;

        public bool inUse => _user != null;

        public bool isBroken => _isBroken;

        public float interactionDurtation => _interactionDurtation;

        /// <summary> Holds whether an interactable is powered or not. </summary>
        public bool IsPowered
        {
            // Machines that need no power always count as powered. Otherwise any placed, unbroken
            // generator whose position lies within its range is enough.
            get
            {
                if (!m_requiresPower) { return true; }
                // Destroyed generators can stay in the static list as Unity-null entries, so those
                // are skipped rather than removed here.
                for (int i = Generator.s_Generators.Count - 1; i >= 0; i--)
                {
                    Generator gen = Generator.s_Generators[i];
                    if (!gen) { continue; }
                    if (gen.AttachedInteractable.IsPlaced == false) { continue; }
                    if (gen.IsBroken) { continue; }
                    if (Vector3.Distance(transform.position, gen.transform.position) <= gen.Range) { return true; }
                }
                return false;
            }
        }

        /// <summary> Is this selected?</summary>
        public bool IsSelected
        {
            get
            {
                // Looks up the object by name on every read, so it returns false when no object
                // named "Managers" exists and is costly in per-frame use.
                GameObject managers = GameObject.Find("Managers");
                if (!managers) { return false; }
                return managers.GetComponent<Selmelix.Input.SelectionHandling>().selectedInteractable == this;
            }
        }

        /// <summary> Is this being placed?</summary>
        public bool IsBeingPlaced
        {
            get
            {
                GameObject managers = GameObject.Find("Managers");
                if (!managers) { return false; }
                return (managers.GetComponent<Selmelix.Construction.InteractableConstruction>().InteractableBeingBuilt == this.gameObject);
            }
        }

        /// <summary> Is this placed? </summary>
        public bool IsPlaced { get { return m_isPlaced; } set { m_isPlaced = value; } }

        /// <summary> Does this require power? </summary>
        public bool RequiresPower { get { return m_requiresPower; } }

        /// <summary> Does this interactable operate? Works only with generators and interactables. </summary>
        public bool CanOperate { get { return IsPowered && !isBroken && IsPlaced; } }

        /// <summary> Returns the vector that the actor needs to go to in order to observe the specified interactable. </summary>
        public Vector3 GetPositionInQueue()
        {
            return queue.Position;
        }

        /// <summary> Returns true if any Actor has reserved this interactable. </summary>
        public bool IsOccupied()
        {
            if (_user) { return true; }
            if (_actorOnWay) { return true; }
            return false;
        }

        /// <summary> Is debug drawing enabled for this interactable? </summary>
        public bool DebugDraw 
        {
            get 
            {
                return m_debugDraw;
            } 
        }

        /// <summary> Index values in the pathfinding array on which this interactable takes space (upper left corner). </summary>
        public Vector2Int UpperLeftCornerWorld { get { return new Vector2Int(Mathf.Clamp(Dimensions[0], 0, int.MaxValue), Mathf.Clamp(Dimensions[3], 0, int.MaxValue)); } }

        /// <summary> Sells this object. </summary>
        public void Sell()
        {
            money.ApplyChange(buildingCost, this.transform.position);

            Destroy(this.gameObject);
        }

        /// <summary> Index values in the array on which this interactable takes space (upper left corner). </summary>
        public Vector2Int UpperLeftCornerArray { get { Vector2Int temp = UpperLeftCornerWorld; return new Vector2Int(temp.y, temp.x); } }

        /// <summary> Index values in the pathfinding array on which this interactable takes space (lower right corner). </summary>
        public Vector2Int LowerRightCornerWorld { get { return new Vector2Int(Mathf.Clamp(Dimensions[2], 0, int.MaxValue), Mathf.Clamp(Dimensions[1], 0, int.MaxValue)); } }

        /// <summary> Index values in the array on which this interactable takes space (lower right corner). </summary>
        public Vector2Int LowerRightCornerArray { get { Vector2Int temp = LowerRightCornerWorld; return new Vector2Int(temp.y, temp.x); } }

        /// <summary> Returns if this interactable is being used. </summary>
        public bool InUse()
        {
            return _user != null;
        }

        /// <summary> Returns true if interaction has compleated. </summary>
        public bool HasCompletedInteraction()
        {
            return _interactionCompleted;
        }

        private void OnValidate()
        {
            _animator = GetComponent<Animator>();
            // Fixed at four entries; a shorter array throws here.
            for (int i = 0; i < 4; i++)
            {
                if (Dimensions[i] < 0) { Dimensions[i] = -Dimensions[i]; }
            }
        }

        private void OnDisable()
        {
            // Removed from the broken set whenever disabled, so a disabled broken machine is no
            // longer offered to staff for repair.
            brokenInteractables.Remove(this);
        }

        private void Awake()
        {
            if (_animator == null) { _animator = GetComponent<Animator>(); }
            s_Interactables.Add(this);
        }

        private void OnDestroy()
        {
            s_Interactables.Remove(this);
        }

        private void Start()
        {
            if (_updateStateMachine)
                _stateMachine.Start();

            // The queue position is taken once at Start, so later moves or anchor rotations do not
            // move the queue.
            queue = new ActorQueue(_interactionAnchor + transform.position);
        }

        public void Say(string s)
        {
            if(debugLog)
                Debug.Log(s);
        }

        /// <summary>Reserves the interactable for specified actor.</summary>
        public void BindActor(Actor actor)
        {
            _actorOnWay = actor;
        }

        private void Update()
        {
            if (_updateStateMachine)
                _stateMachine.Update<Interactable>(this);

            // Shows the power icon only while an unpowered machine that needs power is on screen.
            if (RequiresPower) { statusPowerIcon.SetActive(!IsPowered); }
            Say("Status: Operates - " + CanOperate);
        }

        public void RotateAnchorAroundPivot(float degrees)
        {
            _interactionAnchor = Quaternion.AngleAxis(degrees, this.transform.up) * _interactionAnchor;
        }

        /// <summary> Initiates the interaction with the specified actor. Returns true of success; false otherwise. </summary> 
        public bool Interact(Actor actor)
        {
            // A mismatched actor is only logged; the interaction still proceeds if the machine is
            // free.
            if (actor != _actorOnWay) { Debug.LogError("Incorrect actor has attempted to use this"); }
            if (!inUse)
            {
                Visitor visitor = actor.GetComponent<Visitor>();
                if (visitor)
                {
                    // Only visitors are refused when the machine cannot operate; staff must still
                    // be able to use a broken or unpowered machine to repair it. The refused head
                    // leaves the queue, so the next in line is served.
                    if (!CanOperate) { DropHead(); return false; }
                    _actorOnWay = null;
                    _user = actor;
                    _interactionTime = 0;
                    _interactionCompleted = false;
                    visitor.hunger.ApplyChange(hungerOnStart);
                    visitor.stamina.ApplyChange(staminaOnStart);
                    visitor.health.ApplyChange(healthOnStart);

                    // Charged at the start of use, before the interaction completes.
                    money.ApplyChange(costOnUsage.value, transform.position);
                }
                else
                {

                    _actorOnWay = null;
                    _user = actor;
                    _interactionTime = 0;
                    _interactionCompleted = false;
                }
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary> Updates the interaction </summary>
        public void InteractUpdate()
        {
            _interactionTime += Time.deltaTime;
            // Strictly greater, so with 0.5 s the flag sets on the first frame after half a second
            // has accumulated.
            if (_interactionTime > _interactionDurtation)
            {
                _interactionCompleted = true;
            }
        }

        public void InterruptInteraction()
        {
            
        }

        /// <summary> Immediately breaks down the interactable </summary>
        public void Break()
        {
            // Unbreakable machines ignore both breaking and repair, so they never enter the broken
            // set.
            if (!_canBeBroken) { return; }
            // Break drops the current user and reserving actor, so anyone mid-interaction loses
            // the machine.
            queue.Flush();
            _actorOnWay = null;
            _user = null;
            brokenInteractables.Add(this);
            _breakChance = 0;
            _isBroken = true;
            Instantiate(breakingDownPrefab, transform.position, Quaternion.identity);
            statusRepairIcon.SetActive(true);
        }

        /// <summary> Repairs the broken down machine </summary>
        public void Repair()
        {
            if (!_canBeBroken) { return; }
            brokenInteractables.Remove(this);
            _isBroken = false;
            statusRepairIcon.SetActive(false);
        }

        /// <summary>Completes the interaction and applies the changes to the actor</summary>
        public void CompleteInteraction()
        {
            // No user means the interaction was cleared, for example by Break; state is reset and
            // the queue count still decremented.
            if (!_user)
            {
                _interactionTime = 0;
                _interactionCompleted = false;
                _user = null;
                TryBreak();
                queue.cnt--;
                return;
            }
            Visitor visitor = _user.GetComponent<Visitor>();
            if (visitor)
            {
                visitor.hunger.ApplyChange(hungerOnExit);
                visitor.stamina.ApplyChange(staminaOnExit);
                visitor.health.ApplyChange(healthOnExit);

                Say("COST: " + costOnUsage.value);
                rating.ApplyChange(ratingOnUsage.value, transform.position);
                
            }

            Staff staff = _user.GetComponent<Staff>();
            // Any staff use repairs the machine; the TryBreak after it can immediately break it
            // again.
            if (staff) 
            { 
                Repair();
            }

            _interactionTime = 0;
            _interactionCompleted = false;

            _user.CompleteTask();
            _user = null;
            // Popping advances the queue past the finished user.
            queue.Pop();
            queue.cnt--;
            TryBreak();
        }

        /// <summary> Rolls a dice and potentialy breaks down the machine. </summary>
        public bool TryBreak()
        {
            bool result = false;
            if (_canBeBroken && !_isBroken && IsPlaced)
            {
                // A break chance of 0.03 breaks roughly 3 of 100 uses; after each miss it grows by
                // _breakChanceIncrease.
                if (UnityEngine.Random.value < _breakChance)
                {
                    Break();
                    result = true;
                }
                else
                {
                    _breakChance += _breakChanceIncrease;
                }
            }
            Say("Tried to break. Broken: " + _isBroken + "; Break chance: " + _breakChance);
            return result;
        }

        /// <summary> Rotates the pattern one time anti-clockwise. </summary>
        public void RotatePatternLeft()
        {
            // Shifts each side's extent one slot down: top takes right, right takes bottom, bottom
            // takes left, left takes top.
            int temp = Dimensions[0];
            Dimensions[0] = Dimensions[1];
            Dimensions[1] = Dimensions[2];
            Dimensions[2] = Dimensions[3];
            Dimensions[3] = temp;
        }

        /// <summary> Rotates the pattern one time clockwise. </summary>
        public void RotatePatternRight()
        {
            int temp = Dimensions[0];
            Dimensions[0] = Dimensions[3];
            Dimensions[3] = Dimensions[2];
            Dimensions[2] = Dimensions[1];
            Dimensions[1] = temp;
        }

        public void EnterQueue(Actor actor)
        {
            queue.Push(actor);
        }

        public void GetActorFromQueue()
        {
            Actor head = queue.Head;
            // A head that is gone is dropped, so the next in line is served.
            if (head == null && queue.Count > 0) { DropHead(); }
            if (head == null) { return; }
            // The head is released only once it has reached the anchor; until then it stays at the
            // head.
            if (head.HasArrivedAtTask())
            {
                head.ReleaseFromQueue();
            }
        }

        /// <summary> Removes the head from the queue with its slot, as a completed use does. </summary>
        private void DropHead()
        {
            queue.Pop();
            queue.cnt--;
        }

        #region DEBUG

        public void OnDrawGizmos()
        {
            
        }

        #endregion
    }
}
