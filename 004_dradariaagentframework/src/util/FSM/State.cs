using System;
using System.Collections.Generic;

namespace dradaria.agent.framework.util.FSM
{
    /// <summary>
    /// State Object
    /// </summary>
    /// <typeparam name="TEnum"></typeparam>
    public class State<TEnum>
    {
        /// <summary>
        /// Delegate response event handler for when the state is entered. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public delegate void OnEnterEventHandler(State<TEnum> sender, object[] args);
        /// <summary>
        /// An enum to associate with this state
        /// </summary>
        private TEnum state;
        /// <summary>
        /// Event triggered when entering
        /// </summary>
        private OnEnterEventHandler onEnterHandler;
        /// <summary>
        /// This property represents the enum value of this state. It is read-only
        /// and set once by the constructor.
        /// </summary>
        public TEnum EnumValue
        {
            get { return state; }
        }
        /// <summary>
        /// Holds a list of possible state transitions out of this state.
        /// </summary>
        private List<StateTransition<TEnum>> transitions = new List<StateTransition<TEnum>>();
        /// <summary>
        /// This constructor state sets the enum. Since this class is not abstract
        /// it also allows machines to be defined that have statically defined
        /// state transitions.
        /// </summary>
        /// <param name="state"></param>
        public State(TEnum state)
        {
            this.state = state;
        }
        /// <summary>
        /// This event is triggered when the OpenFSM identifies this state as
        /// the next active state and the machine begins performing operations on it.
        /// </summary>
        public event OnEnterEventHandler OnEnter
        {
            add
            {
                OnEnterEventHandler current;
                // Lock-free subscribe. Read the current delegate, build the combined one, and
                // publish it only if no other thread replaced the field in the meantime. Otherwise
                // retry, so a subscription made at the same moment on another thread is not lost.
                OnEnterEventHandler value2 = this.onEnterHandler;
                do
                {
                    current = value2;
                    OnEnterEventHandler handler2 = (OnEnterEventHandler)Delegate.Combine(current, value);
                    value2 = System.Threading.Interlocked.CompareExchange<OnEnterEventHandler>(ref this.onEnterHandler, handler2, current);
                }
                while ((object)value2 != (object)current);
            }
            remove
            {
                OnEnterEventHandler current;
                // Same compare-and-swap loop as add, so concurrent unsubscriptions are not lost.
                OnEnterEventHandler value2 = this.onEnterHandler;
                do
                {
                    current = value2;
                    OnEnterEventHandler handler2 = (OnEnterEventHandler)Delegate.Remove(current, value);
                    value2 = System.Threading.Interlocked.CompareExchange<OnEnterEventHandler>(ref this.onEnterHandler, handler2, current);
                }
                while ((object)value2 != (object)current);
            }          
        }

        /// <summary>
        /// This method encapsulate the behavior of what happens when we enter this state. If we've
        /// defined a lambda expression, we'll call it here and store the result.
        /// </summary>
        /// <returns></returns>
        internal virtual void Enter(object[] args)
        {
            // Entering a state with no subscribers does nothing.
            if (onEnterHandler != null)
            {
                onEnterHandler(this, args);
            }
        }
        /// <summary>
        /// This methods add an AbstarctStateTransition object to the exit conditions of this state. 
        /// </summary>
        /// <param name="stateTransition"></param>
        public void AddTransition(StateTransition<TEnum> stateTransition)
        {
            transitions.Add(stateTransition);
        }
        /// <summary>
        /// This method simplifies adding transitions to the FSM without requiring the
        /// use of the transition object.
        /// </summary>
        /// <param name="nextState"></param>
        public void SetNextState(State<TEnum> nextState)
        {
            // This transition is appended after any existing ones, so those are still tested
            // first.
            StateTransition<TEnum> transition = new StateTransition<TEnum>();
            transition.NextState = nextState;
            transitions.Add(transition);
        }
        /// <summary>
        /// This method performs the logic of determining a) if the environment conditions for a
        /// state transition have been met, and b) the state that will be transitioned to.
        /// </summary>
        /// <returns></returns>
        internal virtual State<TEnum> GetNextStateIfReady()
        {
            // Transitions are tested in the order they were added, and the first one whose exit
            // condition is true wins. The order of AddTransition and SetNextState calls therefore
            // decides priority.
            foreach (StateTransition<TEnum> transition in transitions)
            {            
                if (transition.DoComputeExitCondition())
                {
                    // A transition that fires without a target is treated as a setup error rather
                    // than as "not ready".
                    if (transition.NextState == null)
                    {
                        throw new Exception("NextState is not defined.");
                    }
                    return transition.NextState;
                }
            }
            // Null means no transition is ready yet, so the machine stays in this state.
            return null;
        }
        /// <summary>
        /// This method simplifies FSM creation by creating a dictionary for the enum
        /// and states defined for that enum.
        /// </summary>
        /// <returns></returns>
        public static Dictionary<TEnum, State<TEnum>> CreateStates()
        {
            // TEnum is unconstrained, so the enum requirement can only be checked at run time.
            if (!typeof(TEnum).IsEnum)
            {
                throw new ArgumentException("Type provided must be an Enum.", "TEnum");
            }
            var stateDict = new Dictionary<TEnum, State<TEnum>>();
            Array values = Enum.GetValues(typeof(TEnum));
            // Builds one plain State per enum member, keyed by its value; an enum with three
            // members gives three entries. Two members sharing a value make Add throw on the
            // duplicate key.
            foreach (TEnum item in values)
            {
                stateDict.Add(item, new State<TEnum>(item));
            }
            return stateDict;
        }
    }
}
