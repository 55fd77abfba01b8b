/*
 * A visitor actor with four clamped stats that each change by their tick rate once a second while
 * enabled. Idle scores the needs set from the current and maximum stat values, and falls back to a
 * random want when the score is below wantsThreshold or no need fits. The chosen task's goal is
 * bound to this visitor. Update runs the state machine and toggles the hunger and sleep icons.
 */
using Selmelix.AI;
using Selmelix.Variables;
using UnityEngine;

namespace Selmelix.Actors
{
    public class Visitor : Actor
    {
        [Header("Visitor")]
        [SerializeField]
        private VisitorArchType _archType;
        [SerializeField]
        private VisitorType _visitorType;
        [SerializeField]
        private Stat _health;
        [SerializeField]
        private Stat _stamina;
        [SerializeField]
        private Stat _hunger;
        [SerializeField]
        private Stat _time;

        [Header("Task Selection")]
        [Tooltip("Random flat weight offset used by task selection")]
        [SerializeField]
        private FloatReference _minRandomWeightOffset;
        [SerializeField]
        private FloatReference _maxRandomWeightOffset;

        [Header("Prefab References")]
        [SerializeField]
        private GameObject hungerIcon;
        [SerializeField]
        private GameObject sleepIcon;
        [SerializeField]
        private float whenToShowIcons = 50;


        public Stat health => _health;
        public Stat stamina => _stamina;
        public Stat hunger => _hunger;
        public Stat time => _time;

        public VisitorArchType archType => _archType;
        public VisitorType visitorType => _visitorType;

        /// <summary>
        /// Hides Actor.Update, so it repeats the _run check and the state machine tick itself
        /// before toggling the icons.
        /// </summary>
        protected void Update()
        {
            if (!_run)
                return;

            _stateMachine.Update(this);

            // An icon shows while its stat is strictly below the threshold. With the default of
            // 50, a hunger of 49 shows the icon and 50 hides it.
            if(hunger.currentValue < whenToShowIcons)
            {
                hungerIcon.SetActive(true);
            }
            else
            {
                hungerIcon.SetActive(false);
            }

            if (stamina.currentValue < whenToShowIcons)
            {
                sleepIcon.SetActive(true);
            }
            else
            {
                sleepIcon.SetActive(false);
            }
        }

        protected override void OnValidate()
        {
            base.OnValidate();

            _health.OnValidate();
            _stamina.OnValidate();
            _hunger.OnValidate();
            _time.OnValidate();
        }

        protected override void Start()
        {
            base.Start();

            // The stats are randomised within their offsets after base Start. Until then they hold
            // the start values copied by OnValidate.
            _health.Init();
            _stamina.Init();
            _hunger.Init();
            _time.Init();
        }

        private void OnEnable()
        {
            // Begins one second after enable and repeats every second. CancelInvoke in OnDisable
            // stops it.
            InvokeRepeating("TickVitals", 1, 1);
        }

        private void OnDisable()
        {
            CancelInvoke();
        }

        protected override void Awake()
        {
            base.Awake();
        }

        public override void Idle()
        {
            Task task = null;
            TaskWeights weights;

            weights = new TaskWeights();

            weights.health = _health.currentValue;
            weights.hunger = _hunger.currentValue;
            weights.stamina = _stamina.currentValue;

            weights.maxHealth = _health.maxValue;
            weights.maxHunger = _hunger.maxValue;
            weights.maxStamina = _stamina.maxValue;

            // All three stats get the same weight modifier of 100 in the task scoring.
            weights.healthWeightModifier = 100;
            weights.hungerWeightModifier = 100;
            weights.staminaWeightModifier = 100;

            weights.minRandomOffset = _minRandomWeightOffset;
            weights.maxRandomOffset = _maxRandomWeightOffset;

            float value = _needs.GetTask(out task, weights);

            // A want replaces the need both when the score is below the threshold and when the
            // needs set found nothing.
            if (value < wantsThreshold || task == null)
            {
                task = _wants.GetRandomTask();
            }

            currentTask = task;

            // A score below -100000 cancels the task entirely, even a want picked above, so the
            // visitor has no task after this call.
            if (value < -100000)
            {
                currentTask = null;
            }
            else if (task != null)
            {
                _destinationInteractable = currentTask.GetGoal(transform.position, distanceModifier, inUsePenalty);
                _destinationInteractable.BindActor(this);
            }
        }

        //Condition to remove visitor from system
        public bool IsReadyToLeave()
        {
            // Time is clamped at 0, so this turns true once time has ticked down to its floor.
            if (time.currentValue <= 0)
            {
                return true;
            }

            return false;
        }

        #region Stat methods -----------

        private void TickVitals()
        {
            _health.Tick();
            _stamina.Tick();
            _hunger.Tick();
            _time.Tick();
        }

        #endregion
    }
}
