namespace dradaria.agent.framework.util.FSM
{
    /// <summary>
    /// Simple FSM class that allows us to arbitrarily go from state to state without validation barriers.
    /// Add transition requirements here if you need to validate transitions between states
    /// While this freedom may be useful in some situations, in general it is recommended to go with
    /// a more defined state model and verify all transitions between the various states to ensure methods
    /// are not accessed from invalid states or for invalid transitions.
    /// </summary>
    /// <typeparam name="TEnum">An enumeration that contains all valid states this FSM can have</typeparam>
    public class OpenFSM<TEnum>: AbstractFSM<TEnum>
	{
        public State<TEnum> InitialState
        {
            get { return initialState; }
            set { initialState = value; }
        }

        public State<TEnum> ErrorState
        {
            get { return errorState; }
            set { errorState = value; }
        }

        public State<TEnum> FinalState
        {
            get { return finalState; }
            set { finalState = value; }
        }


        /// <summary>
        /// Makes the base class's initial-state setter callable from outside the class.
        /// </summary>
        public void SetInitialState(TEnum state)
        {
            base.SetInitialState(state);
        }


        /// <summary>
        /// Listeners receive only the new state, not the state it replaced.
        /// </summary>
        public event StateChangedEventHandler StateChanged;

        /// <summary>
        /// Does nothing when no listener is subscribed.
        /// </summary>
        protected override void OnStateChanged(TEnum newState)
        {
            if (StateChanged != null)
            {
                StateChanged(newState);
            }
        }
    }
}
