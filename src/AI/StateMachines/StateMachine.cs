/*
 * Runs a state machine stored as serializable data on some owning object. Start sets the current
 * index to the initial state and runs that state's entry action. Each Update then checks the
 * current state's transitions in array order and fires the first one whose conditions all hold.
 * Otherwise it runs the state's update action. A Condition looks up a public method by name on the
 * target's runtime type, calls it with no arguments and compares the returned bool, float, int or
 * string with a value stored on the condition. Actions are UnityEvents, invoked here with no
 * arguments.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Reflection;

namespace Selmelix.AI.StateMachines
{
	[Serializable]
	public class Condition
	{
		public enum ConditionTypes
		{
			Bool,
			Float,
			Int,
            String
		}
               
		[SerializeField]
		private int conditionType;
		[SerializeField]
		private int comparisionType;
        [SerializeField]
        private bool boolValue;
		[SerializeField]
        private float floatValue;
        [SerializeField]
        private int intValue;
        [SerializeField]
        private string stringValue;
	    [SerializeField] 
	    private string functionName = "nonDefined";


        /// <summary>
        /// Is condition (De)fulfilled
        /// </summary>
        /// <returns>Is condition (De)fulfilled</returns>
        /// <param name="target">Target.</param>
        public virtual bool IsMet<T> (T target)
		{
			// Each type runs its own test, which reads its field and casts the method's result.
			// An unknown type is never met.
			switch ((ConditionTypes)conditionType) {
			case ConditionTypes.Bool:
				return TestBool (target);
			case ConditionTypes.Float:
				return TestFloat (target);
			case ConditionTypes.Int:
				return TestInt (target);
			case ConditionTypes.String:
                    return TestString(target);
                default:
				return false;
			}


		}

        private bool TestString<T>(T target)
        {
            string variableValue = string.Empty;

            //Vis, get functions
            Type targetType = target.GetType();
            // The lookup uses the runtime type rather than T, and target.GetType() throws if
            // target is null.
            MethodInfo mi = targetType.GetMethod(functionName);

            // A missing method is logged and the condition is not met.
            if (mi == null)
            {
                Debug.LogError("Condition.cs - The method " + functionName + " on " + targetType.Name + " does not exist!");
                return false;
            }

            //Invoke Function, let function work with passed object
            variableValue = (string)mi.Invoke(target, new object[] { });

            // for string conditions 1 means "not equal", anything else "equal"
            if (comparisionType == 1)
            {
                return (stringValue != variableValue);
            }

            return (stringValue == variableValue);
        }

        private bool TestBool<T>(T target)
        {
            bool variableValue = false;

            //Vis, get functions
            Type targetType = target.GetType();
            MethodInfo mi = targetType.GetMethod(functionName);

            if (mi == null)
            {
                Debug.LogError("Condition.cs - The method " + functionName + " on " + targetType.Name + " does not exist!");
                return false;
            }

            //Invoke Function, let function work with passed object
            variableValue = (bool)mi.Invoke(target, new object[]{});
			
            // for bool conditions 1 means "not equal", anything else "equal"
            if (comparisionType == 1)
            {
                return (boolValue != variableValue);
            }

            return (boolValue == variableValue);
        }

        private bool TestFloat<T>(T target)

        {
			float variableValue = 0;

            //Vis, get functions
            Type targetType = target.GetType();
            MethodInfo mi = targetType.GetMethod(functionName);

            if (mi == null)
            {
                Debug.LogError("Condition.cs - The method " + functionName + " on " + targetType.Name + " does not exist!");
                return false;
            }

            //Invoke Function, let function work with passed object
            variableValue = (float)mi.Invoke(target, new object[]{});
			
			// The method's result is on the left: with Less, floatValue 0.5 and a method returning
			// 0.3, the test 0.3 < 0.5 is met; a value outside the enum falls back to equality.
			switch((ComparisionTypes)comparisionType)
			{
                case ComparisionTypes.Less:
					return variableValue < floatValue;
                case ComparisionTypes.LessOrEqual:
					return variableValue <= floatValue;
                case ComparisionTypes.Equal:
					return variableValue == floatValue;
                case ComparisionTypes.GreaterOrEqual:
					return variableValue >= floatValue;
                case ComparisionTypes.Greater:
					return variableValue > floatValue;
                case ComparisionTypes.NotEqual:
					return variableValue != floatValue;
				default:
					return variableValue == floatValue;
			}
        }

        private bool TestInt<T>(T target)
        {
            int variableValue = 0;

            //Vis, get functions
            Type targetType = target.GetType();
            MethodInfo mi = targetType.GetMethod(functionName);

            if (mi == null)
            {
                Debug.LogError("Condition.cs - The method " + functionName + " on " + targetType.Name + " does not exist!");
                return false;
            }

            //Invoke Function, let function work with passed object
            variableValue = (int)mi.Invoke(target, new object[] { });

            // Example: Greater with intValue 3 is met only when the method returns 4 or more.
            switch ((ComparisionTypes)comparisionType)
            {
                case ComparisionTypes.Less:
                    return variableValue < intValue;
                case ComparisionTypes.LessOrEqual:
                    return variableValue <= intValue;
                case ComparisionTypes.Equal:
                    return variableValue == intValue;
                case ComparisionTypes.GreaterOrEqual:
                    return variableValue >= intValue;
                case ComparisionTypes.Greater:
                    return variableValue > intValue;
                case ComparisionTypes.NotEqual:
                    return variableValue != intValue;
                default:
                    return variableValue == intValue;
            }
        }
	}

    [Serializable]
    public class State
    {
        [SerializeField]
        private UnityEvent onEnter;
        [SerializeField]
        private UnityEvent onUpdate;
        [SerializeField]
        private UnityEvent onExit;
        /// <summary>
        /// Checked in array order by StateMachine.Update, so an earlier transition wins when
        /// several are triggered; a null array means the state never leaves.
        /// </summary>
        [SerializeField]
        private Transition[] transitions;
        [SerializeField]
        private string name = "Ëmpty State";

		public string GetName()
		{
			return name;
		}

        public UnityEvent GetEntryAction()
        {
            return onEnter;
        }

        public UnityEvent GetAction()
        {
            return onUpdate;
        }

        public UnityEvent GetExitAction()
        {
            return onExit;
        }

        public Transition[] GetTransitions()
        {
            return transitions;
        }

    }

    [Serializable]
    public class StateMachine
    {
        [SerializeField]
        private State[] states;
		[SerializeField]
		private int initialStateIndex;
        [SerializeField]
        private int currentStateIndex;

		public string GetCurrentStateName()
		{
			// Throws when states is empty, since there is no element at any index.
			return states[currentStateIndex].GetName();
		}

        public void Start()
        {
			// An empty machine warns and does not start.
			if (states.Length == 0) {
				Debug.LogWarning("There is an empty statemachine!");
				return;
			}
            currentStateIndex = initialStateIndex;
            states[currentStateIndex].GetEntryAction().Invoke();
        }

        /// <summary>
        /// One step for target: either one transition fires or the current state's update action
        /// runs, never both in the same call.
        /// </summary>
        public void Update<T>(T target)
        {
            if (states.Length == 0)
                return;

            State currentState = states[currentStateIndex];
            Transition triggeredTransition = null;

            if (currentState.GetTransitions() != null)
            {
				// Only the first triggered transition is taken; conditions of later transitions
				// are not evaluated in that call.
				foreach (Transition t in currentState.GetTransitions())
                {
					if (t.IsTriggered(target))
                    {
						triggeredTransition = t;
                        break;
                    }
                }
            }

            if (triggeredTransition != null)
            {
				int nextIndex = triggeredTransition.GetTargetState();
				// The target state is looked up before any action runs, so an index outside the
				// array throws before any exit or entry action fires.
				State nextState = states[nextIndex];

				// Order is exit of the old state, the transition's own action, then entry of the
				// new one; the new state's update action first runs on the next Update call.
				currentState.GetExitAction().Invoke();
				triggeredTransition.GetAction().Invoke();
				nextState.GetEntryAction().Invoke();

				// Set last, so listeners on all three events still see the old state through
				// GetCurrentStateName.
				currentStateIndex = nextIndex;
            }
            else
            {
                if (currentState.GetAction() != null)
                {
                    currentState.GetAction().Invoke();
                }
            }
        }
    }

    [Serializable]
    public class Transition
    {
        /// <summary>
        /// Index into the owning machine's states array.
        /// </summary>
        [SerializeField]
        private int to;
        [SerializeField]
        private UnityEvent onTransition;
        [SerializeField]
        private Condition[] conditions;

        /// <summary>
        /// All conditions must hold; checking stops at the first unmet one, and an empty array
        /// makes the transition fire on every Update.
        /// </summary>
        public bool IsTriggered<T>(T target)
        {
            for (int i = 0; i < conditions.Length; i++)
            {
                if (!conditions[i].IsMet(target))
                {
                    return false;
                }
            }

            return true;
        }

        public int GetTargetState()
        {
            return to;
        }

        public UnityEvent GetAction()
        {
            return onTransition;
        }
    }
}
