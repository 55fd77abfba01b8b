/*
 * Drives a NavMesh character whose movement comes from root motion. OnAnimatorMove turns the
 * Animator's per-frame displacement into agent velocity, and UpdateNavMeshAgent picks the speed
 * parameter each frame. Start defers DelayedStart, which records the spawn tile, starts the state
 * machine, enables the agent and sets _run so Update begins ticking. The public methods form a
 * task cycle: Idle (overridden in subclasses) selects a task, SetTaskAsDestination or RandomPoint
 * sets a target, InteractWithGoal starts the interaction, and CompleteTask clears the task and
 * goal. Most methods that change _hasArrived also copy it into the Animator's HasArrived bool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Selmelix.Grid;
using Selmelix.AI.StateMachines;
using Selmelix.Interactables;
using Selmelix.AI;
using Selmelix.Variables;

namespace Selmelix.Actors
{
    /// <summary>
    /// Start turns off agent rotation and OnAnimatorMove feeds animator displacement into the
    /// agent, so an Animator is expected next to the required NavMeshAgent.
    /// </summary>
    [RequireComponent(typeof(NavMeshAgent))]
    [SelectionBase]
    public class Actor : MonoBehaviour
    {
        /// <summary>
        /// Filled by OnValidate in the editor, and again in Awake if the serialized reference is
        /// empty.
        /// </summary>
        [HideInInspector, SerializeField]
        protected Animator _animator;
        [HideInInspector, SerializeField]
        protected NavMeshAgent _agent;
        /// <summary>
        /// Started in DelayedStart and ticked from Update with this actor as its argument.
        /// </summary>
        [SerializeField]
        protected StateMachine _stateMachine;

        /// <summary>
        /// Awake overwrites this with a generated full name, so the inspector value is not kept at
        /// runtime.
        /// </summary>
        [SerializeField]
        protected string _name = "FirstName LastName";

        [Header("Task Selection")]
        [SerializeField]
        protected TaskSet _needs;
        [SerializeField]
        protected TaskSet _wants;
        [Tooltip("Below this value the actor will execute a want instead of a need")]
        [SerializeField]
        protected FloatReference wantsThreshold;
        [Tooltip("Penalty interactables get for being far away, e.g. for a distance modifier of 1 the interactable weight is decreased by 1 for every unit(1m) in distance.")]
        [SerializeField]
        protected FloatReference distanceModifier;
        [Tooltip("Flat value that is deducted if the interactable is currently in use.")]
        [SerializeField]
        protected FloatReference inUsePenalty;

        [Header("Locomotion")]
        [SerializeField]
        private float _turnSmoothing = 15f;
        // A smoothing that stops the character from turning.
        [SerializeField]
        private float _speedDampTime = 0.1f;
        // The damping for the speed parameter
        [SerializeField]
        private float _slowingSpeed = 0.175f;
        // The speed the character will move during the slowing state.
        [SerializeField]
        private float _turnSpeedThreshold = 0.5f;
        // The character's current turning speed must be lower than this value to be able to stop turning and continue onto the next state.

        [Header("Other")]
        [SerializeField]
        private bool _printDebug;
        [SerializeField]
        private bool _drawDebugRays;

        private readonly int hashSpeedPara = Animator.StringToHash("Speed");
        // The hash of the "Speed" parameter.

        public bool isInteracting => _isInteracting;
        public StateMachine stateMachine => _stateMachine;

        // Movement
        private const float stopDistanceProportion = .1f;
        // Agent remaining distance must be <= this * agentStoppingDistance.
        private const float navMeshSampleDistance = 4f;
        /// <summary>
        /// Seconds that Start waits before DelayedStart enables the agent and starts the state
        /// machine.
        /// </summary>
        private const float startDelay = .1f;

        /// <summary>
        /// Set by a subclass Idle and cleared by CompleteTask. HasTask reports whether it is
        /// non-null.
        /// </summary>
        protected Task currentTask;
        /// <summary>
        /// Only the Transform overload of SetDestination sets this, and the Vector3 overload clears
        /// it. When it is set, Stopping and Slowing snap to its position and rotation instead of
        /// the agent destination.
        /// </summary>
        private Transform _currentDestination;
        /// <summary>
        /// The interactable bound to this actor. While it is non-null, SetTaskAsDestination keeps
        /// it rather than choosing a new goal, until CompleteTask clears it.
        /// </summary>
        protected Interactable _destinationInteractable;

        /// <summary>
        /// Stays null if DelayedStart finds no tile under the actor.
        /// </summary>
        private Transform _spawnLocation;
        private bool _isInteracting;
        /// <summary>
        /// False until DelayedStart finishes, so Update does not tick the state machine before
        /// then.
        /// </summary>
        protected bool _run;
        private bool _hasArrived = true;
        // variable to see if the destination has been reached.
        private bool _goingHome;
        /// <summary>
        /// Set by ActorQueue.Push and cleared by ReleaseFromQueue.
        /// </summary>
        public bool InQueue;
        /// <summary>
        /// RandomPoint clears this. DecreaseIdleTime restores it once randomPosIdleTime, which
        /// RandomPoint resets to randomPosSuspendTime, counts down to zero.
        /// </summary>
        protected bool _canGoToRandomPos = true;
        protected float randomPosIdleTime;
        [SerializeField]
        private float randomPosSuspendTime = 10f;
        /// <summary>
        /// When every room tile is occupied, RandomPoint uses this as the radius of its random
        /// sphere offset and of its NavMesh sample search.
        /// </summary>
        [SerializeField]
        private float randomPosWalkRadius = 10f;

        //Player
        [SerializeField]
        private CurrencyVariable galacticRatingReference;
        /// <summary>
        /// Die adds this amount to galacticRatingReference.
        /// </summary>
        [SerializeField]
        private int ratingChangeOnDeath;
        [SerializeField]
        private GameObject visitorWorldCanvas;
        /// <summary>
        /// VisualiseTaskProgression fills this from 0 to 1.
        /// </summary>
        [SerializeField]
        private Image radialProgressionBar;
        [SerializeField]
        private GameObject deathParticle;

        //Player Actions
        [SerializeField]
        private Sets.TileRuntimeSet roomTiles;

        //Other variable from previous project not used atm
        public float arriveDistance = 1;

        /// <summary>
        /// Caches the sibling components at edit time so the hidden serialized fields are filled
        /// before play.
        /// </summary>
        protected virtual void OnValidate()
        {
            _agent = GetComponent<NavMeshAgent>();
            _animator = GetComponent<Animator>();
        }

        protected virtual void Awake()
        {
            if(!_agent)
                _agent = GetComponent<NavMeshAgent>();
                
            if(!_animator)
                _animator = GetComponent<Animator>();

            _name = RandomNameGenerator.GenerateFullName();
        }

        protected virtual void Start()
        {
            // Moving, Slowing, Stopping and InteractWithGoal set the rotation, so the agent must
            // not rotate the actor as well.
            _agent.updateRotation = false;

            // UpdateNavMeshAgent's raycasts use this tag to recognise other actors.
            gameObject.tag = "Actor";

            Invoke("DelayedStart", startDelay); //prevents teleporting to centerpoint
                                         // Bug may occur also on Y-Axis.
        }

        /// <summary>
        /// Runs once, startDelay seconds after Start. The spawn tile comes from the first
        /// GridContainer found in the scene.
        /// </summary>
        protected virtual void DelayedStart()
        {
            Tile tile = FindObjectOfType<GridContainer>().GetTileIndexFromWorldPosition(transform.position);

            if(tile)
            {
                _spawnLocation = tile.transform;
            }

            _stateMachine.Start();
            // _run is set last, so Update never ticks before the state machine has started and the
            // agent is enabled.
            _agent.enabled = true;

            _run = true;
        }

        /// <summary>
        /// The animator's displacement divided by frame time becomes the agent velocity. For
        /// example, 0.05 m over 0.02 s gives 2.5 m/s. When deltaTime is zero the division cannot be
        /// made, so velocity is zeroed instead.
        /// </summary>
        private void OnAnimatorMove()
        {
            // Set the NavMeshAgent's velocity to the change in position since the last frame, determined by the Animator.
            if (Time.deltaTime != 0)
                _agent.velocity = _animator.deltaPosition / Time.deltaTime;
            else
                _agent.velocity = Vector3.zero;
        }

        /// <summary>
        /// Visitor declares its own Update that repeats this check and also toggles its icons.
        /// </summary>
        protected void Update()
        {
            if (!_run)
                return;

            _stateMachine.Update(this);
        }

        /// <summary>
        /// Shows the world canvas and fills the radial bar by deltaTime/duration at the end of each
        /// frame, then hides the canvas. With a duration of 2 at 60 fps, each step adds about
        /// 0.0083.
        /// </summary>
        public IEnumerator VisualiseTaskProgression(float duration)
        {
            visitorWorldCanvas.SetActive(true);

            float t = 0;

            while (t < 1)
            {
                t += (1 / duration) * Time.deltaTime;
                radialProgressionBar.fillAmount = t;
                yield return new WaitForEndOfFrame();
            }

            visitorWorldCanvas.SetActive(false);
        }

        // Actor states
        public virtual void Idle()
        {

        }

        /// <summary>
        /// Counts down the idle period that RandomPoint set, and reopens random wandering at zero
        /// or below. It has to be called every frame for the countdown to follow real time.
        /// </summary>
        public void DecreaseIdleTime()
        {
            randomPosIdleTime -= Time.deltaTime;

            if (randomPosIdleTime <= 0)
            {
                _canGoToRandomPos = true;
            }
        }

        /// <summary>
        /// Teleports to the bound interactable's anchor, so _destinationInteractable must be set.
        /// </summary>
        public void NailToInteractionAnchor()
        {
            transform.position = _destinationInteractable.interactionAnchor;
        }

        /// <summary>
        /// Teleports to the spawn tile recorded in DelayedStart.
        /// </summary>
        public void NailToHome()
        {
            transform.position = _spawnLocation.position;
        }

        /// <summary>
        /// Marks arrival and interaction, then asks the bound interactable to accept this actor. If
        /// it accepts, the progress bar runs for the interaction duration and the actor turns to
        /// face it. If there is no goal, or Interact returns false, the task completes at once,
        /// which also clears _isInteracting and the goal.
        /// </summary>
        public void InteractWithGoal()
        {
            _hasArrived = true;
            _animator.SetBool("HasArrived", _hasArrived);
            _isInteracting = true;

            bool foundInteraction = false;

            if( _destinationInteractable )
            {
                foundInteraction = _destinationInteractable.Interact(this);

                if (foundInteraction)
                {
                    StartCoroutine(VisualiseTaskProgression(_destinationInteractable.interactionDurtation));

                    Vector3 fromLine = transform.forward;
                    Vector3 toLine = (_destinationInteractable.transform.position - transform.position);
                    toLine.y = 0;

                    // Turns the actor in world space to face the interactable, staying level.
                    transform.rotation = Quaternion.FromToRotation(fromLine, toLine) * transform.rotation;
                }
            }

            if (!foundInteraction)
            {
                CompleteTask();
            }
        }

        /// <summary>
        /// Picks a goal only if none is bound yet. A null goal is bound to nothing and logged.
        /// </summary>
        public void SetTaskAsDestination()
        {
            if (!_destinationInteractable)
            {
                _destinationInteractable = currentTask.GetGoal(transform.position, distanceModifier, inUsePenalty);
                if (_destinationInteractable)
                    _destinationInteractable.BindActor(this);
            }
            if (!_destinationInteractable)
            {
                Debug.LogError("no destination!!");
                return;
            }

            // Heads for the position the interactable hands out for its queue, not for its anchor.
            SetDestination(_destinationInteractable.GetPositionInQueue());
        }

        /// <summary>
        /// Prefers a random unoccupied room tile. Only when no tile is free does it sample the
        /// NavMesh near a random point within randomPosWalkRadius. Afterwards it starts the idle
        /// countdown and blocks further random moves.
        /// </summary>
        public void RandomPoint()
        {
            Vector3 randomPos = Vector3.zero;

            List<Tile> notOccupied = new List<Tile>();

            foreach (Tile tile in roomTiles.Items)
            {
                if (!tile.IsOccupied)
                    notOccupied.Add(tile);
            }

            if (notOccupied.Count == 0)
            {
                Vector3 rndPos = Random.insideUnitSphere * randomPosWalkRadius;
                rndPos += transform.position;

                NavMeshHit hit;
                // Area mask 1 limits the sample to the NavMesh area in bit 0.
                NavMesh.SamplePosition(rndPos, out hit, randomPosWalkRadius, 1);
                randomPos = hit.position;
            }
            else
            {
                // The integer Random.Range excludes its maximum, so any index from 0 to Count-1
                // can be picked.
                int rnd = Random.Range(0, notOccupied.Count);
                randomPos = notOccupied[rnd].transform.position;
            }

            SetDestination(randomPos);
            randomPosIdleTime = randomPosSuspendTime;
            _hasArrived = false;
            _canGoToRandomPos = false;
        }

        /// <summary>
        /// Clears any transform target so arrival uses the agent destination, then resumes the
        /// agent. While the actor is going home the call is ignored.
        /// </summary>
        public void SetDestination(Vector3 position)
        {
            if (_goingHome)
                return;

            _hasArrived = false;
            _animator.SetBool("HasArrived", _hasArrived);
            _currentDestination = null;
            _agent.SetDestination(position);
            _agent.isStopped = false;
        }

        /// <summary>
        /// GoHome uses this transform target. Unlike the public overload it ignores _goingHome.
        /// Inside this method the parameter hides the component's own transform.
        /// </summary>
        private void SetDestination(Transform transform)
        {
            _hasArrived = false;
            _animator.SetBool("HasArrived", _hasArrived);
            _currentDestination = transform;
            _agent.SetDestination(transform.position);
            _agent.isStopped = false;
        }

        /// <summary>
        /// Requires a bound interactable.
        /// </summary>
        public void EnterQueue()
        {
            _destinationInteractable.EnterQueue(this);
        }

        /// <summary>
        /// Resets the arrival and interaction flags and drops both the task and the goal, so the
        /// next Idle and SetTaskAsDestination start fresh.
        /// </summary>
        public virtual void CompleteTask()
        {
            _hasArrived = false;
            _animator.SetBool("HasArrived", _hasArrived);
            _isInteracting = false;

            currentTask = null;
            _destinationInteractable = null;
        }

        public void GoHome()
        {
            // Set before routing, so that later Vector3 SetDestination calls cannot override the
            // trip home.
            _goingHome = true;
            SetDestination(_spawnLocation);
        }

        // Debug
        public void Say(string message)
        {
            if (_printDebug)
                Debug.Log(message);
        }

        /// <summary>
        /// Deactivating stops updates at once, while Destroy takes effect only at the end of the
        /// frame.
        /// </summary>
        public void Dissapear()
        {
            gameObject.SetActive(false);
            Destroy(gameObject);
        }

        public void Die()
        {
            UI.Tutorial.death = true;

            // The rating change is applied only when a rating variable is assigned. The particle
            // spawn and destruction happen either way.
            if (galacticRatingReference) //Debug reference purpose
            {
                galacticRatingReference.ApplyChange(ratingChangeOnDeath, transform.position);
            }

            Instantiate(deathParticle, transform.position, Quaternion.identity);
            gameObject.SetActive(false);
            Destroy(gameObject);
        }

        public void ReleaseFromQueue()
        {
            InQueue = false;
        }

        /// <summary>
        /// Steering stops once the actor has arrived, so a queued actor that reached its slot no
        /// longer moves.
        /// </summary>
        public void UpdateQueuePosition()
        {
            if (!HasArrivedAtTask())
                UpdateNavMeshAgent();
        }

        // Actions
        public void UpdateNavMeshAgent()
        {
            if (_agent.pathPending)
                return;
            
            Debug.DrawLine(transform.position, _agent.destination, Color.cyan);

            Vector3 position = transform.position + Vector3.up;

            Ray forwardCenter = new Ray(position, transform.forward);
            Ray forwardLeft = new Ray(position, (transform.forward - transform.right * .5f));
            Ray forwardRight = new Ray(position, (transform.forward + transform.right * .5f));

            RaycastHit hit;

            if(Physics.Raycast(forwardCenter, out hit, .8f))
            {
                if (hit.transform.tag == "Actor")
                {
                    Actor otherActor = hit.transform.GetComponent<Actor>();

                    Debug.DrawLine(position, position + transform.forward * .8f, Color.green);
                    Debug.DrawLine(position, position + ((transform.forward - transform.right * .5f)).normalized * .7f, Color.red);
                    Debug.DrawLine(position, position + ((transform.forward + transform.right * .5f)).normalized * .7f, Color.red);

                    if (otherActor && otherActor.isInteracting && otherActor._destinationInteractable == _destinationInteractable)
                    {
                        _animator.SetFloat(hashSpeedPara, 0f, _speedDampTime, Time.deltaTime);
                        return;
                    }
                }
            }
            else if (Physics.Raycast(forwardLeft, out hit, .7f))
            {
                if (hit.transform.tag == "Actor")
                {
                    Actor otherActor = hit.transform.GetComponent<Actor>();

                    Debug.DrawLine(position, position + transform.forward * .8f, Color.red);
                    Debug.DrawLine(position, position + ((transform.forward - transform.right * .5f)).normalized * .7f, Color.green);
                    Debug.DrawLine(position, position + ((transform.forward + transform.right * .5f)).normalized * .7f, Color.red);

                    if (otherActor && otherActor.isInteracting && otherActor._destinationInteractable == _destinationInteractable)
                    {
                        _animator.SetFloat(hashSpeedPara, 0f, _speedDampTime, Time.deltaTime);
                        return;
                    }
                }
            }
            else if (Physics.Raycast(forwardRight, out hit, .7f))
            {
                if (hit.transform.tag == "Actor")
                {
                    Actor otherActor = hit.transform.GetComponent<Actor>();

                    Debug.DrawLine(position, position + transform.forward * .8f, Color.red);
                    Debug.DrawLine(position, position + ((transform.forward - transform.right * .5f)).normalized * .7f, Color.red);
                    Debug.DrawLine(position, position + ((transform.forward + transform.right * .5f)).normalized * .7f, Color.green);

                    if (otherActor && otherActor.isInteracting && otherActor._destinationInteractable == _destinationInteractable)
                    {
                        _animator.SetFloat(hashSpeedPara, 0f, _speedDampTime, Time.deltaTime);
                        return;
                    }
                }
            }
            else if (_drawDebugRays)
            {
                Debug.DrawLine(position, position + transform.forward * .8f, Color.red);
                Debug.DrawLine(position, position + ((transform.forward - transform.right * .5f)).normalized * .7f, Color.red);
                Debug.DrawLine(position, position + ((transform.forward + transform.right * .5f)).normalized * .7f, Color.red);
            }
            // Check the speed parameter and adjust it accordingly.
            float speed = _agent.desiredVelocity.magnitude;

            // With a stoppingDistance of 1: a remaining distance of 0.05 means Stopping, 0.6 means
            // Slowing, and 3 with a desired speed above 0.5 means Moving. Below that threshold the
            // speed stays at the desired magnitude and the actor does not turn.
            if (_agent.remainingDistance <= _agent.stoppingDistance * stopDistanceProportion)            
                Stopping(out speed);            
            else if (_agent.remainingDistance <= _agent.stoppingDistance)            
                Slowing(out speed, _agent.remainingDistance);            
            else if (speed > _turnSpeedThreshold)            
                Moving();            

            _animator.SetFloat(hashSpeedPara, speed, _speedDampTime, Time.deltaTime);
        }

        /// <summary>
        /// Halts the agent, snaps exactly onto the target (and onto its rotation when the target is
        /// a transform), reports speed 0 and marks arrival.
        /// </summary>
        private void Stopping(out float speed)
        {
            _agent.isStopped = true;

            if (_currentDestination)
                transform.position = _currentDestination.position;
            else
                transform.position = _agent.destination;
            
            speed = 0f;

            if (_currentDestination)
                transform.rotation = _currentDestination.rotation;

            _hasArrived = true;
            _animator.SetBool("HasArrived", _hasArrived);
        }

        /// <summary>
        /// Halts path following and moves straight toward the target at _slowingSpeed m/s. The
        /// proportion rises from 0 at the edge of stoppingDistance to 1 at the target. For example,
        /// stoppingDistance 1 and a remaining 0.6 give 0.4, so speed is 0.175 × 0.6 = 0.105.
        /// </summary>
        private void Slowing(out float speed, float distanceToDestination)
        {
            _agent.isStopped = true;
            float proportionalDistance = 1f - distanceToDestination / _agent.stoppingDistance;
            Quaternion targetRotation = transform.rotation;
            
            transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, proportionalDistance);

            if (_currentDestination)
                transform.position = Vector3.MoveTowards(transform.position, _currentDestination.position, _slowingSpeed * Time.deltaTime);
            else
                transform.position = Vector3.MoveTowards(transform.position, _agent.destination, _slowingSpeed * Time.deltaTime);
            
            speed = Mathf.Lerp(_slowingSpeed, 0f, proportionalDistance);
        }

        /// <summary>
        /// Only turns the actor, because root motion supplies the position. Each frame it blends
        /// _turnSmoothing × deltaTime of the way, about 15 × 0.016 ≈ 0.24 of the remaining angle.
        /// </summary>
        private void Moving()
        {
            Quaternion targetRotation = Quaternion.LookRotation(_agent.desiredVelocity);
            transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation,_turnSmoothing * Time.deltaTime);
        }

        // Public Query Methods
        public void SetArriveDistance(float value)
        {
            arriveDistance = value;
        }

        public bool IsInQueue()
        {
            return InQueue;
        }

        public bool HasTask()
        {
            return (currentTask != null);
        }

        /// <summary>
        /// Unity's Vector3 equality tolerates only tiny differences, so this is mainly true after
        /// Stopping snaps the transform onto the agent destination.
        /// </summary>
        public bool IsAtRandomPosition()
        {
            return (_agent.destination == transform.position);
        }

        public bool HasArrivedAtTask()
        {
            return _hasArrived;
        }

        public bool IsActive()
        {
            return _run;
        }

        public string GetName()
        {
            return _name;
        }

        public string GetDescription()
        {
            return "My Description";
        }

        public float GetMovementSpeed()
        {
            return 1f;
        }

        public float GetHapiness()
        {
            return 100f;
        }

        public int GetAge()
        {
            return 30;
        }

        public int GetMoney()
        {
            return 100;
        }

        public bool CanGoToRandomPos()
        {
            return _canGoToRandomPos;
        }
    }
}
